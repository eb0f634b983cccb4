/*
 * Plays a navigation jump: OnStart looks up the Navigator_Dll by instance id and asks its nav
 * scene for the jump way with the given path id and direction, then OnUpdate ticks a
 * TweenJumpRunner until it is Done. A missing navigator, nav scene or jump way ends the action at
 * once with Success.
 */
using pure.database.tree;
using pure.physic;
using game.physic;
using pure.behavior;
using game.ai.runner;
using pure.utils.memory;
using UnityEngine;

namespace game.ai.scenetree
{
    public sealed class SceneAct_Jump : SceneActBase
    {
        public int                         navId;
        public int                         path;
        public NavJumpDir                  dir;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            var navigator = navId.InstanceIdToObject<Navigator_Dll>();
            if (!navigator || navigator.navScene == null || !navigator.navScene.GetJumpPathById(path, this.dir, out var way))
            {
                context.status = CompStatus.COMPLETE;
                return;
            }
            var runner = TweenJumpRunner.Get();
            runner.Set(input.host, way);
            runner.Enter();
            context.runner = runner;
            context.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var context = GetContext<Context>(input);
            if (context.runner != null)
            {
                // Once Done the runner is exited and nulled, so this branch is skipped afterwards
                // and later updates just return Success.
                context.runner.Tick(input.now);
                if (context.runner.Done)
                {
                    context.runner.Exit();
                    context.runner = null;
                    context.status = CompStatus.COMPLETE;
                }
            }
            return context.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }
        
        private class Context : BTContext
        {
            internal TweenJumpRunner runner;
            /// <summary>
            /// Exits a runner still held when the context is cleaned, as when the jump is cut off
            /// before Done.
            /// </summary>
            protected override void Clean()
            {
                runner?.Exit();
                runner = null;
            }
        }
    }
}
