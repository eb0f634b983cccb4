/*
 * Serializable start-up settings for an NPC entity. NpcInstance_Dll.Make hands them to Aux_Npc.
 * Most flags default to true, saveRecord, canPush and canHitFly default to false, and
 * dieAwayPossibility starts at 0.5.
 */
using System;

using game.ai.entity;
using pure.refactor;

namespace game.mono.data.npc
{
    [Serializable]
    public class NpcInitData
    {
        [EnumDescriptor]
        public ActionMode mode;
        public bool saveRecord;
        public int navLayer;
        public bool useOcclusion;
        public HitMode hitMode;
        public bool canPush;
        public bool canHitFly;
        public int antiHit;
        public float backRecoverHp;
        public bool visible = true;
        public bool interactive = true;
        public bool maskable = true;
        public bool useGravity = true;
        public bool useGeometry = true;
        public bool useCollide = true;
        public bool focusable = true;
        public bool showBloodFly = true;
        public float dieAwayPossibility = 0.5f;
    }
}
