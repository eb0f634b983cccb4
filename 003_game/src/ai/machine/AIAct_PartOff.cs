/*
 * Removes a named part from the entity and waits until its renderer reports that it is off. The
 * part must exist as a child renderer and the Lua bridge must accept the request; if either fails
 * the node succeeds at once. Otherwise it runs until the stored renderer's isOff becomes true.
 */
using game.ai.entity;
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.stateMachine.machine;

namespace game.ai.machine {
    public class AIAct_PartOff : CpxAction {
        public string part;

        protected override void OnStart(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            var entity = input.GetEntity<IModelEntity>();
            var renderer = entity.GetAttach<IModelRenderer>()?.GetChildByName(part);
            // The Lua call is made only when the renderer was found, because && stops at the null
            // check.
            if (renderer != null && BridgeCallLua.PartOff(entity.id, part)) {
                ctx.renderer = renderer;
                ctx.status = CompStatus.RUNING;
            } else {
                ctx.renderer = null;
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output) {
            var ctx = GetContext<Context>(input);
            if (ctx.renderer != null && ctx.renderer.isOff) ctx.status = CompStatus.COMPLETE;
            return ctx.status.Get();
        }

        /// <summary>
        /// Holds the renderer being watched; Clean drops it, so the context keeps no renderer after
        /// cleanup.
        /// </summary>
        sealed class Context : RpxContext {
            internal IChildRenderer renderer;

            protected override void Clean() {
                base.Clean();
                renderer = null;
            }
        }
    }
}
