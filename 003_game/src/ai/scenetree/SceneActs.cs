/*
 * Defines the scene-act nodes that a runner ticks. Each act keeps per-run state in a context
 * fetched from the shared SceneInput, sets up in OnStart and reports through OnUpdate; for most
 * acts, a context status of Ended yields Success and anything else yields Running. Acts check
 * ProcessMode.Quick to end early, but effects already begun in OnStart, such as
 * animations, hits and controller swaps, still happen. Contexts release what they hold in Clean,
 * for example detaching props or exiting attack runners. PlayBullet hands each shot to its own
 * ticker, which can outlive the act.
 */
using game.asset;
using game.ai.entity;
using game.lua;
using game.manager;
using game.mono.data.npc;
using game.mono.mono;
using game.physic;
using pure.assetdb;
using pure.behavior;
using pure.database.tree;
using pure.lang;
using pure.scene.asset;
using pure.stateMachine;
using pure.stateMachine.machine;
using pure.ticker;
using pure.utils.animation;
using pure.utils.debug;
using pure.utils.mathTools;
using pure.utils.memory;
using UnityEngine;
using UnityEngine.UI;

namespace game.ai.scenetree
{
    public sealed class SceneAct_AddPrefab : SceneActBase
    {
        class Context : BTContext
        {
            internal AuxRenderer renderer;
            internal IModelEntity host;
            internal bool removeAsExit;

            /// <summary>
            /// Detaches only when removeAsExit was set at start and a prop was attached; a
            /// QuickComplete start leaves renderer null, so nothing is detached.
            /// </summary>
            protected override void Clean()
            {
                base.Clean();
                if (removeAsExit && renderer != null && host != null)
                {
                    host.Detach(renderer);
                }

                host = null;
                renderer = null;
            }
        }

        public bool removeAsExit = true;
        public string body;
        public string bone;
        public string prefab;

        public Vector3 offset;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.removeAsExit = removeAsExit;
            ctx.host = input.host;
            // Under QuickComplete no prop is attached at all.
            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            var o = new AuxRenderer(prefab, body, bone, double.MaxValue)
            {
                offset = offset
            };
            input.host.Attach(o);

            ctx.renderer = o;
            ctx.status = CompStatus.RUNING;
        }

        /// <summary>
        /// After a normal start nothing here sets Ended, so the act stays Running, with the prop
        /// attached, until QuickComplete.
        /// </summary>
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (ctx.status != CompStatus.COMPLETE)
            {
                return BehaviorStatus.Running;
            }

