/*
 * Runs a scene quick-move action while locking scene control. It registers itself as a scene
 * locker when constructed and reports plot mode to the scene. When the action completes it removes
 * the lock and invokes the callback once with true.
 */
using System;
using game.scene;
using game.ai.scenetree;
using game.mono.data;
using pure.utils.memory;
using UnityEngine;
using XLua;

namespace game.ai.auxliliary
{
    public class Aux_QuickMove : SceneActRunnerBase, IControlBlocker
    {
        public Aux_QuickMove(QuickMoveAction act, LuaFunction callback) : base(act.root)
        {
            // A Lua callback is converted to a C# delegate once, so completion does not go back
            // through Lua lookup.
            if(callback != null) { _callBack = callback.Cast<Action<bool>>(); }
            // The lock is taken at construction, before the act runs, so OnActComplete must be
            // reached for it to be released.
            SceneManager.AddLocker(this);
        }

        public Aux_QuickMove(QuickMoveAction act, Action<bool> callback) : base(act.root)
        {
            _callBack = callback;
            SceneManager.AddLocker(this);
        }
        protected override void OnActComplete()
        {
            SceneManager.RemoveLocker(this);
            if(_callBack != null)
            {
                _callBack(true);
                // Clearing the callback makes sure it fires at most once even if completion is
                // reported again.
                _callBack = null;
            }                
            
        }
        public SceneSpecialMode sceneMode
        {
            get {
                return SceneSpecialMode.Plot;
            }
        }
        Action<bool> _callBack;
    }
}
