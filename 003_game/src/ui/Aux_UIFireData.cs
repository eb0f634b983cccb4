/*
 * Provides fixed data for the preview entity that UISkillPlayer_Dll builds: the entity relates
 * only to itself, cannot be pushed, knocked flying or show blood, and keeps no timing for any
 * action mode.
 */
using game.ai.entity;
using game.lua;
using game.mono.data;
using pure.stateMachine;

namespace game.ui
{
    class Aux_UIFireData : IAux_Data, IAux_Relation, IAuxiliary
    {
        /// <summary>
        /// Read from BridgeCallEntity on every access, so it follows that value rather than a copy.
        /// </summary>
        int IAux_Data.careerId => BridgeCallEntity.careerId;
        void IAuxiliary.SetEntity(pure.stateMachine.IEntity entity) { }
        void IAuxiliary.Enter() { }
        void IAuxiliary.Exit() { }
        /// <summary>
        /// Every target, whatever it is, is reported as Self.
        /// </summary>
        Relation IAux_Relation.GetRalationTo(IModelEntity target) => Relation.Self;
        void IAux_Data.SetModeTime(ActionMode m, double time) { }
        /// <summary>
        /// SetModeTime stores nothing, so this is 0 for every mode.
        /// </summary>
        double IAux_Data.GetModeTime(ActionMode m) => 0;
        bool IAux_Data.active => true;
        bool IAux_Data.canPush => false;
        bool IAux_Data.canHitFly => false;
        bool IAux_Data.showBloodFly => false;
        HitMode IAux_Data.hitMode => HitMode.Normal;
        AssistData IAux_Data.assist => null;
        float IAux_Data.dieAwayPossibility => 0;
        int IAux_Data.pathFindLoopAdd => 0;
        void IAux_Data.EnterAttack() { }
    }
}
