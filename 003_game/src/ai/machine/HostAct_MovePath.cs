/*
 * Moves the host along a navigation path to the BB_DESTINY point. OnStart reads the destination,
 * takes the current HostTask, plans a path and starts the first segment, then may attach a
 * destination effect. The Context runs one NavCppPath segment at a time with a jump runner or a 3D
 * path runner. It re-plans when the entity stops making progress and completes after the last
 * segment or too many retries. aux_effect_render loads its prefab step by step during its Tick and
 * detaches itself when due or when the context is cleaned.
 */
using pure.behavior;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.database.tree;
using UnityEngine;
using System.Collections.Generic;
using pure.scene;
using pure.scene.asset;
using pure.ticker;
using System.Collections;
using pure.assetdb;
using pure.physic;
using game.ai.auxliliary;
using game.ai.entity;
using game.ai.runner;
using game.manager;
using game.physic;
using pure.utils.animation;
using pure.utils.memory;
using pure.utils.mathTools;


namespace game.ai.machine
{
    public class HostAct_MovePath : CpxAction
    {
        
        #region Interface(s)
        
        protected override void OnStart(CpxInput input, CpxOutput output)
        {
            IModelEntity model = input.GetEntity<IModelEntity>();
            Context context = GetContext<Context>(input);
            // A missing destination, no task or no path each complete at once without starting any
            // runner or effect.
            if (!input.blackboard.TryGet(AIMachineParameter.BB_DESTINY, out Vector3 des))
            {
                context.status = CompStatus.COMPLETE;
                return;
            }
            context.entity = model;
            context.dst = des;
            
            if (!context.FetchTask())
            {
                context.status = CompStatus.COMPLETE;
                return;
            }

            if (!context.FindPath(input.now))
            {
                context.status = CompStatus.COMPLETE;
                return;
            }
            context.Start(input.now);
            context.status = CompStatus.RUNING;
            make_effect(context, model, des);
        }

        protected override BehaviorStatus OnUpdate(CpxInput input, CpxOutput output)
        {
            Context context = GetContext<Context>(input);
            if (context.status == CompStatus.RUNING) context.Tick(input);
            return context.status.Get();
        }
        
        #endregion

        #region Methodes

        private void make_effect(Context ctx, IModelEntity e, Vector3 dst)
        {
            if(string.IsNullOrEmpty(destinyEffect)) return;
            aux_effect_render render = new aux_effect_render
            {
                prefab = destinyEffect
            };
            render.dst = dst;
            // A negative duration stores -1, which aux_effect_render.Tick treats as no expiry.
            // Otherwise due is absolute: entity time 12 with duration 2 gives due 14.
            if (duration < 0)
            {
                render.due = -1;
            }
            else
            {
                render.due = e.time.time + duration;
            }
            ctx.effect = render;
            // ReSharper disable once SuspiciousTypeConversion.Global
            e.Attach(render);
        }
        
        
        private class Context : RpxContext
        {
            #region Interface(s)

            /// <summary>
            /// The runner is exited before references are dropped, and the effect detaches itself
            /// from its entity, so a kept effect ends with the move.
            /// </summary>
            protected override void Clean()
            {
                clear_runner();
                clear_task();
                if(effect != null) effect.Clear();
                _currentIndex = 0;
                _retryCount = 0;
                _runner = null;
                _path = null;
                effect = null;
                entity = null;
            }
            
            
            #endregion

            #region Methodes

            private void clear_task()
            {
                if (_task != null)
                {
                    // Paths are removed from the shared task before it is released.
                    _task.paths = null;
                    _task = null;
                }
            }

            private void clear_runner()
            {
                if (_runner != null)
                {
                    _runner.Exit();
                    _runner = null;
                }
            }

            internal void Tick(CpxInput input)
            {
                // tick movement
                if (_runner != null)
                {
                    // The speed origin is refreshed on every tick, so a speed change during the
                    // move reaches the running segment.
                    _speed.origin = entity.speed;
                    _runner.Tick(input.now);
                    if (_runner.Done)
                    {
                        MoveNext(input.now);
                    }
                    else // tick timeout indetify...
                    {
                        double now = input.now;
                        // Stall test: a squared distance over 0.01 means the entity moved more
                        // than 0.1 since the last baseline, which resets the baseline and the
                        // timer.
                        if ((entity.position - _prev).ToVec2().sqrMagnitude > 0.01)
                        {
                            _prev = entity.position;
                            _oktime = now;
                            return;
                        }

                        // More than 1 of input.now without such movement triggers a re-plan.
                        if (now - _oktime > 1)
                        {
                            retry(now);
                        }
                    }
                }
            }

            private void MoveNext(double now)
            {
                clear_runner();
                
                if (_currentIndex < _path.Length)
                {
                    // The index advances before the runner is built, so retry resets it to 0 to
                    // restart at the first segment of the new path.
                    NavCppPath waypoint = _path[_currentIndex++];
                    // A jumpId other than -1 uses the jump runner. Otherwise the segment's
                    // waypoints drive a 3D path runner that does not update animation itself.
                    if (waypoint.jumpId != -1)
                    {
                        _runner = TweenJumpRunner.Get().Set(entity, waypoint);
                        _runner.Enter();
                    }
                    else
                    {
                        _speed.entity = entity;
                        MoveRunner_Path3D runner = MoveRunner_Path3D.Get();
                        runner.updateAnim = false;
                        runner.Set(entity, _speed);
                        runner.Preset(waypoint.GetWaypoints(),now,0);

                        runner.Enter();
                        _runner = runner;
                    }

                    // The first tick happens at once, so the new segment advances in the same
                    // frame that the previous one ended.
                    if (_runner != null) _runner.Tick(now);
                } 
                else
                {
                    status = CompStatus.COMPLETE;
                    // Reaching the end completes the node and resets MOVE_MODE on the entity's own
                    // runtime controller.
                    entity.runtimeController.GetParam().Reset(AIMachineParameter.MOVE_MODE);
                }
            }

