/*
 * Turns the host's Move operation into MOVE_MODE parameter values and a BB_DESTINY blackboard
 * point for other nodes to read. HostAct_IOMove follows holds frame by frame and, on release,
 * picks a mode from the action bits, raycasting under the mouse on a click. HostAct_IOClickMove
 * decides at start whether input came from UI. UI input only handles hold and release, while scene
 * clicks raycast for an entity and choose between a ground move, focusing a player or enemy, or
 * following an allied NPC. Neither action changes its status after OnStart.
 */
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.machine;
using game.ai.entity;
using game.manager;
using game.physic;
using pure.utils.input;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ai.machine
{
    public class HostAct_IOMove : CpxAction
    {
        #region Interface(s)

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.moving = false;
            ctx.status = CompStatus.RUNING;

        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            IModelEntity model = input.GetEntity<IModelEntity>();
            move_next(ctx, model, input);
            return ctx.status.Get();
        }

        #endregion

        #region Methodes

        /// <summary>
        /// Per-run state. moving holds whether Hold was set on the last frame that had a Move
        /// operation, which lets move_next tell a hold start and a release from a continuing hold.
        /// </summary>
        private class Context : RpxContext
        {
            /** mark moving over one frame ahead*/
            public bool moving;
        }

        /// <summary>
        /// Returns the first hit whose entity is interactive (or that accept takes), in RaycastAll
        /// array order, which is not sorted by distance. Returns null when the pointer is over UI,
        /// or when the main camera is missing or has a NaN projection.
        /// </summary>
        internal static IModelEntity raycast_undermouse(System.Func<IModelEntity, bool> accept = null)
        {
            if (SceneIO.IsOverUI())
                return null;

            Vector2 msp = Input.mousePosition;
            Camera rc = SceneCenter.mainCamera;
            if (!rc || VectorMath.IsNaN(rc.projectionMatrix)) return null;
            const float dist = 1000f;
            const int layers = 98304;
            Ray ray = rc.ScreenPointToRay(msp);
            RaycastHit[] hits = Physics.RaycastAll(ray, dist, layers);
            IModelEntity target = null;

            for (int i = 0; i < hits.Length; ++i)
            {
                Collider co = hits[i].collider;
                IEntityRetriver rt = co.GetComponentInParent<IEntityRetriver>();
                IModelEntity entity = rt != null ? rt.entity : null;
                // The follow target and colliders without an entity are skipped rather than ending
                // the search.
                if (entity == null || entity == SceneCenter.followTarget) continue;
                if (accept != null ? accept(entity) : entity.interactive)
                {
                    target = entity;
                    break;
                }
            }

            return target;
        }

        
        private void on_click(
            OperationVO io,
            IModelEntity model,
            CpxInput input)
        {
            // The target must share a flag with clickTargetType. A hit of another type falls
            // through to a plain move to the clicked world point.
            IModelEntity target = raycast_undermouse();
            RpxController controller = input.control;
            if (target != null && (target.entityType & clickTargetType) != 0)
            {
                model.targets.Set(TargetType.Current, target);
                // Mode 4 comes with a current target set; mode 2 below instead stores the clicked
                // point as the destination.
                controller.GetParam().SetInt(AIMachineParameter.MOVE_MODE, 4);
            }
            else
            {
                controller.GetParam().SetInt(AIMachineParameter.MOVE_MODE, 2);
                controller.blackboard.Set(AIMachineParameter.BB_DESTINY, io.world);
            }
        }

        private void move_next(Context ctx, IModelEntity model, CpxInput input)
        {
            OperationVO io;
            // Without a Move operation nothing changes, including ctx.moving, so a frame with no
            // operation is not treated as a release.
            if (!model.operation.TryGet(OperationCode.Move,out io)) return;
            bool moving = (io.io & IOAction.Hold) != 0;
            // Trace: on frame 1 Hold is set and ctx.moving is false, so mode 1 and the destination
            // are written. On frame 2 Hold is still set, so only the destination is refreshed. On
            // frame 3 Hold is cleared, so the release branch below runs once.
            if (moving)
            {
                if (!ctx.moving)
                {
                    input.GetParam().SetInt(AIMachineParameter.MOVE_MODE,1);
                }
                input.blackboard.Set(AIMachineParameter.BB_DESTINY, io.world);
            }
            else if(ctx.moving)
            {
                // The release branch runs only right after a hold, so a click with no hold before
                // it does nothing in this action.
                if ((io.io & IOAction.Click) != 0) on_click(io, model, input);
                else if(io.io == 0)
                {
                    input.GetParam().SetInt(AIMachineParameter.MOVE_MODE,0);
                }
                else
                {
                    input.blackboard.Set(AIMachineParameter.BB_DESTINY, io.world);
                    input.GetParam().SetInt(AIMachineParameter.MOVE_MODE,3);
                }
            }

            ctx.moving = moving;
        }
        #endregion
        /// <summary>
        /// Flags a raycast target must share for on_click to set it as the current target.
        /// </summary>
        public EntityType clickTargetType;
    }
    public class HostAct_IOClickMove : CpxAction
    {
        #region Inner class(es)

        private class Context : RpxContext
        {
            /** mark moving over one frame ahead*/
            public bool moving;
            /// <summary>
            /// Source of the Move operation seen at start. It picks UI or scene handling for the
            /// whole run and is not assigned when no Move exists at that moment.
            /// </summary>
            public OperationSource opsource;
        }

        #endregion

        #region Interface(s)

        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            ctx.moving = false;
            ctx.status = CompStatus.RUNING;
            IModelEntity model = (IModelEntity)input.entity;
            OperationVO io;
            if (!model.operation.TryGet(OperationCode.Move, out io)) return;
            ctx.opsource = io.opsource;
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context ctx = GetContext<Context>(input);
            IModelEntity model = input.GetEntity<IModelEntity>();
            if(ctx.opsource == OperationSource.UI) move_next_ui(ctx, model, input);
            else move_next_scene(model, input);       
            return ctx.status.Get();  
        }

        #endregion

        #region Methodes

        
        private static void move_next_ui(
            Context ctx,
            IModelEntity model,
            CpxInput input)
        {
            // A missing Move operation counts as released, so ending a hold writes mode 0 once.
            // Unlike HostAct_IOMove, a release here never checks for a click.
            bool moving;
            if(model.operation.TryGet(OperationCode.Move,out OperationVO io))
            {
                moving = (io.io & IOAction.Hold) != 0;
                if (moving)
                {
                    if (!ctx.moving)
                    {
                        input.GetParam().SetInt(AIMachineParameter.MOVE_MODE,1);
                    }
                    input.blackboard.Set(AIMachineParameter.BB_DESTINY, io.world);
                }
            }
            else
            {
                moving = false;
            }

            if(!moving && ctx.moving)
            {
                input.GetParam().SetInt(AIMachineParameter.MOVE_MODE,0);
            }
            ctx.moving = moving;
        }

        private static bool is_interactive(IModelEntity self, IModelEntity target)
        {
            // Players pass only when the relation equals Enemy exactly; other entities pass on
            // their interactive flag. A rejected hit lets the raycast loop go on to later hits.
            if ((target.entityType & EntityType.Player)!=0)
                return self.GetRelationTo(target) == Relation.Enemy;
            
            return target.interactive;
        }

        private static IModelEntity raycast_undermouse(IModelEntity self)
        {
            if (SceneIO.IsOverUI())
                return null;

            Vector2 msp = Input.mousePosition;
            Camera rc = SceneCenter.mainCamera;
            if (!rc || VectorMath.IsNaN(rc.projectionMatrix)) return null;
            const float dist = 1000f;
            const int layers = 98304;
            Ray ray = rc.ScreenPointToRay(msp);
            RaycastHit[] hits = Physics.RaycastAll(ray, dist, layers);
            IModelEntity target = null;

            for (int i = 0; i < hits.Length; ++i)
            {
                Collider co = hits[i].collider;
                IEntityRetriver rt = co.GetComponentInParent<IEntityRetriver>();
                IModelEntity entity = rt != null ? rt.entity : null;
                if (entity == null || entity == SceneCenter.followTarget) continue;
                if (is_interactive(self, entity))
                {
                    target = entity;
                    break;
                }
            }

            return target;
        }

        private static void set_focus(IModelEntity self, IModelEntity target, double now)
        {
            TargetCollection.Slot st = self.targets.GetSlot(TargetType.HostFocus);
            // When the same entity is already focused, Set is skipped, so repeat clicks keep the
            // earlier timestamp.
            if (st.entity == target) return;
            self.targets.Set(TargetType.HostFocus, target, now);
        }
        
        private void move_next_scene(
            IModelEntity self,
            CpxInput input)
        {
          
            if(!self.operation.TryGet(OperationCode.Move, out OperationVO io)) return;

            // Only clicks act here; moves without the Click bit are ignored.
            if((io.io & IOAction.Click) == 0) return;
            
            IModelEntity undermouse = raycast_undermouse(self);
            RpxController rc = input.control;
            if (undermouse == null || (undermouse.entityType & clickTargetType) == 0)
            {
                rc.GetParam().SetInt(AIMachineParameter.MOVE_MODE, 2);
                rc.blackboard.Set(AIMachineParameter.BB_DESTINY, io.world);
                // The current target is cleared only when nothing was hit. A hit of a type outside
                // clickTargetType still moves but keeps the current target.
                if (undermouse == null) self.targets.Set(TargetType.Current, null);
                return;
            }


            // heartbeat accept entity like player,npc...
            if ((undermouse.entityType & EntityType.Player)!=0)
            {
                set_focus(self, undermouse, input.now);
                return;
            }

            // Types that match clickTargetType but are neither player nor NPC end here with no
            // change.
            if ((undermouse.entityType & EntityType.Npc) == 0) return;
            
            // heartbeat follow...
            Relation st = self.GetRelationTo(undermouse);
            // The relation is tested as flags here, so any relation with the Enemy bit focuses the
            // NPC.
            if ((st & Relation.Enemy) != 0)
            {
                set_focus(self, undermouse, input.now);
                return;
            }
            NpcType npcType = undermouse.npcType;
            
            // Pets that are not enemies are ignored. Allied NPCs become the current target with
            // mode 4, and NPCs with neither bit do nothing.
            if ((npcType & NpcType.Pet) != 0) return;
            if ((st & Relation.Ally) != 0)
            {
                self.targets.Set(TargetType.Current, undermouse);
                rc.GetParam().SetInt(AIMachineParameter.MOVE_MODE, 4);
                return;
            } 

        }
        #endregion
        /// <summary>
        /// Flags a clicked entity must share to be handled as a target rather than as a ground
        /// point.
        /// </summary>
        public EntityType clickTargetType;
    }
    
    
}
