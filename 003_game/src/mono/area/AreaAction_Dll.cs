/*
 * Starts a scene-act runner for each model entity that crosses the invoker's area in the direction
 * chosen by enterMode, keeps it ticking, and ends it when the opposite crossing arrives or it
 * finishes. OnEnable subscribes to the invoker and resets the trigger count, and OnDisable
 * unsubscribes and exits every runner. on_entity_in_out either starts a runner, one per entity id,
 * or flags that entity's runners as disposable. Flagged or finished runners are removed through
 * remove_item, which calls Exit, and removal waits while Tick is walking the list.
 */
using game.ai.entity;
using game.ai.scenetree;
using game.manager;
using game.mono.ai;
using game.mono.data;
using game.mono.mono;
using game.physic;
using pure.refactor;
using pure.utils.debug;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

namespace game.mono.area
{
    public abstract class AreaAction_Dll : TickableMono
    {
        /// <summary>
        /// 进入方式
        /// </summary>
        public enum EnterMode
        {
            /// <summary>
            /// 进入
            /// </summary>
            [Description("进入时触发")]
            Enter = 0,

            /// <summary>
            /// 离开
            /// </summary>
            [Description("离开时触发")]
            Exit = 1,
        }

        /// <summary>
        /// 事件触发器
        /// </summary>
        public EventAreaInvoke_Dll invoker;

        /// <summary>
        /// Zero or less means unlimited. Otherwise matching triggers past that many are ignored, and
        /// the listener is removed once the opposite event leaves no runners. The count restarts at
        /// zero on each OnEnable.
        /// </summary>
        public int maxCount;

        /// <summary>
        /// 播放给主角
        /// </summary>
        public bool forHost;

        /// <summary>
        /// 进入方式
        /// </summary>
        [EnumDescriptor]
        public EnterMode enterMode = EnterMode.Enter;

        /// <summary>
        /// 需要执行的行文顺序
        /// </summary>
        [SerializeField] private SceneActData_Dll _source;

        /// <summary>
        /// Active runners; at most one per entity id is added, because on_entity_in_out checks
        /// contains before adding.
        /// </summary>
        private readonly List<SceneActRunner_Normal> _runner_list = new List<SceneActRunner_Normal>();

        /// <summary>
        /// True only inside Tick's loop; while set, destory_tree flags runners but leaves their
        /// removal to Tick's finally block.
        /// </summary>
        private bool _updating;
        private int _count;

        protected override void OnEnable()
        {
            base.OnEnable();

            if (invoker)
                invoker.AddListener(on_entity_in_out);
            else
                GlobalLogger.Error($"{name} 's invoker lost");

            _count = 0;
        }

        private void on_entity_in_out(IMovable entity, bool enter)
        {
            if (!(entity is IModelEntity m)) return;

            if (forHost && entity != SceneCenter.followTarget) return;

            // The action data is looked up on this object only when the field is unassigned, and
            // the event is dropped if none is found.
            if (!_source)
                _source = GetComponent<SceneActData_Dll>();

            if (!_source) return;


            // && binds tighter than ||, so this tests for the crossing that matches enterMode;
            // with Exit, for example, leaving starts a runner and entering ends that entity's
            // runners.
            if (enter && (enterMode == EnterMode.Enter) || !enter && (enterMode == EnterMode.Exit))
            {
                if (maxCount > 0 && _count >= maxCount) return;
                // The count is taken before the duplicate check, so a trigger for an entity that
                // already has a runner still uses up one of maxCount.
                _count++;

                if (contains(m.id)) return;

                var tree = new SceneActRunner_Normal(_source.GetControl());
                _runner_list.Add(tree);
                tree.SetEntity(m);
                tree.Enter();
            }
            else
            {
                destory_tree(m.id);
                // Unsubscribes after the last allowed trigger once no runner is left; only the
                // next OnEnable subscribes again.
                if (maxCount > 0 && _count >= maxCount && _runner_list.Count == 0)
                    invoker.RemoveListener(on_entity_in_out);
            }
        }

        private bool contains(long id)
        {
            for (int i = 0; i < _runner_list.Count; i++)
            {
                if (_runner_list[i].entityId == id) return true;
            }

            return false;
        }

        public override void Tick(double now)
        {
            _updating = true;
            bool dirty = false;
            try
            {
                for (int i = 0; i < _runner_list.Count; i++)
                {
                    var runner = _runner_list[i];
                    try
                    {
                        runner.Tick(now);
                        if (runner.disposable || runner.Done) dirty = true;
                    }
                    catch
                    {
                        // A throwing runner is flagged so the finally block exits and drops it;
                        // the exception still propagates, and later runners miss this tick.
                        runner.disposable = true;
                        dirty = true;
                        throw;
                    }
                }
            }
            finally
            {
                _updating = false;
                if (dirty)
                {
                    _runner_list.RemoveAll(remove_item);
                }
            }
        }

        private static bool remove_item(SceneActRunnerBase tree)
        {
            if (tree.disposable || tree.Done)
            {
                tree.Exit();
                return true;
            }

            return false;
        }

        private void destory_tree(long id)
        {
            for (int i = _runner_list.Count - 1; i >= 0; i--)
            {
                if (_runner_list[i].entityId == id)
                {
                    _runner_list[i].disposable = true;
                }
            }

            if (!_updating)
                _runner_list.RemoveAll(remove_item);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (invoker)
                invoker.RemoveListener(on_entity_in_out);

            for (int i = 0; i < _runner_list.Count; i++)
            {
                _runner_list[i].Exit();
            }

            _runner_list.Clear();
        }
    }
}
