/*
 * Sets or clears a plot lock on scene input. SceneIO.locked always takes the field value. Locking
 * also registers a new IOLock blocker with SceneManager and pushes it on a shared stack, while
 * unlocking pops the newest blocker and removes it. The node finishes in OnStart with success.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.scene;
using pure.behavior;
using pure.database.tree;
using pure.utils;

namespace game.ai.scenetree
{
    public sealed class SceneAct_LockIO : SceneActBase
    {
        private class PlotLocker : IControlBlocker
        {
            SceneSpecialMode IControlBlocker.sceneMode => SceneSpecialMode.IOLock;
        }

        public bool locked;


        /// <summary>
        /// Static, so lock and unlock nodes in every tree pair up last-in first-out; an unlock with
        /// an empty stack only clears SceneIO.locked.
        /// </summary>
        private static readonly Stack<PlotLocker> stack = new Stack<PlotLocker>();

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            SceneIO.locked = locked;
            if (locked)
            {
                var blocker = new PlotLocker();
                stack.Push(blocker);
                SceneManager.AddLocker(blocker);
            }else if (stack.Count>0)
            {
                SceneManager.RemoveLocker(stack.Pop());
            }
            GetContext<DefaultContext>(input).status = CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }
}
