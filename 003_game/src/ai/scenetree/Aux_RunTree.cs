/*
 * Runs a shared scene behaviour tree on an entity as an attached auxiliary, holding the scene's IO
 * lock from construction until Exit. Each tick it waits for the animator controller, looks up the
 * tree for its action type, builds a runner once and ticks it. When the runner is done it records
 * success and detaches itself. Exit stops the runner and passes the success flag to the Lua
 * callback.
 */
using game.mono.data;
using pure.database.tree;
using pure.stateMachine;
using System;
using XLua;

namespace game.ai.scenetree
{
    /// <summary>
    /// 共享行为树的特殊节点
    /// </summary>
    public class Aux_RunTree : IAuxInternalTick, IControlBlocker
    {
        private entity.IModelEntity _entity;
        private LuaFunction _call;
        private readonly ActionType _act;
        private bool _success;
        private SceneActRoot _root;
        private SceneActRunner_Normal _runner;

        public Aux_RunTree(ActionType act, LuaFunction call)
        {
            _call = call;
            _act = act;
            // The lock is taken at construction and released only in Exit.
            scene.SceneManager.AddLocker(this);
        }

        public void SetEntity(IEntity entity)
        {
            this._entity = entity as entity.IModelEntity;
        }

        public void Enter()
        {
        }

        public void Tick(double now)
        {
            if (_entity.runtimeController == null)
            {
                //waiting for animator loaded
                return;
            }
            if (_root == null)
            {
                if (!get_tree()) return;
            }
            if (_runner == null)
            {
                _runner = new SceneActRunner_Normal(_root);
                _runner.SetEntity(_entity);
                _runner.Enter();
            }
            if (_runner != null)
            {
                _runner.Tick(now);
                if (_runner.Done)
                {
                    _success = true;
                    _entity.Detach<Aux_RunTree>(this);
                }
            }
        }

        private bool get_tree()
        {
            // With no tree for this action it detaches without setting success, so _success stays
            // false.
            if (!_entity.actionCollection.TryGet(_act, out SourceScene scene))
            {
                _entity.Detach<Aux_RunTree>(this);
                return false;
            }

            _root = scene.root;

            // A scene with a null root is not detached; the lookup is retried on the next tick.
            return _root != null;
        }

        public void Exit()
        {
            scene.SceneManager.RemoveLocker(this);
            if (_runner != null)
            {
                _runner.Exit();
                _runner = null;
            }
            if (_call != null)
            {
                // The callback is called once; clearing it stops a second Exit from calling Lua
                // again.
                _call.Action(_success);
                _call = null;
            }
        }

        public scene.SceneSpecialMode sceneMode
        {
            get { return scene.SceneSpecialMode.IOLock; }
        }
    }
}
