/*
 * Drives one effect's behaviour tree for a host entity. Each Tick fills the shared FireFxInput
 * with the time, the candidate targets and this runner as controller, syncs the host's animator
 * speed, and updates the tree from its root. When the tree stops running, completeEvent fires and
 * Done is set. Tree nodes read and write the runner through IFireFxControl: hit and bounce counts,
 * pushed time scales, the fire point and the preset target. SetVO copies the attack's data, Enter
 * seeds the bounce table, and Dispose stops the tree and restores the animator.
 */
using System;
using System.Collections.Generic;
using game.ai.entity;
using game.ai.machine.vo;
using game.lua;
using game.manager;
using pure.behavior;
using pure.database;
using pure.database.tree;
using pure.stateMachine;
using pure.ticker;
using pure.utils;
using pure.utils.animation;
using pure.utils.events;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    public class FxFireRunner : IFireFxControl, IBTRunner, IRunner, ITicker, IDisposable
    {
        public class FxFireEvent : SimpleEvent
        {
        }

        public bool bulletUnlocked { get; set; }
        public long skill { get; private set; }
        public IAttackSource fxSource { get; private set; }
        public AttackVO vo { get; private set; }
        public int fxIndex { get; private set; }
        public double startTime { get; set; }
        public int runnerId { get; set; }
        public string sourceKey => root == null ? string.Empty : root.treeSourceKey;
        public int sourceId => root == null ? -1 : root.treeSourceId;
        public float fireRangeMul { get; private set; }

        public FireFxEnirorment enirorment { get; set; }

        public FxFireEvent completeEvent { get; private set; }

        public IFireFxControl controller => this;

        public TimeScale presetTimeScale { get; private set; }

        /// <summary>
        /// Stack of time-scale entries that tree nodes push and pop; GetTimeScale combines it with
        /// presetTimeScale.
        /// </summary>
        private readonly TimeScaleList _timeScaleData = new TimeScaleList();

        public int maxTargets { get; }

        public int totalHitQty { get; set; }

        /// <summary>
        /// Summed from targetHit on every read; for example {a: 2, b: 1} gives 3.
        /// </summary>
        public int totalHitCount
        {
            get
            {
                int v = 0;
                foreach (var pair in targetHit)
                {
                    v += pair.Value;
                }

                return v;
            }
        }

        public IModelEntity[] potentialTargets { get; set; } = ZeroBuffer<IModelEntity>.Buffer;

        public IDictionary<long, int> bulletBounceTargets { get; } = new Dictionary<long, int>();

        public IDictionary<long, int> targetHit { get; } = new Dictionary<long, int>();

        public bool breakale { get; set; }

        public IModelEntity host { get; }

        public IModelEntity presetTarget { get; set; }

        /// <summary>
        /// Runs the whole root as its tree.
        /// </summary>
        public FxFireRunner(IModelEntity hero, FireFxRoot comp) : this(hero, comp, comp)
        {
        }

        /// <summary>
        /// Throws when the root or the host is null. The input is bound to the root and its work
        /// data before any tick.
        /// </summary>
        public FxFireRunner(IModelEntity hero, FireFxRoot comp, BehaviorTree<FireFxInput, FireFxOutput> runNode)
        {
            _runRoot = runNode;
            root = comp ?? throw new System.Exception("no comp");
            host = hero ?? throw new System.Exception("no host");
            completeEvent = new FxFireEvent();
            presetTimeScale = new TimeScale(1, 1);
            maxTargets = 1;
            Done = false;
            runnerId = hero.runtimeId;
            comp.treeSourceKey = root.sourceFile;
            _input.root = comp;
            _input.workData = comp.GetWorkData();
            // The space transform is set only when the host's nav scene is dynamic; otherwise it
            // is null.
            enirorment = new FireFxEnirorment
            {
                display = FireDisplay.Fight,
                fightable = true,
                forceLayer = false,
                layer = 0,
                space = hero.navScene != null && hero.navScene.dynamic ? hero.navScene.transform : null
            };
        }

        /// <summary>
        /// Combines presetTimeScale, taken from the VO's animSpeed, with the pushed entries that
        /// are active at this time and on the host's current frame.
        /// </summary>
        public TimeScale GetTimeScale(double now)
        {
            var s = _timeScaleData.GetScale(now, host.time.frame);
            return presetTimeScale * s;
        }

        void IFireFxControl.AddTimeScale(TimeScaleData item)
        {
            _timeScaleData.Add(item);
        }

        void IFireFxControl.PopTimeScale()
        {
            _timeScaleData.Pop();
        }

        private readonly BehaviorTree<FireFxInput, FireFxOutput> _runRoot;

        public IFireFxControl SetVO(AttackVO value, int idx)
        {
            vo = value;
            fxIndex = idx;
            fireRangeMul = vo.fireRangeMul;
            skill = vo.skillId;
            presetTarget = vo.target;
            fxSource = vo.source;
            // The VO's animSpeed becomes the base scale that GetTimeScale multiplies by the pushed
            // entries.
            presetTimeScale = TimeScale.one * vo.animSpeed;
            return this;
        }


        public Vector3 targetPos { get; set; }

        private FireFxInput _input = new FireFxInput();
        private FireFxOutput _output = new FireFxOutput();
        public bool Done { get; private set; }

        protected FireFxRoot root { get; }

        private float _animSpeed = 1;

        /// <summary>
        /// Marks the preset target as already hit once for bouncing. Dictionary.Add throws on a
        /// repeated key, so Enter runs once per runner.
        /// </summary>
        public void Enter()
        {
            if (presetTarget != null)
                bulletBounceTargets.Add(presetTarget.id, 1);
        }


        public virtual void Tick(double now)
        {
            _input.now = now;
            _input.potentialTargets = potentialTargets;
            // newTargets is emptied at the start of every tick, so it only holds what the tree
            // adds during this tick.
            if (_input.newTargets.Count > 0)
                _input.newTargets.Clear();
            _input.ctrl = this;
            // Uses the time-scale type left in the input by the last node that set one, such as an
            // animation node.
            update_animspeed(now);

            // Any status other than Running, success or failure alike, ends the runner.
            if (BehaviorTree_Root<FireFxInput, FireFxOutput>.UpdateAsRoot(_runRoot, _input, _output)
                != BehaviorStatus.Running)
            {
                clear_animation_speed();
                completeEvent.Invoke();
                Done = true;
            }
        }

        [Obsolete]
        public void Exit()
        {
            // Always throws; runners are ended with Dispose.
            throw new Exception("please use dispose instead");
        }

        public void Pause()
        {
            if (root != null)
                root.Pause(_input, _output);
        }

        public void Resume()
        {
            if (root != null)
                root.Resume(_input, _output);
        }

        /// <summary>
        /// The bullet shares this runner's root and is ticked by the entity manager's ticker;
        /// subclasses may return another bullet.
        /// </summary>
        public virtual IBullet CreateBullet(BulletEmitBase emitter)
        {
            return new Bullet(root, emitter){ticker = EntityManager.ticker};
        }

        private void update_animspeed(double now)
        {
            var ts = GetTimeScale(now);
            var curr = ts.GetScale(_input.timeScaleType);
            // The animator is updated only when the speed moves by more than 0.0001. Example:
            // going from 1 to 0.5 calls the job with 0.5 and stores 0.5, while going from 1 to
            // 1.00005 sends nothing.
            if (Math.Abs(curr - _animSpeed) > 0.0001f)
            {
                _animSpeed = curr;
                new AnimatorSpeedJob().Call(host, curr);
            }
        }

        private void clear_animation_speed()
        {
            // Resets the host animator only when the last speed sent differs from 1, then drops
            // every pushed time scale.
            if (host != null && Math.Abs(1 - _animSpeed) > 0.0001f)
            {
                new AnimatorSpeedJob().Call(host, 1);
            }

            _timeScaleData.Clear();
        }

        #region IDispose

        public bool isDisposed { get; private set; }

        /// <summary>
        /// Runs once. With disposing true it stops the tree, removes the completion listeners and
        /// resets the animator. Both paths dispose and null the input and output, so Tick must not
        /// be called afterwards.
        /// </summary>
        protected virtual void DoDispose(bool disposing)
        {
            if (isDisposed)
                return;
            isDisposed = true;
            if (disposing)
            {
                if (root != null && _input != null && _output != null)
                {
                    root.Stop(_input, _output);
                }

                if (completeEvent != null)
                {
                    completeEvent.RemoveAllListeners();
                    completeEvent = null;
                }

                clear_animation_speed();
            }

            _input?.Dispose();
            _output?.Dispose();
            _output = null;
            _input = null;
            presetTimeScale = TimeScale.one;
        }

        public void Dispose()
        {
            DoDispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~FxFireRunner()
        {
            DoDispose(false);
        }

        #endregion
    }
}
