/*
 * Plays a skill-effect preview on its graphic's render target when its string value is set.
 * SetValue looks up a FireFxRoot by the value's file name, builds a UIFireHero carrying
 * Aux_UIFireData, and starts a UIFireRunner with a UIFireSource. Update drives the entities and
 * bullets registered through IEntityTicker, as well as the runner. On completion the value is
 * cleared, everything is torn down and listeners receive the GameObject's name. Listeners can be
 * C# delegates or Lua functions.
 */
using System;
using game.ai.entity;
using game.ai.firefx;
using game.ai.machine.vo;
using JetBrains.Annotations;
using pure.assetdb;
using pure.stateMachine;
using pure.ticker;
using pure.ui;
using pure.utils.animation;
using pure.utils.events;
using pure.utils.fileTools;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;

namespace game.ui
{
    public abstract class UISkillPlayer_Dll : UIBehaviour, IUIElement, IValueField<string>, IUIComplete,
        IEventDispatcher<string>, IEventInvoker, ILuaEvent, IEntityTicker
    {
        /// <summary>
        /// Raised with the component's name when a preview completes.
        /// </summary>
        private readonly SimpleEvent<string> _events = new SimpleEvent<string>();
        /// <summary>
        /// Holds the hero and every object added through IEntityTicker.
        /// </summary>
        private readonly TickerHeap _heap = new TickerHeap();
        public Graphic3D graphic;
        private UIFireRunner _runner;
        private IModelEntity _hero;
        private string _skill;

        /// <summary>
        /// Each IComplexEntity gets the current game time before the heap runs, so they all see the
        /// same frame time. The runner is ticked on SystemTime instead.
        /// </summary>
        protected void Update()
        {
            var st = SystemTime.GetTime();
            var tc = GameTicker.GetTime();
            foreach (var v in _heap)
            {
                if (v is IComplexEntity ice) ice.time = tc;
            }

            _heap.Execute(tc.time);

            _runner?.Tick(st);
        }

        /// <summary>
        /// Returns its argument so callers can register and assign in one step.
        /// </summary>
        T IEntityTicker.Add<T>(T t)
        {
            _heap.Add(t);
            return t;
        }

        T IEntityTicker.Remove<T>(T t)
        {
            _heap.Remove(t);
            return t;
        }

        private void internal_dispose()
        {
            // Every entry must be an IEntity, or the cast throws.
            _heap.Foreach(o => { ((IEntity) o).Dispose(); });
            _heap.Clear();
            remove_control();
        }

        private void internal_play(FireFxRoot fire)
        {
            var avatar = graphic as AvatarImage3D_Dll;
            if (avatar && null != avatar) avatar.OnFire();
            var rend = graphic.renderTarget;
            _hero = new UIFireHero(rend, avatar) {ticker = this};
            _hero.Attach(new Aux_UIFireData());
            _hero.buffCollection.isPortait = true;
            _heap.Add(_hero);
            // Aims one unit ahead of the render target: at the origin facing +z, this gives
            // (0,0,1).
            var type = rend.transform.position + rend.transform.rotation * Vector3.forward;
            // space and layer are null and 0 when the graphic has no canvas.
            var env = new FireFxEnirorment
            {
                space = graphic.space,
                layer = graphic.cullMask,
                display = FireDisplay.Demo,
                fightable = false,
                forceLayer = true,
            };
            _runner = new UIFireRunner(_hero, fire, this)
            {
                targetPos = type,
                runnerId = _hero.runtimeId
            }.Set(env);

            // The source carries _skill as its only effect name.
            var vo = new AttackVO(new UIFireSource(_skill), true, AttackVoInfoType.SimpleInfo);
            _runner.SetVO(vo, 0);
            _runner.completeEvent.AddListener(on_fire_complete);
        }

        /// <summary>
        /// remove_control runs first, so any early return leaves nothing playing.
        /// </summary>
        private void internal_play()
        {
            remove_control();
            if (!graphic) return;
            if (!graphic.renderTarget) return;
            if (string.IsNullOrEmpty(_skill)) return;
            // Looked up by file name only; the full _skill string is recorded as sourceFile.
            if (!TreeFileUtils.TryGet(FileTools.GetFileName(_skill), out FireFxRoot comp)) return;
            comp.sourceFile = _skill;
            internal_play(comp);
        }

        private void on_fire_complete()
        {
            // Clearing _skill lets the same value be set again to replay.
            _skill = string.Empty;
            remove_control();
            _events.Invoke(name);
        }

        private void remove_control()
        {
            if (_runner != null)
            {
                // The completion listener is removed before the runner is disposed.
                if (_runner.completeEvent != null)
                {
                    _runner.completeEvent.RemoveListener(on_fire_complete);
                }

                _runner.Dispose();
                _runner = null;
            }

            if (_hero != null)
            {
                // Removed from the heap before disposal so Update no longer ticks it.
                _heap.Remove(_hero);
                _hero.Dispose();
                _hero = null;
            }

            foreach (var o in _heap)
            {
                // Remaining entries are marked for disposal rather than disposed here.
                if (o is IComplexEntity ce && !ce.isDisposed) ce.MarkWillDispose();
            }

            // For an avatar graphic, passes AnimatorType.Block with value 0 to its main animator.
            if (graphic is AvatarImage3D_Dll us)
            {
                var job = default(AnimatorSetJob);
                job.Call(us.anim.main, AnimatorType.Block, AnimatorControllerParameterType.Int, 0f);
            }
        }

        /// <summary>
        /// Everything playing is disposed and the value cleared, so re-enabling does not resume the
        /// old preview.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();

            internal_dispose();
            _skill = string.Empty;
        }

        /// <summary>
        /// Listeners survive disabling and are cleared only here.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveAllListeners();
        }

        /// <summary>
        /// Null counts as empty and an unchanged value does nothing. Any new value stops the
        /// current preview, and an empty one just stops it.
        /// </summary>
        void IValueField<string>.SetValue(string val)
        {
            val = val ?? string.Empty;
            if (_skill == val) return;
            _skill = val;
            internal_play();
        }

        string IValueField<string>.GetValue() => _skill;
        string IUIElement.name => name;
        Transform IUIElement.transform => transform;

        public void RemoveAllListeners() { _events.RemoveAllListeners(); }

        public void AddListener(Action<string> action) { _events.AddListener(action); }
        /// <summary>
        /// The Lua function is cast to Action&lt;string&gt; and stored in the same event as C#
        /// delegates.
        /// </summary>
        public void AddListener([NotNull] LuaFunction call) { _events.AddListener(call.Cast<Action<string>>()); }
        public void RemoveListener([NotNull] LuaFunction call) { _events.RemoveListener(call.Cast<Action<string>>()); }
        public void RemoveListener(Action<string> action) { _events.RemoveListener(action); }
    }
}
