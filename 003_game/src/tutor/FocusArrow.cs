/*
 * Drives one tutorial pointer for a tutor node. It loads an arrow prefab, waits until a
 * TutorRegister with the node's key exists, then on each Update places the arrow over the
 * register's focus target. Clicks or presses on an added trigger are routed to that target. Update
 * first steps the loading coroutine, then any _process coroutine, and only then runs the status
 * logic, so nothing happens before the prefab is in place. The arrow completes after maxCount
 * activations or after duration seconds on stage, writing Success back to the node. Undo rewinds
 * the counters, and Stop returns the pooled object.
 */
using System.Collections;
using game.lua;
using game.ui;
using pure.assetdb;
using pure.ticker;
using pure.ui;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.mathTools;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.tutor
{
    class FocusArrow
    {
        /// <summary>
        /// Order matters: Undo compares status with Running, so Loading and Wait count as not yet
        /// started.
        /// </summary>
        internal enum Status
        {
            Loading,
            Wait,
            Running,
            Success,
            Failure
        }

        private IEnumerator _process;
        private GameObject _go;
        private TutorArrow_Dll _arrow;
        private RectTransform _arrowTransform;
        private TutorRegister _register;
        private UIBehaviour _target;
        private UIBehaviour _trigger;
        private int _count,_maxCount;
        private object _args;


        /// <summary>
        /// Set once the arrow has run a visible round. After that, a register leaving the stage
        /// means Failure; before that, Update just waits for it.
        /// </summary>
        private bool _historyRendered;
     
        private MissionStatus _missionStatus = MissionStatus.Running;


        internal Status status { get; private set;}
        internal long guid { get; }
        private void mission_status(MissionStatus v)
        {
            // The node is written only on a change, with the enum's integer value.
            if (_missionStatus != v)
            {
                _missionStatus = v;
                _node.status = (int)v;
            }
        }

        private readonly ITutorNode _node;
        private readonly string _tutorKey,_prefab;
        private readonly float _duration;
        private Transform _layer;
        private float _passed;
        private IEnumerator _loading;

        internal FocusArrow(ITutorNode node)
        {
            _node = node;
            guid = node.guid;
            _tutorKey = node.tutorKey;
            _prefab = node.prefab;
            _args = node.targetObject;
            _maxCount = node.maxCount;
            // -1 means unlimited: it becomes int.MaxValue, which the activation count never
            // reaches.
            if (_maxCount == -1) {
                _maxCount = int.MaxValue;
            }
            _duration = node.duration;
            // A duration below 0.01, such as 0, means no time limit.
            if (_duration < 0.01f) {
                _duration = float.MaxValue;
            }
            status = Status.Loading;
           // The coroutine is only created here; Update steps it one move per call.
           _loading = load_instant();
        }

        private static bool on_stage(Behaviour reg)
        {
            // Requires a parent Canvas that is active and enabled and the register itself to be
            // active and enabled.
            var stage = reg.GetComponentInParent<Canvas>();
            return stage && stage.isActiveAndEnabled && reg.isActiveAndEnabled;
        }
     
        private static void align_to(RectTransform target, RectTransform arrow)
        {
            // With the anchors set to zero in load_instant, this position is an offset from the
            // parent's lower-left corner.
            var space = target.GetBounds();
            var position = space.center;
            arrow.anchoredPosition = position;
        }

        private static void align_size(RectTransform target, RectTransform trigger, Vector2 extend)
        {
            var space = target.GetBounds().Extend(extend.x,extend.y);
            trigger.sizeDelta = space.size;
        }
        
        internal void Update(double now)
        {
            if (_loading!=null)
            {
                // One loading step per frame; the field is cleared once the coroutine ends,
                // whether or not it succeeded.
                if (!_loading.MoveNext()) {
                    _loading = null;
                }
            }
            if (_loading!=null) {
                return;
            }
            // Success is final. Failure also stops here, through the Running check below.
            if (status == Status.Success) {
                return;
            }
            if (_process != null) {
                if (!_process.MoveNext()) {
                    _process = null;
                }
            }
            if (_process != null) {
                return;
            }
            // Loading failed to find an arrow, so the node stays inactive.
            if (!_arrow) {
                return;
            }
            if (status == Status.Wait)
            {
                // The register is looked up every frame until one with this key is registered and
                // still alive.
                if (!_register)
                {
                    if (!TutorCenter.TryGet(_tutorKey, out _register)) {
                        return;
                    }
                }
                status = Status.Running;
            }
            if (status != Status.Running) {
                return;
            }
            if (!on_stage(_register)) {
                if (_historyRendered) {
                    status = Status.Failure;
                    GameObjectUtils.SetActive(_go, false);
                }
                return;
            }
            // Time counts on every on-stage frame, even while the target is hidden; with duration
            // 3, completion comes after about 3 seconds.
            _passed += Time.deltaTime;
            if (_passed >= _duration) {
                complete();
                return;
            }

            _historyRendered = true;
            _target = _register.GetFocus(_args);
            // A missing or inactive target hides the arrow but keeps the round running.
            if (!_target || !_target.isActiveAndEnabled)
            {
                GameObjectUtils.SetActive(_go, false);
            }
            else
            {
                // The trigger is created only once a target exists, because its type depends on
                // whether the target is clickable or pressable.
                ensure_trigger();
                GameObjectUtils.SetActive(_go, true);
                // Moving the arrow to last sibling draws it above the other children of the layer.
                _go.transform.SetAsLastSibling();
                align_to(_target.GetComponent<RectTransform>(), _arrowTransform);
                if (_trigger && _node.autoSize) {
                    align_size(_target.GetComponent<RectTransform>(), _trigger.GetComponent<RectTransform>(),_node.extend);
                }
                // The ticker is paused on every frame the arrow is shown; complete or the
                // press-down of the trigger resumes it.
                if (_arrow.forcePause) {
                    GameTicker.Pause();
                }
            }
        }

        internal void Undo()
        {
            // Only Running, Success and Failure are rewound. Those states imply the register was
            // found, which the unguarded use below relies on.
            if (status < Status.Running) {
                return;
            }
            _historyRendered = false;
            _count = 0;
            _passed = 0;
            _target = _register.GetFocus(_args);
            if (!_target || !_target.isActiveAndEnabled)
            {
                GameObjectUtils.SetActive(_go, false);
                status = Status.Wait;
            }
            else
            {
                status = Status.Running;
            }
        }
        private void complete()
        {
            GameObjectUtils.SetActive(_go, false);
            mission_status(MissionStatus.Success);
            status = Status.Success;
            // A pressable target is released, so it is not left in the pressed state.
            var accessor = _target as IUIPressable;
            if (accessor != null)
            {
                accessor.ManualInvoke(false);
            }
            if (_arrow.forcePause) {
                GameTicker.Resume();
            }
        }
        
        private void on_trigger_press(string n,bool on)
        {
            var accessor = _target as IUIPressable;
            if (accessor == null) {
                return;
            }

            // Press-down resumes the ticker. Each release counts one activation; with maxCount 2,
            // the second release completes the arrow. The event is then still forwarded to the
            // target.
            if (on) {
                GameTicker.Resume();
            }
            if (!on) {
                _count = _count + 1;
                if (_count >= _maxCount){
                    complete();
                }
            }
            accessor.ManualInvoke(on);
        }

        private void on_trigger_click(string n)
        {
            var accessor = _target as IUIClickable;
            if (accessor == null) {
                return;
            }
            // The click is counted before it is forwarded, so the completing click still reaches
            // the target.
            _count = _count + 1;
            if (_count >= _maxCount){
                complete();
            }
            accessor.ManualInvoke();
        }

        private void ensure_trigger()
        {
            if (_trigger) {
                return;
            }

            if (!_arrow) {
                return;
            }
            
            // The node's integer shape selects the trigger graphic; unmatched shapes fall back to
            // the arrow's default trigger.
            var graph = _arrow.GetTrigger((TutorArrowShape)_node.shape);
            if (!graph)
            {
                GlobalLogger.Error($"{_go} trigger lost");
                return;
            }
            // Only the chosen graphic stays active, so a single trigger receives input.
            _arrow.HideIfNot(graph);
            var go = graph.gameObject;
            // A target that is both clickable and pressable gets a click trigger. The component is
            // added at runtime and destroyed again in Stop.
            if (_target is IUIClickable) {
                _trigger = go.AddComponent<PClickable_Dll.Runtime>();
                ((IUIClickable)_trigger).AddListener(on_trigger_click);
            }
            else if (_target is IUIPressable)
            {
                _trigger = go.AddComponent<PPressable_Dll.Runtime>();
                ((IUIPressable)_trigger).AddListener(on_trigger_press);
            }
        }

        /// <summary>
        /// Returns the instance to the pool, removes the added trigger and releases a pressed
        /// target. status is left unchanged.
        /// </summary>
        public void Stop()
        {
            if (_go) {
                GameObjectPool.Back(_go);
            }
            if (_trigger) {
                Object.DestroyImmediate(_trigger);
                _trigger = null;
            }
            if (_target is IUIPressable) {
                ((IUIPressable) _target).ManualInvoke(false);
            }
            _go = null;
            _arrow = null;
            _arrowTransform = null;
        }
        private IEnumerator load_instant()
        {
            var loader = new PrefabLoader();
            var e = loader.Read(_prefab, AssetLife.KeepForever);
            while (e.MoveNext())
            {
                yield return null;
            }
            var root = loader.prefab;
            if (!root)
            {
                GlobalLogger.Error($"arrow skin {_prefab} lost)");
                yield break;
            }
            // The instance comes from GameObjectPool and goes back to it in Stop.
            _go = GameObjectPool.Get(root);
            _arrow  = _go.GetComponentInChildren<TutorArrow_Dll>();
            if (!_arrow)
            {
                GlobalLogger.Error($"arrow skin {_prefab} TutorArrow lost)");
                yield break;
            }
            _arrowTransform = _arrow.GetComponent<RectTransform>();            
            // Zero anchors and a centred pivot make align_to's position the arrow's centre
            // measured from the parent's lower-left corner.
            _arrowTransform.anchorMax = Vector2.zero;
            _arrowTransform.anchorMin = Vector2.zero;
            _arrowTransform.pivot = Vector2.one*0.5f;

            var layer = get_layer();
            _layer = layer.transform;
            _go.transform.SetParent(_layer,false);
            GameObjectUtils.SetActive(_go, false);
            if (_arrow.text) {
                var n = _node.description;
                n = string.IsNullOrEmpty(n) ? string.Empty : n;
                _arrow.text.text = n;
            }
            // Wait is reached only when the prefab and its TutorArrow_Dll were both found; a
            // failed load leaves the status at Loading.
            status = Status.Wait;
        }

        private static Layer get_layer()
        {
            return mediator.CanvasManager.uiGroup.GetLayerByName("Top");
        }

    }
}
