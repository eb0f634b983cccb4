/*
 * Plays a fire-effect tree on a portrait model. StartAction resolves the FireFxRoot, from the
 * source component or by file name. internal_play then wraps the model in a UIFireHero, adds that
 * hero to a TickerHeap, and creates a UIFireRunner that Update ticks each frame. Completion tears
 * the runner down and raises onComplete. Dispose, which also runs on disable, disposes every
 * entity in the heap and drops all listeners.
 */
using System;
using game.ai.firefx;
using game.mono.ai;
using pure.assetdb;
using pure.refactor;
using pure.ticker;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.fileTools;
using UnityEngine;

namespace game.ui
{
    public abstract class PortraitSkill_Dll : MonoBehaviour, IPortraitAct, IEntityTicker
    {
        public string firefx;

        [TypeLimite(typeof(MonoBehaviour), typeof(TreeSource<FireFxRoot>))]
        public Component source;

        /// <summary>
        /// Cached after the first successful lookup, so later StartAction calls reuse it and ignore
        /// changes to source or firefx.
        /// </summary>
        [NonSerialized] public FireFxRoot fxRoot;

        public enum SkillTrigger
        {
            ByCombineMode,
            BySelf
        }
        
        public SkillTrigger triggerType;

        public GameObject host;
        public Transform targetPos;
        public Transform space;

        private Transform _world;
        private GameObject _model;
        private UIFireRunner _fireControl;

        protected virtual void Update()
        {
            // Each frame, the entities in the heap are ticked before the runner, both against
            // SystemTime.
            _heap.Execute(SystemTime.GetTime());
            _fireControl?.Tick(SystemTime.GetTime());
        }

        private TickerHeap _heap = new TickerHeap();

        public T Add<T>(T t) where T : class, pure.stateMachine.IEntity
        {
            _heap.Add(t);
            return t;
        }

        public T Remove<T>(T t) where T : class, pure.stateMachine.IEntity
        {
            _heap.Remove(t);
            return t;
        }

        public void Dispose()
        {
            _heap.Foreach(o => ((pure.stateMachine.IEntity) o).Dispose());
            _heap.Clear();
            remove_control();
            onComplete.RemoveAllListeners();
        }

        virtual public void StartAction(GameObject model, Transform world)
        {
            _model = model;
            _world = world;
            // Lookup order: a TreeSource in source wins. Otherwise the file-name part of firefx is
            // looked up, and the full firefx path is stored as the tree's source file. If both
            // fail, an error is logged and nothing plays.
            if (fxRoot == null)
            {
                // 已加载的
                if (source is TreeSource<FireFxRoot> treeSource)
                {
                    fxRoot = (treeSource).GetControl();
                }
                else if (TreeFileUtils.TryGet(FileTools.GetFileName(firefx), out fxRoot))
                {
                    fxRoot.sourceFile = firefx;
                }
            }

            if (fxRoot != null)
                internal_play(fxRoot);
            else
                GlobalLogger.Error($"{firefx} is not a fire tree");
        }

        private void internal_play(FireFxRoot fire)
        {
            // Any running effect is torn down first, so calling StartAction again restarts the
            // effect instead of stacking runners.
            remove_control();
            var hero = new UIFireHero(_model, null);
            hero.Attach(new Aux_UIFireData());
            hero.buffCollection.isPortait = true;
            _heap.Add(hero);
            // Without a target transform, the aim falls back to the model's forward direction
            // vector rather than a world point.
            var targetPos = (this.targetPos)
                                ? this.targetPos.position
                                : _model.transform.rotation * Vector3.forward
                ;
            _fireControl = new UIFireRunner(hero, fire, this)
            {
                targetPos = targetPos,
                runnerId = hero.runtimeId
            }.SetSpace(_world);
            _fireControl.completeEvent.AddListener(on_complete);
        }

        public void Play()
        {
            // Only self-triggered skills play here, using the host and space assigned in the
            // inspector.
            if (triggerType != SkillTrigger.BySelf)
                return;
            StartAction(host, space);
        }

        private void on_complete()
        {
            remove_control();
            onComplete.Invoke();
        }

        public void StopAction()
        {
            remove_control();
        }

        private void remove_control()
        {
            // The completion listener is removed before disposing, so a finished or stopped runner
            // never calls on_complete again.
            if (_fireControl != null)
            {
                if (_fireControl.completeEvent != null)
                    _fireControl.completeEvent.RemoveListener(on_complete);
                _fireControl.Dispose();
                _fireControl = null;
            }
        }

        protected void OnDisable()
        {
            Dispose();
        }

        public SimpleEvent onComplete { get; } = new SimpleEvent();
    }
}