            return BehaviorStatus.Success;
        }
    }

    public sealed class SceneAct_Animation : SceneActBase
    {
        class Context : BTContext
        {
            internal double duetime;

            protected override void Clean()
            {
                base.Clean();
                duetime = 0;
            }
        }

        public AnimatorActionType actionType;

        public int anim;
        public int paramName;
        public AnimatorControllerParameterType paramType;
        public float paramValue;

        public AnimatorPart animPart;
        public string bone;
        public float duration;
        public bool forHost;

        /// <summary>
        /// The animation is applied before the QuickComplete check, so it is still set when
        /// completing quickly; a duration of exactly 0 makes the act finish at once.
        /// </summary>
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            set_anim(input);
            var ctx = GetContext<Context>(input);
            if (duration.Equals(0f) || input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            ctx.status = CompStatus.RUNING;
            // Example: now 10.0 and duration 1.5 give duetime 11.5.
            ctx.duetime = input.now + duration;
        }

        void set_anim(SceneInput input)
        {
            // With forHost, SceneCenter.followTarget is used instead of the runner's entity; if it
            // is not an IModelEntity, nothing is applied.
            var host = forHost ? SceneCenter.followTarget as IModelEntity : input.host;
            if (host == null)
            {
                return;
            }

            if (actionType == AnimatorActionType.Play)
            {
                new AnimatorPlayJob().Call(host, anim);
            }
            else
            {
                new AnimatorSetJob().Call(host, paramName, paramType, paramValue);
            }
        }

        /// <summary>
        /// Resuming an act that has already ended applies its animation again; an act that is still
        /// playing is left as it is.
        /// </summary>
        protected override void OnResume(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.COMPLETE)
            {
                set_anim(input);
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            // The comparison is strict, so a tick at exactly duetime still returns Running.
            if (ctx.status == CompStatus.RUNING && input.now > ctx.duetime)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (ctx.status != CompStatus.COMPLETE)
            {
                return BehaviorStatus.Running;
            }

            return BehaviorStatus.Success;
        }
    }

    /// <summary>
    /// OnUpdate always returns Running, so this act never ends with Success or Failure itself;
    /// GetBubble builds the bubble data for callers.
    /// </summary>
    public sealed class SceneAct_Bubble : SceneActBase
    {
        public int langKey;
        public float duration;

        public float weight;
        public Color color;
        public int size;
        public string prefab;
        public string source;
        public string audio;

        public bool forHost;

        public int heroId;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);

            ctx.status = CompStatus.RUNING;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Running;
        }

        string _content;

        /// <summary>
        /// The localized text is looked up once and cached on the node, so every run shares it;
        /// each call returns a new SpeakBubble.
        /// </summary>
        public SpeakBubble GetBubble()
        {
            if (_content == null)
            {
                _content = XLang.GetWord(langKey);
            }

            return new SpeakBubble
            {
                color = color,
                duration = duration,
                content = _content,
                fontSize = size,
                prefab = prefab,
                audioSource = source,
                audio = audio,
            };
        }
    }

    public sealed class SceneAct_ChangeCpx : SceneActBase
    {
        public string machine;

        /// <summary>
        /// Status is set to Ended before the lookup, so the act finishes on its first update
        /// whether or not the machine is found; a missing name only skips the swap.
        /// </summary>
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
            if (!MachineFileUtils.TryGet(machine, out var machineData))
            {
                return;
            }

            input.host.runtimeController.ChangeSource(machineData);
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);

            if (ctx.status != CompStatus.RUNING)
            {
                return BehaviorStatus.Success;
            }

            return BehaviorStatus.Running;
        }
    }

    public sealed class SceneAct_ChangeSummoner : SceneActBase
    {
        public TargetObject target;

        public bool clear;
        public string machine;

        /// <summary>
        /// Returns null when clear is set or the target cannot be resolved, and that null becomes
        /// the follow target and summon host.
        /// </summary>
        IModelEntity get_host(IModelEntity self)
        {
            if (clear)
            {
                return null;
            }

            if (!target.TryGet(self, out IModelEntity en))
            {
                return null;
            }

            return en;
        }

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;
            var en = input.host;
            var host = get_host(input.host);
            en.targets.Clear().Set(TargetType.Follow, host);
            BridgeCallLua.SetSummonHost(en, host);

            //切换机器
            if (!MachineFileUtils.TryGet(machine, out var mach))
            {
                return;
            }

            // Returning above when the machine is missing also leaves the relation unchanged; the
            // relation is updated only after a controller swap.
            input.host.runtimeController.ChangeSource(mach);

            //此处需要修改怪物的阵营
            if (host != null)
            {
                // Following the host entity makes the summon an Ally; following any other entity
                // copies that entity's relation.
                en.relation = host.isHost ? Relation.Ally : host.relation;

                return;
            }

            // With no new host, the relation falls back to the NpcData_Dll found under the entity,
            // if there is one; otherwise it stays unchanged.
            var data = en.GetComponentInChildren<NpcData_Dll>();
            if (data)
            {
                en.relation = data.relation;
            }
        }

        /// <summary>
        /// Always reports Success, because all the work is done in OnStart.
        /// </summary>
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

    public sealed class SceneAct_DeadAnim : SceneActBase
    {
        class Context : BTContext
        {
            internal double duetime;
        }

        public float duration;
        public int maxAngle;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);

            // The dead hit is added even under QuickComplete; only the wait is skipped.
            get_hit_vo(input.host);

            ctx.duetime = input.now + duration;
            ctx.status = input.mode == ProcessMode.Quick ? CompStatus.COMPLETE : CompStatus.RUNING;
        }

        static void get_hit_vo(IModelEntity en)
        {
            var hit = new HitInfo().SetDead(true).SetStun(2f, 2f).SetSelf(en).SetSource(HitSource.Hit);
            en.hitCollection.Add(hit, false);
        }

        /// <summary>
        /// Example: a start at now 5 with duration 2 sets duetime 7; ticks up to now 7 return
        /// Running, and the first tick past 7 returns Success.
        /// </summary>
        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);

            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (ctx.status != CompStatus.RUNING)
            {
                return BehaviorStatus.Success;
            }

            if (input.now > ctx.duetime)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            if (ctx.status != CompStatus.COMPLETE)
            {
                return BehaviorStatus.Running;
            }

            return BehaviorStatus.Success;
        }
    }

    public sealed class SceneAct_Dispose : SceneActBase
    {
        /// <summary>
        /// Only marks the entity; the act is Ended at once and always reports Success.
        /// </summary>
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<DefaultContext>(input);
            ctx.status = CompStatus.COMPLETE;

            input.host.MarkWillDispose();
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            return BehaviorStatus.Success;
        }
    }

    public sealed class SceneAct_Fight : SceneActBase
    {
        /// <summary>
        /// Holds the attack runner of the current shot, the shot count, the orientation captured at
        /// start and the time of the next shot.
        /// </summary>
        class Context : BTContext
        {
            internal firefx.AttackRunner runner;
            internal int currentLoop;
            internal float orient;
            internal double fireTime;
            internal machine.vo.AttackVO vo;

            /// <summary>
            /// A new AttackRunner is created for each shot from the same vo.
            /// </summary>
            internal void Start(IModelEntity host)
            {
                runner = new firefx.AttackRunner();
                runner.SetEntity(host).SetVO(vo).Enter();
                status = CompStatus.RUNING;
            }

            /// <summary>
            /// Clean calls this too, so a shot still running is exited when the context is cleaned.
            /// </summary>
            internal void Clear()
            {
                if (runner != null)
                {
                    runner.Exit();
                    runner = null;
                }
            }

            protected override void Clean()
            {
                base.Clean();
                Clear();
                currentLoop = 0;
                orient = 0f;
                fireTime = 0d;
            }
        }

        public int skillId;
        public float interval;

        public Vector2 orientRange;
        public bool isOrientOffset;

        public int loops;

        /// <summary>
        /// Ready means waiting for fireTime, so even the first shot is delayed by interval. vo.type
        /// is set to AssignPosition, and play then writes the position the shot is aimed at.
        /// </summary>
        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);

            // An unknown skill id is logged and the act is Ended, so it reports Success on its
            // first update.
            if (BridgeSkillUtils.GetOrCreateTempSkill(skillId, out ctx.vo))
            {
                ctx.currentLoop = 0;
                ctx.fireTime = input.now + interval;
                ctx.orient = input.host.orientation;
                ctx.vo.type = machine.vo.FireLocation.AssignPosition;
                ctx.status = CompStatus.WAIT;
            }
            else
            {
                GlobalLogger.Error($"skillId= {skillId} is not a Skill ");
                ctx.status = CompStatus.COMPLETE;
            }
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);

            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
            }

            // Ready and Playing are checked in the same update, so a shot fired in this tick is
            // also ticked in this tick.
            if (ctx.status == CompStatus.WAIT)
            {
                if (input.now > ctx.fireTime)
                {
                    play(input, ctx);
                }
            }

            if (ctx.status == CompStatus.RUNING)
            {
                ctx.runner.Tick(input.now);
                if (ctx.runner == null || ctx.runner.Done)
                {
                    on_complete(ctx, input.now);
                }
            }

            if (ctx.status != CompStatus.COMPLETE)
            {
                return BehaviorStatus.Running;
            }

            return BehaviorStatus.Success;
        }

        //播放
        void play(SceneInput input, Context ctx)
        {
            // Distance and angle each come from host.nextRandom within their ranges. Example:
            // minRange 2, maxRange 6 and a random value of 0.5 give distance 4; orientRange (-30,
            // 30) with 0.25 gives -15, plus the starting orientation when isOrientOffset is set.
            var host = input.host;

            var distance = Mathf.Lerp(ctx.vo.minRange, ctx.vo.maxRange, host.nextRandom);
            var orient = Mathf.Lerp(orientRange.x, orientRange.y, host.nextRandom);
            if (isOrientOffset)
            {
                orient += ctx.orient;
            }

            // The host turns to the chosen angle, and the shot point is distance units from the
            // host along Vector3.forward rotated by that angle.
            host.orientation = orient;
            Vector3 d = VectorMath.Rotate(Vector3.forward, orient) * distance;
            d = d + input.host.position;
            ctx.vo.position = d;

            ctx.Start(host);
        }

        void on_complete(Context ctx, double now)
        {
            ctx.Clear();
            // A loops value of -1 repeats without end; otherwise loops is the total number of
            // shots, each fired interval after the previous one finished. Example: loops 3 fires
            // shots 1, 2 and 3 and then ends; loops 0 and 1 both fire one shot.
            if (++ctx.currentLoop < loops || loops == -1)
            {
                ctx.fireTime = now + interval;
                ctx.status = CompStatus.WAIT;
            }
            else
            {
                ctx.status = CompStatus.COMPLETE;
            }
        }
    }

    public sealed class SceneAct_LookAt : SceneActBase
    {
        class Context : BTContext
        {
            internal Vector3 position;
            internal IModelEntity host;
            internal object target;

            /// <summary>
            /// Reads the target's current position: a GameObject's transform position, an
            /// IMovable's position, or the origin for anything else.
            /// </summary>
            internal Vector3 Get()
            {
                if (target is GameObject go)
                {
                    return go.transform.position;
                }

                if (!(target is IMovable og))
                {
                    return Vector3.zero;
                }

                return og.position;
            }

            protected override void Clean()
            {
                base.Clean();
                host = null;
                target = null;
            }
        }

        public TargetObject targetObj;

        public RunMode runMode;
        public bool forHost;

        protected override void OnStart(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            ctx.host = forHost ? (IModelEntity)SceneCenter.followTarget : input.host;
            // A target that cannot be resolved throws instead of ending the act, and the exception
            // propagates out of the runner's Tick.
            if (!targetObj.TryGet(ctx.host, out ctx.target))
            {
                throw new System.Exception($"not target found :{ctx.host.name}");
            }

            // The host turns once here in every mode. Sync keeps the act Playing so OnUpdate can
            // follow a moving target; any other run mode ends after this single turn.
            ctx.position = ctx.Get();
            ctx.host.LookAt(ctx.position);

            if (input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
                return;
            }

            ctx.status = runMode == RunMode.Forever ? CompStatus.RUNING : CompStatus.COMPLETE;
        }

        protected override BehaviorStatus OnUpdate(SceneInput input, SceneOutput output)
        {
            var ctx = GetContext<Context>(input);
            if (ctx.status == CompStatus.RUNING)
            {
                var pos = ctx.Get();
                // LookAt is called again only when the target has moved, using Unity's approximate
                // Vector3 equality; in Sync mode nothing but QuickComplete ends the act.
                if (pos != ctx.position)
                {
                    ctx.host.LookAt(pos);
                    ctx.position = pos;
                }

                if (input.mode == ProcessMode.Quick)
                {
                    ctx.status = CompStatus.COMPLETE;
                }
            }

            if (ctx.status != CompStatus.COMPLETE)
            {
                return BehaviorStatus.Running;
            }

            return BehaviorStatus.Success;
        }
    }

    public sealed class SceneAct_PlayBullet : SceneActBase
    {
        class Context : BTContext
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

        /// <summary>
        /// A standalone ticker that can outlive the act. It registers with
        /// EntityManager.mainThread, loads and places the prefab, and returns it to GameObjectPool
        /// once its duration has passed.
        /// </summary>
        class Runner : ITicker
        {
            readonly string _asset;
            string _sourceKey;
            GameObject _instance;
            readonly float _due;
            Vector3 _position;
            Vector3 _euler;

            internal Runner(string asset, Vector3 pos, float orient, float duration)
            {
                _asset = asset;
                _position = pos;
                _euler = new Vector3(0, orient, 0);
                // The expiry uses unscaled time fixed at construction, not the tree's now, so
                // loading time counts toward the duration.
                _due = SystemTime.unityUnScaleTime + duration;
            }

            internal Runner SetSourceKey(string val)
            {
                _sourceKey = val;
                return this;
            }

            internal void Start()
            {
                EntityManager.mainThread.Add(this);
                _process = load_process();
            }

            System.Collections.IEnumerator _process;

            System.Collections.IEnumerator load_process()
            {
                var loader = new PrefabLoader();
                var e = loader.Load(_asset, AssetLife.KeepForever);
                while (e.MoveNext())
                {
                    yield return null;
                }

                // A missing prefab ends loading with nothing shown; the ticker still unregisters
                // once the duration passes and returns nothing to the pool.
                if (!loader.prefab)
                {
                    GlobalLogger.Error($"{_sourceKey}. prefab {_asset} lost");
                    yield break;
                }

                var go = loader.prefab.Get();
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
            /// Loading is stepped first, and the expiry check runs only after loading has finished,
            /// so the ticker stays registered until both are done.
            /// </summary>
            void ITicker.Tick(double now)
            {
                if (_process != null && !_process.MoveNext())
                {
                    _process = null;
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
                if (_instance)
                {
                    GameObjectPool.Back(_instance);
                }
            }
        }

        public string prefab;

        public float interval;
        public float duration;
        public int loops;
        public float distance;

        /// <summary>
        /// Under QuickComplete no bullet is fired.
        /// </summary>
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
            // dueTime starts at 0, so the first update after the start tries to fire immediately.
            if (ctx.status == CompStatus.RUNING && input.mode == ProcessMode.Quick)
            {
                ctx.status = CompStatus.COMPLETE;
            }
            else if (ctx.status == CompStatus.RUNING && input.now > ctx.dueTime)
            {
                play_fx(input, ctx);
            }

            if (ctx.status != CompStatus.COMPLETE)
            {
                return BehaviorStatus.Running;
            }

            return BehaviorStatus.Success;
        }

        void play_fx(SceneInput input, Context ctx)
        {
            // A loops value of -1 fires without limit. Each shot also needs the host to be at
            // least distance away from the last fire position, compared as squared lengths;
            // firePosition starts at the origin, so the first shot needs that distance from the
            // origin. Example: with distance 3 and a move of 2 units, the tick is skipped without
            // advancing dueTime, so the next update tries again.
            if (ctx.currentLoop < loops || loops == -1)
            {
                var host = input.host;
                if ((host.position - ctx.firePosition).sqrMagnitude < distance.Sqr())
                {
                    return;
                }

                ctx.firePosition = host.position;
                ctx.currentLoop++;
                ctx.dueTime = input.now + interval;
                new Runner(prefab, host.position, host.orientation, duration).SetSourceKey(input.root.treeSourceKey)
                    .Start();
                ctx.status = CompStatus.RUNING;
            }
            else
            {
                // After the last shot the act ends on the next due update, one interval later, not
                // on the update that fired it.
                ctx.status = CompStatus.COMPLETE;
            }
        }
    }
}
