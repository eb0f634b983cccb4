// ************************************************
// filename:    Bullet.cs
// create_time: 2022-08-03 20:54:59
// describe:
// ************************************************

using System;
using System.Collections.Generic;
using game.ai.machine;
using game.ai.entity;
using game.manager;
using game.mono;
using game.mono.data;
using game.physic;
using pure.behavior;
using pure.database.tree;
using pure.physic;
using pure.stateMachine;
using pure.stateMachine.core;
using pure.ticker;
using pure.utils.mathTools;
using pure.utils.task;
using pure.utils.timeScale;
using UnityEngine;

namespace game.ai.firefx
{
    /// <summary>
    /// Projectile entity driven by the ticker. Start registers it, and Tick waits out the scaled
    /// delay. It then runs the direct children of _node each frame until a pass ends, and after
    /// that it finishes and disposes itself.
    /// </summary>
    public class Bullet : ComplexEntity, IBullet, IBulletLauncher, IMovable, IRotatable, IBTRunner, IScalable, IRunner
    {
        /// <summary>
        /// Always reads 0; assigning to it leaves nothing changed.
        /// </summary>
        public float speed { get => 0; set => value = 0; }

        public Vector3 localPosition => position;

        public float radius { get; set; }
        public float height { get; set; }

        public IAoi aoi => SceneCenter.aoi;
        public PhysicStatus physicStatus { get; set; }

        public Movement movement { get; set; }

        public IAoiBlock aoiblock { get; set; }
        public int runnerId { get; private set; }

        /// <summary>
        /// Once dispose_self clears _root, this reports -1 and sourceKey reports an empty string.
        /// </summary>
        public int sourceId => _root == null ? -1 : _root.treeSourceId;

        public string sourceKey => _root == null ? string.Empty : _root.treeSourceKey;

        public bool Done { get; private set; }

        public Vector3 velocity { get; set; }
        public Vector3 preferVelocity { get; set; }

        public float maxSpeed { get; set; }

        public int triangle { get; set; }

        public short navLayer { get; set; }

        /// <summary>
        /// Only ever assigned null, in the constructor.
        /// </summary>
        public IPhysicScene navScene { get; }

        public RvoData rvo { get; set; }

        public FireFxEnirorment enirorment { get; set; }

        public Vector3 prevPosition { get; private set; }

        public Vector3 groudPosition { get; set; }

        public bool stopped { get; set; }

        public int cntBounce { get; set; }

        public OrientMode orientMode { get; set; }

        public int groupPhase { get; set; }

        public int loops { get; set; }

        public bool autoDispose { get; set; }

        public Vector3 destinty { get; set; }

        public IFireFxControl controller { get; private set; }

        public IModelEntity host { get; private set; }

        public int index { get; set; }
        public int cntSibling { get; set; }
        public float delay { get; set; }
        public TimeScaleType delayScaleType { get; set; }

        public TimeScaleType timeScaleType { get; private set; }
        public TimeScale timeScale { get; private set; }

        public IModelEntity target { get; set; }

        public float scale { get; set; }

        /// <summary>
        /// Changed only through IMovable.MoveTo, so every move also records prevPosition and the
        /// position invalidation.
        /// </summary>
        [NonSerialized] Vector3 _position;
        public Vector3 position => _position;

        [NonSerialized] float _orientation;
        public float orientation
        {
            get => _orientation;
            set
            {
                // Changes smaller than 0.00001 degrees are ignored, so _rotate is not rebuilt for
                // them. _rotate always holds a yaw-only rotation about Y; setting 90 stores
                // Quaternion.Euler(0, 90, 0).
                if (Mathf.Abs(_orientation - value) > 0.00001f)
                {
                    _orientation = value;
                    _rotate = Quaternion.Euler(new Vector3(0, _orientation, 0));
                }
            }
        }

        public float localOrient => _orientation;

        private Quaternion _rotate;

        /// <summary>
        /// The setter keeps the whole quaternion but copies only its Y euler angle into
        /// orientation, so any pitch or roll lives only in rotate. It skips the change threshold
        /// the orientation setter uses.
        /// </summary>
        public Quaternion rotate
        {
            get => _rotate;
            set
            {
                _rotate = value;
                _orientation = value.eulerAngles.y;
            }
        }

        public bool isFlyBullet { get; set; }
        public bool playing { get; set; }

        /// <summary>
        /// Entity id mapped to how many times that entity was added as a target.
        /// BulletInput.OnTargetAdd increments it, and BulletOutput.BulletResult publishes it.
        /// </summary>
        public IDictionary<long, int> targetHit { get; } = new Dictionary<long, int>();

        public bool visible { get; set; } = true;

        public List<IBulletRenderModifier> modifiers { get; }

