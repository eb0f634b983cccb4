/*
 * Reads an amount from Lua through BridgeCallLua.GetThing using source and sourceId, compares it
 * with value using compare, and succeeds or fails once at start.
 */
using game.lua;
using pure.behavior;
using pure.database.tree;
using pure.utils.debug;
using pure.utils.enumeration;
using pure.utils.mathTools;
using CompStatus = pure.database.tree.CompStatus;

namespace game.ai.scenetree
{
    public sealed class SceneCon_HasThing : SceneActBase
    {
        public string source;
        public int sourceId;

        public ValueCompareType compare;

        public float value;
        public bool debug;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = check() ? CompStatus.COMPLETE : CompStatus.FAILURE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            // OnUpdate never checks again, so a later change in the amount is not seen.
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Failure;
        }

        private bool check()
        {
            // The amount read is the left operand: an amount of 3 against a value of 5 is
            // evaluated as 3 Compare 5.
            return BridgeCallLua.GetThing(source, sourceId).Compare(value, compare);
        }
    }
}