            private void retry(double now)
            {
                _retryCount++;
                // The count rises before the test, so the 11th call completes. A failed FindPath
                // leaves the stall timer unreset, so the next tick retries again.
                if (_retryCount > 10)
                {
                    status = CompStatus.COMPLETE;
                    return;
                }

                if (!FindPath(now))
                {
                    return;
                }
                _currentIndex = 0;
                MoveNext(now);
            }

            internal void Start(double now)
            {
                // The animator is set to block 0 and running true once at start; MoveNext then
                // starts the first segment.
                new AnimatorSetJob().SetInt(entity, AnimatorType.Block, 0);
                new AnimatorSetJob().SetBool(entity, AnimatorType.IsRunning, true);
                _speed.origin = entity.speed;
                _speed.entity = entity;
                MoveNext(now);
            }

            internal bool FetchTask()
            {
                clear_task();
                _task = HostTaskManager.Peek();
                // Always returns true. The task may be null, and FindPath then just skips it.
                return true;
            }
            
            internal bool FindPath(double now)
            {
                Vector3 src = entity.position;
                PathFindContext context = new PathFindContext
                {
                    source = src,
                    destiny = dst,
                    radius = entity.radius
                };
                context.loopAdd = entity.data.pathFindLoopAdd;
            
                PathFoundResult result =
                    entity.navScene.FindPath(context, out NavCppPath[] paths);
                // A missing success flag or no segments both fail. On success the same array is
                // stored on the task and as the path, and the stall baseline restarts.
                if ((result & PathFoundResult.Success) == 0 || paths.Length == 0)
                    return false;
                if(_task != null) _task.paths = paths;
                _path = paths;
            
                _oktime = now;
                _prev = entity.position;
            
                return true;
            }
            
            #endregion

            #region Data

            public Vector3 dst;
            
            private readonly SpeedSource _speed = new SpeedSource();
            private IRunner _runner;
            private int _currentIndex = 0;
            private NavCppPath[] _path;
            private HostTask _task;

            internal aux_effect_render effect;
            internal IModelEntity entity;

            #endregion
            
            private Vector3 _prev;
            private double _oktime;
            private int _retryCount = 0;
        }
        
        private class aux_effect_render:IAuxInternalTick
        {
            #region Interface(s)

            public void SetEntity(IEntity entity)
            {
                _entity = (IModelEntity)entity;
            }
            public void Enter()
            {
                // Loading is kept as a coroutine that Tick steps forward once per call.
                _proccess = load();
            }

            
            private IEnumerator load()
            {
                PrefabLoader loader = new PrefabLoader();
                var e = loader.Load(prefab,AssetLife.SceneLife);
                while (e.MoveNext()) yield return null;
                GameObject template = loader.prefab;
                // A failed load leaves no object, so Exit has nothing to return to the pool.
                if(!template) yield break;
                _go = GameObjectPool.Get(template,LifeMode.SceneLife);
                _go.transform.SetParent(SceneCenter.rootTransform);
                IPhysicScene scene = _entity.navScene;
                // The object sits on the nav surface at the destination. If it has a
                // TerrainNormalFitter_Dll, that part is tilted to the ground normal.
                _go.transform.position = scene.GetSurface(dst);
                TerrainNormalFitter_Dll tnf = _go.GetComponentInChildren<TerrainNormalFitter_Dll>();
                if (tnf)
                {
                    Vector3 normal = scene.GetNormal(dst);
                    tnf.transform.rotation = Quaternion.LookRotation(Vector3.forward, normal);
                }
                GameObjectUtils.SetActive(_go, true);
            }

            public void Exit()
            {
                if(_go) GameObjectPool.Back(_go);
                _go = null;
            }

            public void Tick(double now)
            {
                if(_proccess!= null && !_proccess.MoveNext())
                {
                    _proccess = null;
                }

                // A zero or negative due means no timed expiry; then only Clear detaches the
                // effect.
                if (due <= 0) return;
                if (now >= due)
                {
                    // ReSharper disable once SuspiciousTypeConversion.Global
                    _entity.Detach(this);
                }
            }

            internal void Clear()
            {
                // ReSharper disable once SuspiciousTypeConversion.Global
                _entity.Detach(this);
            }
            
            #endregion

            #region Data

            public string prefab;
            public double due;
            public Vector3 dst;
            private IEnumerator _proccess;
            
            private GameObject _go;
            private IModelEntity _entity;

            #endregion
        }
        
        #endregion

        public int notifyCommand;
        
        /** time cost before move push framed. */
        public float jumpIdleTime;
        /** target effect URL*/
        public string destinyEffect;
        /** effect last time, < 0 keeps it until the move ends*/ 
        public float duration;
    }
}