        private CompStatus _status;
        /// <summary>
        /// _prevTime and _passTime accumulate scaled time during the start delay. _startTime is the
        /// host time at which running began and is the base for bulletLife.
        /// </summary>
        private double _prevTime;
        private double _passTime;
        private double _startTime;

        /// <summary>
        /// Stack of extra time scales that tree nodes push and pop through BulletInput. Each tick
        /// it is multiplied into the controller's scale.
        /// </summary>
        private TimeScaleList _timeScales = new TimeScaleList();

        private FireFxRoot _root;
        private BehaviorTree<FireFxInput, FireFxOutput> _node;

        private BulletInput _input = new BulletInput();
        private BulletOutput _output = new BulletOutput();

        /// <summary>
        /// Marks a position change that is still pending. Tick clears it after reinserting into the
        /// aoi, so the next MoveTo records prevPosition again.
        /// </summary>
        private InvalidateCache _invalidate;

        /// <summary>
        /// The bullet shares the root's work data through _input. triangle and runnerId stay -1
        /// until set; Init sets runnerId.
        /// </summary>
        public Bullet(FireFxRoot root, BehaviorTree<FireFxInput, FireFxOutput> node)
        {
            _root = root;
            _node = node;

            _input.root = root;
            _input.workData = root.GetWorkData();

            triangle = -1;
            timeScale = new TimeScale(1, 1);
            navScene = null;

            runnerId = -1;
            scale = 1;
            modifiers = new List<IBulletRenderModifier>();
        }

        /// <summary>
        /// Must run before Start, because Start reads host.time and Tick needs controller. Targets
        /// are appended to whatever _input already holds, not replacing it. runnerId becomes the
        /// host's runtimeId.
        /// </summary>
        void IBullet.Init(BulletEmitBase emit, IBulletLauncher launcher, FireFxInput input, FireFxOutput output)
        {
            _input.potentialTargets = input.ctrl.potentialTargets;
            _input.currentTarget = input.currentTarget;
            foreach (long t in input.targets)
            {
                _input.targets.Add(t);
            }

            _input.emit = emit;
            _input.launcher = launcher;
            _input.ctrl = input.ctrl;
            cntSibling = emit.numParticle;

            controller = input.ctrl;
            host = input.host;
            _output.CopyResultFrom(output);
            _input.bullet = this;
            runnerId = input.host.runtimeId;
            enirorment = controller.enirorment;
        }

        /// <summary>
        /// Registers with the ticker. Only an exact zero delay starts at once. Any other value
        /// enters the Start status and remembers the host time so Tick can accumulate scaled time
        /// from it.
        /// </summary>
        void IBullet.Start()
        {
            ticker.Add<Bullet>(this);
            if (delay.Equals(0))
            {
                do_start();
            }
            else
            {
                _status = CompStatus.WAIT;
                _prevTime = host.time.time;
            }
        }

        public override void Initialize()
        {
        }

        void IBullet.AddTimeScale(TimeScaleData val)
        {
            _timeScales.Add(val);
        }

        void IBullet.PopTimeScale()
        {
            _timeScales.Pop();
        }

        void IRunner.Enter()
        {
        }

        /// <summary>
        /// The time scale is refreshed first so that both the delay and the tree use this frame's
        /// scale. Example: with delay 0.5, each Start tick adds scaled elapsed time to _passTime.
        /// The tick that reaches 0.5 switches to Running, but the tree first updates on the
        /// following tick.
        /// </summary>
        public override void Tick(double now)
        {
            update_timescale(now);
            switch (_status)
            {
                case CompStatus.COMPLETE:
                case CompStatus.FAILURE:
                    return;
                case CompStatus.WAIT:
                    timeScale.CalcTime(now, delayScaleType, ref _prevTime, ref _passTime);
                    if (_passTime >= delay)
                    {
                        do_start();
                    }

                    break;
                case CompStatus.RUNING:
                    update_tree(now);
                    break;
            }

            // update_tree may already have finished and disposed the bullet, so nothing after this
            // point may touch the released state.
            if (_status == CompStatus.COMPLETE)
            {
                return;
            }

            UpdateAuxiliary(now);

            if (willDispose)
            {
                Dispose();
                return;
            }

            // Reacts only when a MoveTo has happened since the last clear. The bullet is
            // reinserted into the aoi only when the display mode is invisible.
            if (_invalidate.Contains(InvalidateType.Position))
            {
                _invalidate.Clear();
                if (aoi != null && enirorment.display == FireDisplay.Fight)
                {
                    aoi.Insert(this);
                }
            }
        }

        void IRunner.Exit()
        {
        }

        /// <summary>
        /// Forwards the pause to each direct child of _node. Once dispose has nulled _node, it does
        /// nothing.
        /// </summary>
        void IRunner.Pause()
        {
            if (_node != null)
            {
                for (int i = 0; i < _node.numChildren; i++)
                {
                    _node.GetChildAt(i).Pause(_input, _output);
                }
            }
        }

