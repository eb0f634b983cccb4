/*
 * Holds the integer keys for the AI state machine's parameters and triggers, and the 64-bit keys
 * for its blackboard entries. Each key is derived from a fixed name once, when the class is first
 * used, and read-only afterwards.
 */
using pure.utils.mathTools;
using System;

namespace game.ai.machine
{ 
    public static class AIMachineParameter
    {
        /// <summary>
        /// Taken from string.GetHashCode, so code that writes or reads the same parameter must use
        /// these fields rather than hashing the name itself.
        /// </summary>
        public static readonly int MOVE_MODE = "moveMode".GetHashCode();
        public static readonly int OPERATE_MODE = "operateMode".GetHashCode();
        public static readonly int SKILL_TRIGGER = "skillTrigger".GetHashCode();
        public static readonly int IS_ATTACKING = "isAttacking".GetHashCode();
        public static readonly int IS_JUMPING = "isJumping".GetHashCode();
        public static readonly int IS_SKILLING = "isSkilling".GetHashCode();
        public static readonly int IS_LOCK_BY_SKILL = "skillLocked".GetHashCode();
        /// <summary>
        /// Written by AIAct_AssistCheckDistance with the index of the current follow-distance band,
        /// and 0 after a teleport.
        /// </summary>
        public static readonly int ASSIST_CEOFF = "assistCeoff".GetHashCode();

        public static readonly int TRIGGER_ON_HIT = "onHit".GetHashCode();
        public static readonly int TRIGGER_ON_KILL = "onKill".GetHashCode();
        public static readonly int TRIGGER_AUTOSKILL = "autoSkill".GetHashCode();
        public static readonly int ON_HIT_AWAY = "onHitAway".GetHashCode();

        public static readonly int CAN_HIT = "canHit".GetHashCode();

        /// <summary>
        /// Blackboard keys use a 64-bit hash from GUID.GetHashCode64, a separate key space from the
        /// int parameter keys above.
        /// </summary>
        public static readonly Int64 BB_DESTINY = GUID.GetHashCode64("bbinfo:destiny");
        public static readonly Int64 BB_SCENE_COMP_SOURCE = GUID.GetHashCode64("bbinfo:scenecompsource");
        public static readonly Int64 BB_PATH_SOURCE_DATA = GUID.GetHashCode64("bbinfo:pathsourcedata");
        public static readonly Int64 BB_PATH_INFO = GUID.GetHashCode64("bbinfo:pathinfo");
        public static readonly Int64 BB_JUMP_POINT = GUID.GetHashCode64("bbinfo:jumppoint");
    }
}
