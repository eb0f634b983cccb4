/*
 * Fires bullet effects from a scene-tree node at points offset from its host. Shots repeat on an
 * interval, but only after the host has moved far enough since the last shot. The node keeps
 * per-run state in Context and hands each shot to a Runner. The Runner registers itself as a
 * ticker on EntityManager.mainThread, loads the prefab over several ticks, places a pooled
 * instance and returns it to the pool once its lifetime has passed. The node succeeds only when
 * its loop count is used up or an interrupt arrives, and each Runner carries on independently of
 * the node.
 */
namespace dl.ai.scene
{
    using game.ai.scenetree;
    using game.manager;
    using pure.assetdb;
    using pure.behavior;
    using pure.database.tree;
    using pure.scene.asset;
    using pure.ticker;
    using pure.utils.debug;
    using pure.utils.mathTools;
    using pure.utils.memory;
    using UnityEngine;
    using System.Collections;


    public sealed class SceneAct_PlayOffsetBullet : SceneActBase
    {
        /// <summary>
        /// Per-run state. Clean zeroes the loop count, due time and fire position, so a reused
        /// context starts with no shots fired and may fire on its first running update.
        /// </summary>
        private sealed class Context : BTContext
        {
            internal int currentLoop;
            internal double dueTime;
            internal Vector3 firePosition;

            protected override void Clean()
            {
                base.Clean();
                currentLoop = 0;
                dueTime = 0;
                firePosition = Vector3.zero;
            }
        }

        private sealed class Runner : ITicker
        {

            private readonly string _asset;
            private string _sourceKey;
            private GameObject _instance;
            private readonly float _due;
            private Vector3 _position;
            private Vector3 _euler;
            private IEnumerator _process;

            internal Runner(string asset, Vector3 pos, float orient, float duration)
            {
                _asset = asset;
                _position = pos;
                // Only yaw is applied: the host's orientation becomes a rotation about the Y axis.
                _euler = new Vector3( 0,orient,0 );
                // _due is an absolute unscaled time fixed when the Runner is built, so time spent
                // loading counts toward the effect's lifetime.
                _due = SystemTime.unityUnScaleTime + duration;
            }

            internal Runner SetSourceKey(string val)
            {
                _sourceKey = val;
                return this;
            }

            /// <summary>
            /// Registers with the ticker before creating the load coroutine, which is advanced only
            /// from Tick, so the first load step runs on the next tick.
            /// </summary>
            internal void Start()
            {
                EntityManager.mainThread.Add(this);
                _process = load_process();
            }

            private IEnumerator load_process()
            {
                var loader = new PrefabLoader();
                var life = AssetLife.SceneLife;
                var e = loader.Load(_asset, life);
                while (e.MoveNext())
                {
                    yield return null;
                }

                // A missing prefab ends the coroutine with nothing spawned; Tick still waits for
                // the due time before unregistering, and then has no instance to return.
                if (!loader.prefab)
                {
                    GlobalLogger.Error(string.Format("{0}. prefab {1} lost", _sourceKey, _asset));
                    yield break;
                }

                var go = GameObjectPool.Get(loader.prefab,LifeMode.SceneLife);
                GameObjectUtils.SetActive(go, true);
                go.transform.position = _position;
                go.transform.eulerAngles = _euler;
                var bullet = go.GetComponent<FxBulletPrefab_Dll>();
                if (bullet)
                {
                    bullet.Play();
                }

                _instance = go;
            }

            /// <summary>
            /// Advances the load until it finishes, then waits until unscaled time passes _due
            /// before unregistering and pooling the instance. Example: duration 2 built at unscaled
            /// time 10 gives _due 12; if loading ends at 10.5, the instance is shown for about 1.5
            /// s.
            /// </summary>
            void ITicker.Tick(double now)
            {
                if (_process != null)
                {
                    if (!_process.MoveNext())
                    {
                        _process = null;
                    }
                }

                if (_process != null)
                {
                    return;
                }

                if (SystemTime.unityUnScaleTime <= _due)
                {
                    return;
                }

                EntityManager.mainThread.Remove(this);
                if (!_instance)
                {
                    return;
                }

                GameObjectPool.Back(_instance);
            }
        }

        public string prefab;
        public float interval;
        public float duration;
        /// <summary>
        /// -1 lifts the limit on shots; any other value caps the number of shots.
        /// </summary>
        public int loops;
        /// <summary>
        /// Minimum host travel between shots. It is compared squared against the host's distance
        /// from the last fire position.
        /// </summary>
        public float distance;

        public Vector3 offset;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING &&
                input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
            }
            else if (ctx.status == CompStatus.RUNING &&
                input.now > ctx.dueTime)
            {
                play_fx(input, ctx);
            }

            // Running is returned until the node is Done, then Success.
            return ctx.status == CompStatus.COMPLETE ? BehaviorStatus.Success : BehaviorStatus.Running;
        }

        private void play_fx(SceneInput input, Context ctx)
        {
            // With loops at -1 this branch never sets Done, so such a node ends only through an
            // interrupt.
            if (ctx.currentLoop >= loops && loops != -1)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }
            var entity = input.host;
            // The distance is measured from the last fire position, which includes the offset and
            // is the origin after Clean. Example: distance 3 needs a squared gap of at least 9
            // before the next shot.
            if ((entity.position - ctx.firePosition).sqrMagnitude< distance.Sqr())
            {
                return;
            }
            // offset.y is applied to world Z, so offset acts as a vector on the ground plane.
            ctx.firePosition = entity.position + new Vector3(offset.x,0,offset.y);
            ++ctx.currentLoop;
            // The next shot comes no earlier than now + interval, and later if the distance check
            // keeps returning early.
            ctx.dueTime = input.now + interval;
            new Runner(prefab, ctx.firePosition, entity.orientation, duration).SetSourceKey(input.root.treeSourceKey).Start();
            ctx.status =CompStatus.RUNING;
        }
    }
}