        void IRunner.Resume()
        {
            if (_node != null)
            {
                for (int i = 0; i < _node.numChildren; i++)
                {
                    _node.GetChildAt(i).Resume(_input, _output);
                }
            }
        }

        /// <summary>
        /// Takes the start time from the host clock, so bulletLife counts from the end of the delay
        /// rather than from Start.
        /// </summary>
        private void do_start()
        {
            _startTime = host.time.time;
            _status = CompStatus.RUNING;
        }

        /// <summary>
        /// newTargets is emptied before the tree runs, so nodes such as FireFxHit_IterTargets see
        /// only the targets added during this update.
        /// </summary>
        private void update_tree(double now)
        {
            if (_root == null)
            {
                return;
            }

            _input.now = now;
            _input.bulletLife = (float) (now - _startTime);
            _input.newTargets.Clear();
            // Any result other than Runing ends the bullet: it is marked Done, set to Finish and
            // disposed, all in the same tick.
            if (bt_update(_node, _input, _output) != BehaviorStatus.Running)
            {
                _status = CompStatus.COMPLETE;
                Done = true;
                Dispose();
            }
        }

        /// <summary>
        /// Visits children in order and skips disabled ones and those whose status is already
        /// Finish. The first child that returns Accomplished or Feiled ends the pass; its status is
        /// returned, and later children do not run this frame. Any other status throws.
        /// </summary>
        private static BehaviorStatus bt_update(BehaviorTree<FireFxInput, FireFxOutput> node, FireFxInput input, FireFxOutput output)
        {
            for (int i = 0; i < node.numChildren; i++)
            {
                BehaviorTree<FireFxInput, FireFxOutput> child = node.GetChildAt(i);
                if (!child.enabled || child.GetStatus(input) == CompStatus.COMPLETE)
                {
                    continue;
                }

                BehaviorStatus r = child.Update(input, output);
                switch (r)
                {
                    case BehaviorStatus.Running:
                        break;
                    case BehaviorStatus.Success:
                    case BehaviorStatus.Failure:
                        return r;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return BehaviorStatus.Running;
        }

        /// <summary>
        /// Gap between the two surfaces: center distance minus both radii, negative when they
        /// overlap. Example: centers 5 apart with radii 1 and 0.5 gives 3.5.
        /// </summary>
        float IMovable.DistanceTo(IMovable tgt)
        {
            if (tgt == this)
            {
                return 0;
            }

            return (tgt.position - position).magnitude - (tgt.radius + radius);
        }

        /// <summary>
        /// Only the first move since the flag was last cleared saves prevPosition. Example:
        /// starting at A, calling MoveTo B and then MoveTo C in one frame leaves prevPosition at A.
        /// </summary>
        void IMovable.MoveTo(Vector3 coords)
        {
            if (position != coords)
            {
                if (!_invalidate.Contains(InvalidateType.Position))
                {
                    prevPosition = _position;
                    _invalidate.Add(InvalidateType.Position);
                }

                _position = coords;
            }
        }

        /// <summary>
        /// Turns the bullet toward a point by yaw only, through the orientation setter and its
        /// threshold.
        /// </summary>
        public void LookAt(Vector3 tgt) => orientation = VectorMath.CalcOrientation(tgt - position);

        public void LookAt(IMovable tgt)
        {
            if (tgt != null)
            {
                LookAt(tgt.position);
            }
        }

        /// <summary>
        /// Until Init sets controller, the scale stays at its initial (1, 1). After that it is the
        /// controller's scale times the stacked entries for the current frame.
        /// </summary>
        private void update_timescale(double now)
        {
            if (controller != null)
            {
                timeScaleType = _input.timeScaleType;
                timeScale = controller.GetTimeScale(now) * _timeScales.GetScale(now, time.frame);
            }
        }

        /// <summary>
        /// The tree is stopped only while node, input and output all still exist. Setting the
        /// status to Finish makes the status switch in any later Tick return at once. Finally the
        /// bullet is removed from its aoi block.
        /// </summary>
        private void dispose_self()
        {
            if (_node != null && _input != null && _output != null)
            {
                _node.Stop(_input, _output);
                _node = null;
            }

            _input?.Dispose();
            _output?.Dispose();
            _timeScales?.Dispose();

            _timeScales = null;
            _input = null;
            _output = null;
            _root = null;
            _node = null;

            _status = CompStatus.COMPLETE;
            aoiblock?.Remove(this);
        }

        /// <summary>
        /// Base disposal runs first, then the bullet releases its tree, buffers and aoi membership.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            base.DoDispose(disposing);
            dispose_self();
        }
    }
}
