/*
 * Drives one UI panel through load, show, pause, resume, hide and teardown, using a
 * PanelSetting_Panel for its prefab, layer, type and component list. A nested loader fetches the
 * prefab and builds the view object for each mediator type. show_process loads on demand, creates
 * the components once, puts the view into its layer and plays the Show animation, while Hide,
 * Pause and Resume each cancel the running transition and start their own coroutine. Status, the
 * cached show arguments and the break flag are shared by these coroutines, so a later call can
 * overrule an earlier one still running. Initialize or SetParent must run before Show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.mediator.child;
using game.mediator.comp;
using game.mediator.enums;
using game.mediator.interfaces;
using game.mediator.setting;
using game.ui;
using JetBrains.Annotations;
using pure;
using pure.assetdb;
using pure.database.tree;
using pure.lang;
using pure.lua;
using pure.ui;
using pure.utils.debug;
using pure.utils.memory;
using pure.utils.task;
using UnityEngine;
using XLua;
using Object = UnityEngine.Object;
using                    LifeMode = pure.utils.memory.LifeMode;

namespace game.mediator
{
    [LuaCallCSharp]
    public abstract class MediatorCore : UIRendererBase
    {
        /// <summary>
        /// Marker component added to views of Base, Free, Cover and Customized mediators, holding
        /// the prefab the view was instantiated from.
        /// </summary>
        [PublicAPI]
        protected class MediatorSource : MonoBehaviour, IPrefabSource
        {
            public GameObject prefab { get; internal set; }
        }

        /// <summary>
        /// Loads the prefab named in the setting and turns it into the view object. Construction
        /// already swaps the mediator's Asset_Prefab record, and Load or Read must then run to
        /// completion before view is read. view stays null when the prefab is missing or cannot be
        /// loaded.
        /// </summary>
        private class MediatorLoader
        {
            private PanelSetting_Panel _setting;
            private MediatorCore _mediator;
            private GameObject _prefab;

            public GameObject view { get; private set; }

            public MediatorLoader(MediatorCore med, PanelSetting_Panel s)
            {
                _mediator = med;
                _setting = s;
                // The new record is marked used before the mediator's previous record is released
                // and replaced; when no record is found the mediator keeps its old one.
                var asset = AssetDB.instance.SelectOne<Asset_Prefab>(AssetType.Prefab, _setting.prefab);
                if (asset != null)
                {
                    asset.Use();
                    if (_mediator._asset != null)
                        _mediator._asset.Release();
                    _mediator._asset = asset;
                }
            }

            /// <summary>
            /// Builds view from _prefab according to the mediator type. Top-level types get a fresh
            /// instance that survives scene loads and is tagged with MediatorSource, Temporary
            /// takes an instance from GameObjectPool, and an unlisted type throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            private void create_view()
            {
                switch (_setting.mediatorType)
                {
                    case MediatorType.Base:
                    case MediatorType.Free:
                    case MediatorType.Cover:
                    case MediatorType.Customized:
                        view = GameObjectUtils.Instantiate(_prefab);
                        Object.DontDestroyOnLoad(view);
                        view.AddComponent<MediatorSource>().prefab = _prefab;
                        break;
                    case MediatorType.Child:
                        view = GameObjectUtils.Instantiate(_prefab);
                        // With prefabIsRoot the whole instance is the view. Otherwise the child
                        // named after the mediator is detached and becomes the view, and the
                        // wrapper instance is destroyed; if no such child exists the whole
                        // instance is kept.
                        if (_setting.prefabIsRoot) return;
                        {
                            var child = view.transform.Find(_mediator.name);
                            if (!child) return;
                            var go = view;
                            view = child.gameObject;
                            child.transform.SetParent(null, false);
                            GameObjectUtils.DestroyImmediate(go);
                        }
                        break;
                    case MediatorType.Temporary:
                        view = GameObjectPool.Get(_prefab);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            /// <summary>
            /// Checks that the prefab exists, waits frame by frame for the asynchronous
            /// AssetUtils.Load to finish, then builds the view; either failure logs an error and
            /// ends with view still null.
            /// </summary>
            private IEnumerator load_process()
            {
                var prefab = _setting.prefab;
                if (!AssetUtils.Contains<GameObject>(_setting.prefab))
                {
                    GlobalLogger.Error("Meditor" + _mediator.name + ".prefab [" + prefab + "] is missing");
                    yield break;
                }

                var loader = AssetUtils.Load<GameObject>(prefab, _setting.lifeMode);
                while (!loader.isDone)
                {
                    yield return null;
                }

                var asset = loader.asset;
                if (!asset)
                {
                    GlobalLogger.Error("Meditor" + _mediator.name + ".prefab [" + prefab + "] is missing");
                    yield break;
                }

                _prefab = asset;
                create_view();
            }

            /// <summary>
            /// Runs load_process step by step, yielding null once per inner step so the mediator
            /// can drive it with MoveNext.
            /// </summary>
            internal IEnumerator Load()
            {
                var e = load_process();
                while (e.MoveNext())
                    yield return null;
            }

            /// <summary>
            /// Same as load_process except that it goes through AssetUtils.Read; the mediator takes
            /// this path when the setting has loadInstant.
            /// </summary>
            private IEnumerator read_process()
            {
                var prefab = _setting.prefab;
                if (!AssetUtils.Contains<GameObject>(_setting.prefab))
                {
                    GlobalLogger.Error("Meditor" + _mediator.name + ".prefab [" + prefab + "] is missing");
                    yield break;
                }

                var loader = AssetUtils.Read<GameObject>(_setting.prefab, _setting.lifeMode);
                while (!loader.isDone)
                {
                    yield return null;
                }

                var asset = loader.asset;
                if (!asset)
                {
                    GlobalLogger.Error("Meditor" + _mediator.name + ".prefab [" + prefab + "] is missing");
                    yield break;
                }

                _prefab = asset;
                create_view();
            }

            internal IEnumerator Read()
            {
                var e = read_process();
                while (e.MoveNext())
                    yield return null;
            }
        }

        private RectTransform _viewlayer;
        private PPanel_Dll _panel;
        private MediatorEvent _events;
        private IMediatorComponent[] _components;
        /// <summary>
        /// _fading holds the running hide, pause or resume coroutine and _enter the running show;
        /// each new transition cancels these before it starts.
        /// </summary>
        private CoroutineTask _fading;
        private CoroutineTask _enter;
        /// <summary>
        /// Placeholder transform under the parent that a child mediator with an extraPrefab
        /// replaces once its own prefab has loaded.
        /// </summary>
        private RectTransform _transformToReplace;
        /// <summary>
        /// Arguments of the latest Show call, kept so a show that is still loading can hand them to
        /// the components when it finishes.
        /// </summary>
        private object _intent, _intentposition;
        /// <summary>
        /// Set by Hide and cleared by Show; a show_process that finishes loading while it is set
        /// does not activate the view.
        /// </summary>
        private bool _breakshowprocess;
        /// <summary>
        /// Prefab asset record this mediator has marked used; released on Dispose, Fin or the next
        /// load.
        /// </summary>
        private Asset_Prefab _asset;
        private UIAnimation_Dll _animation;
        private Canvas _canvas;
        public string id => name;

        /// <summary>
        /// Paused still counts as active, so a paused panel keeps a depth.
        /// </summary>
        public bool active => _status == MediatorStatus.Active || _status == MediatorStatus.Paused;

        public bool available { get; private set; }

        public MediatorCore parent { get; private set; }

        public LuaTable controller => this.GetMediatorComponent<MediatorComp_Lua>()?.lua;

        public GameObject view { get; private set; }

        public string name { get; private set; }

        public string file => setting.prefab;

        /// <summary>
        /// Stacking order of an active mediator: its index within the layer plus the layer's base
        /// depth, e.g. index 2 in a layer with depth 100 gives 102; -1 when not active.
        /// </summary>
        [BlackList]
        public int depth
        {
            get
            {
                if (!active) return -1;
                return layer.GetChildIndex(this) + layer.depth;
            }
        }

        [BlackList]
        public virtual bool checkable => false;

        /// <summary>
        /// Calls isRelatedToScene(table, sceneType) on the script of the first PanelSetting_Lua
        /// child; only that first Lua child is consulted. With no Lua child, or a script without
        /// that function, the answer is true.
        /// </summary>
        private bool lua_related_scene(int scenetype)
        {
            for (int i = 0; i < setting.numChildren; i++)
            {
                var child = setting.GetChildAt(i) as PanelSetting_Lua;
                if (child == null)
                    continue;
                LuaManager.TryGet(child.luaFile, out var t);
                t.TryGet<string, LuaFunction>("isRelatedToScene", out var func);
                return func != null ? func.Func<LuaTable, int, bool>(t, scenetype) : true;
            }

            return true;
        }

        /// <summary>
        ///     判断界面是否与场景相关
        /// </summary>
        public bool IsRelativeToScene(int sceneType)
        {
            // Only panels set to open automatically qualify, and the setting's sceneType bits must
            // overlap the requested ones, e.g. 0b0110 & 0b0010 is nonzero while 0b0100 & 0b0010 is
            // zero.
            if ((setting.automatic & PanelAutomatic.Open) == 0) return false;
            if (((int) setting.sceneType & sceneType) == 0) return false;
            return lua_related_scene(sceneType);
        }

        public Layer layer { get; private set; }

        public RectTransform transform { get; private set; }

        public PanelSetting_Panel setting { get; private set; }

        public bool fading { get; private set; }

        protected override Transform renderRoot => transform;

        /// <summary>
        /// Mediator内子弹窗管理
        /// </summary>
        [BlackList, PublicAPI]
        public ChildControl control { get; private set; }

        public bool error { get; private set; }

        private bool _visible = true;

        private MediatorStatus _status = MediatorStatus.UnActive;

        /// <summary>
        /// A change reapplies visibility and raises OnVisible; setting the same value does nothing.
        /// </summary>
        public bool visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    update_visibility();
                    invoke_event(MediatorEventType.OnVisible);
                }
            }
        }

        /// <summary>
        /// A view with its own Canvas is hidden by disabling that Canvas and forcing a UI rebuild,
        /// leaving the GameObject active. Otherwise the GameObject itself is toggled, and it is
        /// shown only while the mediator is also active.
        /// </summary>
        private void update_visibility()
        {
            if (_canvas)
            {
                _canvas.enabled = _visible;
                UIRebuilder.ForceRebuild();
            }
            else
            {
                GameObjectUtils.SetActive(view, _visible && active);
            }

            comp_on_visible(_visible);
        }


        /// <summary>
        /// Parking place for hidden views: the scene-life holder for SceneLife panels, otherwise
        /// the long-lived holder.
        /// </summary>
        private Transform hideRoot()
        {
            return (setting.lifeMode == AssetLife.SceneLife ? GameObjectUtils.sceneLifeObject : GameObjectUtils.longLiveObject).transform;
        }

        private static Layer get_layer(PanelSetting_Panel setting)
        {
            return CanvasManager.uiGroup.GetLayerByName(setting.layer);
        }

        /// <summary>
        /// Binds a top-level mediator to its setting and to the layer named there; the layer's
        /// transform is where the view goes when shown.
        /// </summary>
        [BlackList]
        public void Initialize(PanelSetting_Panel data)
        {
            setting = data;
            name = this.setting.mediatorName;
            layer = get_layer(setting);
            _viewlayer = layer.transform as RectTransform;
        }

        /// <summary>
        /// Binds a child mediator under parent p: it has no layer, inherits the parent's lifeMode
        /// and uses the parent's transform as its view layer. Without extraPrefab the existing
        /// sub-object named after the mediator becomes the view at once and is deactivated; with
        /// extraPrefab that sub-object is only remembered, to be replaced by the loaded prefab.
        /// </summary>
        [BlackList]
        internal void SetParent(PanelSetting_Panel data, MediatorCore p, ChildControl c)
        {
            setting = data;
            name = this.setting.mediatorName;
            layer = null;
            _viewlayer = p.transform;
            parent = p;
            control = c;
            setting.lifeMode = p.setting.lifeMode;
            var subTran = _viewlayer.Find(name) as RectTransform;
            if (setting.extraPrefab)
            {
                _transformToReplace = subTran;
            }
            else if (subTran && subTran != null)
            {
                transform = subTran;
                view = transform.gameObject;
                _panel = view.GetComponent<PPanel_Dll>();
                _animation = view.GetComponent<UIAnimation_Dll>();
                GameObjectUtils.SetActive(view, false);
            }
            else
            {
                GlobalLogger.Error($"{this} transform not found ");
            }
        }

        /// <summary>
        /// Loads and prepares the view. Dispose runs first, so any previous components, view and
        /// asset record are released before a new loader takes their place. On failure error is set
        /// and the view fields stay unset.
        /// </summary>
        private IEnumerator load_process()
        {
            _status = MediatorStatus.Loading;
            Dispose();
            {
                var l = new MediatorLoader(this, setting);
                var e = setting.loadInstant ? l.Read() : l.Load();
                while (e.MoveNext())
                    yield return null;
                if (!l.view)
                {
                    GlobalLogger.Error(setting.mediatorName + " has no prefab " + setting.prefab);
                    error = true;
                    yield break;
                }

                view = l.view;
            }

            _panel = view.GetComponent<PPanel_Dll>();

            transform = view.GetComponent<RectTransform>();
            transform.name = setting.mediatorName;

            _canvas = view.GetComponent<Canvas>();

            _animation = view.GetComponent<UIAnimation_Dll>();


            XLang.RestoreUI(view.transform);

            // Child views go under the parent's transform, either at the placeholder's sibling
            // slot, copying its transform values before destroying it, or at the index the
            // parent's ChildControl reports for this name.
            if (setting.mediatorType == MediatorType.Child)
            {
                if (_transformToReplace)
                {
                    transform.SetParent(parent.transform, false);
                    var index = _transformToReplace.GetSiblingIndex();
                    transform.SetSiblingIndex(index);
                    UIUtiltiy.CopyTransfrom(_transformToReplace, transform);
                    Object.DestroyImmediate(_transformToReplace.gameObject, false);
                }
                else
                {
                    var index = parent.get_mediatorcomponent<ChildControl>().GetTransformIndex(name);
                    transform.SetParent(parent.transform, false);
                    transform.SetSiblingIndex(index);
                    transform.name = name;
                }
            }
        }

        /// <summary>
        /// Creates a component from each enabled PanelCompCore child of the setting and logs any
        /// other child, then packs the array to the created count: 5 children with one disabled and
        /// one of another type give a 3-element array. Every OnInit runs before available is set
        /// and before the OnInit event.
        /// </summary>
        private void init_mediator()
        {
            var children = setting.numChildren;
            var items = new IMediatorComponent[children];
            var count = 0;
            for (int i = 0; i < children; i++)
            {
                if (!(setting.GetChildAt(i) is PanelCompCore child))
                    GlobalLogger.Error($"{setting.GetChildAt(i)} is not PanelCompCore");
                else if (child.enabled)
                    items[count++] = child.Create(this);
            }

            if (children != count)
            {
                _components = new IMediatorComponent[count];
                Array.Copy(items, _components, count);
            }
            else
            {
                _components = items;
            }

            comp_on_init();
            available = true;
            invoke_event(MediatorEventType.OnInit);
        }

        public void Show(object obj = null, object position = null)
        {
            // Clears the break flag, so an earlier Hide no longer cancels a pending show.
            _breakshowprocess = false;
            switch (_status)
            {
                // Already shown: components get both show phases again with the new arguments,
                // with no animation or event.
                case MediatorStatus.Active:
                    //已经显示
                    comp_on_show(obj, position, ShowHidePhase.BeforeFade);
                    comp_on_show(obj, position, ShowHidePhase.AfterFade);
                    break;
                // A load started by an earlier Show is in flight; only the arguments are replaced,
                // and that running show_process uses them.
                case MediatorStatus.Loading:
                    //还在加载中, 缓存intent
                    _intent = obj;
                    _intentposition = position;
                    break;
                // Any other state cancels running transitions and starts a fresh show_process.
                default:
                    _intent = obj;
                    _intentposition = position;
                    clear_fading();
                    clear_enter();
                    _enter = CoroutineTask.StartCoroutine(show_process());
                    break;
            }
        }

        /// <summary>
        /// Loads the view if there is none and creates the components on first use. Unless Hide was
        /// called meanwhile, it then marks the mediator Active, shows the view, runs BeforeFade,
        /// raises OnShow, plays the Show animation and runs AfterFade. If Hide intervened, a
        /// Temporary mediator is disposed instead.
        /// </summary>
        private IEnumerator show_process()
        {
            if (!view)
            {
                var e = load_process();
                while (e.MoveNext())
                    yield return null;
                if (error)
                {
                    _enter = null;
                    yield break;
                }
            }

            if (!available) init_mediator();

            if (_breakshowprocess)
            {
                if (setting.mediatorType == MediatorType.Temporary)
                    Dispose();
            }
            else
            {
                _status = MediatorStatus.Active;
                addto_renderlist();
                comp_on_show(_intent, _intentposition, ShowHidePhase.BeforeFade);
                invoke_event(MediatorEventType.OnShow);
                if (contains_fade(UIAnimation_Dll.Mode.Show))
                {
                    fading = true;
                    var e = _animation.Play(UIAnimation_Dll.Mode.Show);
                    while (e.MoveNext())
                        yield return null;
                    fading = false;
                }

                comp_on_show(_intent, _intentposition, ShowHidePhase.AfterFade);
            }

            _enter = null;
        }

        /// <summary>
        /// Does nothing when already UnActive. Status and the break flag are set before the view
        /// check, so a show that is still loading stops before activating; without a view there is
        /// nothing else to undo.
        /// </summary>
        public void Hide(object obj = null)
        {
            if (_status == MediatorStatus.UnActive)
                return;
            _status = MediatorStatus.UnActive;
            _breakshowprocess = true;
            if (!view) return;
            clear_fading();
            clear_enter();
            _fading = start_coroutine(hide_process(obj));
        }

        /// <summary>
        /// The Hide animation is skipped without a PPanel_Dll, and for a child whose parent is not
        /// Active.
        /// </summary>
        private bool can_fade_out()
        {
            if (!_panel) return false;
            if (parent != null && parent._status != MediatorStatus.Active) return false;
            return true;
        }

        /// <summary>
        /// Runs the BeforeFade hooks and OnHide, plays the Hide animation when allowed, clears
        /// culling and then completes the hide.
        /// </summary>
        private IEnumerator hide_process(object obj)
        {
            do_hide_before_fade(obj);
            if (can_fade_out() && contains_fade(UIAnimation_Dll.Mode.Hide))
            {
                fading = true;
                var e = _animation.Play(UIAnimation_Dll.Mode.Hide);
                while (e.MoveNext())
                    yield return null;
                fading = false;
            }

            stop_cull();
            do_hide_after_fade(obj);
            _fading = null;
        }

        private void do_hide_before_fade(object obj)
        {
            comp_on_hide(obj, ShowHidePhase.BeforeFade);
            _status = MediatorStatus.UnActive;
            invoke_event(MediatorEventType.OnHide);
        }

        /// <summary>
        /// If the mediator is Active again by now the teardown is skipped. Otherwise the one-shot
        /// hideCallback runs and is cleared, the panel's coroutines stop, the view leaves the
        /// render list, and a Temporary mediator is disposed.
        /// </summary>
        private void do_hide_after_fade(object obj)
        {
            comp_on_hide(obj, ShowHidePhase.AfterFade);
            if (_status == MediatorStatus.Active)
                return;
            hideCallback?.Invoke();
            hideCallback = null;
            if (_panel)
                _panel.StopAllCoroutines();
            removefrom_renderlist();

            if (setting.mediatorType == MediatorType.Temporary)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Invoked after the next completed hide, then cleared.
        /// </summary>
        public System.Action hideCallback;

        /// <summary>
        /// Only a loaded, initialized, Active mediator can pause.
        /// </summary>
        protected internal virtual void Pause()
        {
            if (!view) return;
            if (!available) return;
            if (_status == MediatorStatus.Active)
            {
                clear_fading();
                _fading = start_coroutine(process_pause());
            }
        }

        /// <summary>
        /// Marks Paused, notifies components and plays the Pause animation, then sets cull on the
        /// CanvasRenderers under the view.
        /// </summary>
        private IEnumerator process_pause()
        {
            _status = MediatorStatus.Paused;
            comp_on_pause();
            if (contains_fade(UIAnimation_Dll.Mode.Pause))
            {
                fading = true;
                var e = _animation.Play(UIAnimation_Dll.Mode.Pause);
                while (e.MoveNext())
                    yield return null;
                fading = false;
            }

            set_renderer_cull();
            _fading = null;
        }

        protected internal virtual void Resume()
        {
            if (_status == MediatorStatus.Paused)
            {
                clear_fading();
                _fading = start_coroutine(process_resume());
            }
        }

        /// <summary>
        /// Culling is removed before the Resume animation, so the animation is visible while it
        /// plays.
        /// </summary>
        private IEnumerator process_resume()
        {
            _status = MediatorStatus.Active;
            comp_on_resume();
            stop_cull();
            if (contains_fade(UIAnimation_Dll.Mode.Resume))
            {
                fading = true;
                var e = _animation.Play(UIAnimation_Dll.Mode.Resume);
                while (e.MoveNext())
                    yield return null;
                fading = false;
            }

            _fading = null;
        }

        /// <summary>
        /// The tween's task is not stored, so Show, Hide, Pause and Resume do not cancel it.
        /// </summary>
        public void PlayTween(UIAnimation_Dll.Mode mode)
        {
            if (_animation && _animation.Contains(mode))
                start_coroutine(_animation.Play(mode));
        }

        /// <summary>
        /// Overload for callers that pass the mode as an int; the value is cast straight to the
        /// Mode enum.
        /// </summary>
        public void PlayTween(int mode) => PlayTween((UIAnimation_Dll.Mode) mode);

        /// <summary>
        /// No animation before components exist, or when the view has no UIAnimation_Dll with that
        /// mode.
        /// </summary>
        protected bool contains_fade(UIAnimation_Dll.Mode mode)
        {
            return available && _animation && _animation.Contains(mode);
        }

        /// <summary>
        /// Logs an error and returns null when the view has no PPanel_Dll, so the caller's _fading
        /// ends up null and the enumerator is never run.
        /// </summary>
        private CoroutineTask start_coroutine(IEnumerator e)
        {
            if (!_panel)
            {
                GlobalLogger.Error($"{this} . panel lost");
                return null;
            }

            return CoroutineTask.StartCoroutine(e);
        }

        private void clear_fading()
        {
            if (_fading != null)
                _fading.Cancel();
            _fading = null;
        }

        private void clear_enter()
        {
            if (_enter != null)
                _enter.Cancel();
            _enter = null;
        }

        /// <summary>
        /// Child views are only activated in place. Other views join the layer's list when
        /// checkable, move under the layer transform and have visibility reapplied, so a disabled
        /// Canvas stays disabled.
        /// </summary>
        private void addto_renderlist()
        {
            if (setting.mediatorType == MediatorType.Child)
            {
                GameObjectUtils.SetActive(view, true);
                return;
            }
            //增加到renderlist中
            if (checkable) layer.AddMediator(this);
            transform.SetParent(_viewlayer, false);
            GameObjectUtils.SetActive(view, true);
            update_visibility();
        }

        /// <summary>
        /// Mirror of addto_renderlist: child views are deactivated in place, and others leave the
        /// layer list and are parked under hideRoot.
        /// </summary>
        private void removefrom_renderlist()
        {
            if (setting.mediatorType == MediatorType.Child)
            {
                GameObjectUtils.SetActive(view, false);
                return;
            }

            if (checkable) layer.RemoveMediator(this);
            transform.SetParent(hideRoot(), false);
            GameObjectUtils.SetActive(view, false);
        }

        /// <summary>
        /// Renderers culled by the last pause; null when nothing is culled.
        /// </summary>
        private RecycleList<CanvasRenderer> _culls;

        private void stop_cull()
        {
            if (_culls != null)
            {
                var list = _culls.list;
                for (var i = 0; i < list.Count; i++)
                {
                    list[i].cull = false;
                }

                _culls.Dispose();
            }

            _culls = null;
        }

        /// <summary>
        /// Restores any earlier culling first so no renderer stays culled by mistake, then collects
        /// the CanvasRenderers on active objects under the view and culls each one.
        /// </summary>
        private void set_renderer_cull()
        {
            stop_cull();
            _culls = new RecycleList<CanvasRenderer>();
            var list = _culls.list;
            transform.GetComponentsInChildren(list);
            for (var i = 0; i < list.Count; i++)
            {
                list[i].cull = true;
            }
        }

        public MediatorCore GetChildByName(string childName) => this.get_mediatorcomponent<ChildControl>()
            .GetChildByName(childName);

        public void OpenChild(int index, object obj = null) => this.get_mediatorcomponent<ChildControl>()
            .OpenChild(index, obj);

        public void OpenChild(string childName, object obj = null) => this.get_mediatorcomponent<ChildControl>()
            .OpenChild(childName, obj);

        /// <summary>
        /// Lets the ChildControl step back first; if there is none, or it has nothing to return
        /// from, the mediator hides itself.
        /// </summary>
        [BlackList]
        public void Return()
        {
            var ctrl = this.get_mediatorcomponent<ChildControl>();
            if (ctrl == null || !ctrl.TryReturn())
            {
                Hide();
            }
        }

        /// <summary>
        /// Reports whether the ChildControl handled a return, without hiding.
        /// </summary>
        public bool TryReturn()
        {
            var ctrl = this.get_mediatorcomponent<ChildControl>();
            return ctrl != null && ctrl.TryReturn();
        }

        public bool TryReturnChild(string childName)
        {
            var child = GetChildByName(childName);
            return child != null && child.TryReturn();
        }

        /// <summary>
        /// Unlike GetMediatorComponent this reads _components without a null check, so it needs
        /// init_mediator to have run; returns default when no component matches.
        /// </summary>
        private T get_mediatorcomponent<T>()
        {
            for (int i = 0, size = _components.Length; i < size; i++)
            {
                var item = _components[i];
                if (item is T)
                    return (T) item;
            }

            return default;
        }

        /// <summary>
        /// Siblings are found through the parent; a top-level mediator logs an error and gets null.
        /// </summary>
        public MediatorCore GetSibling(string sibling)
        {
            if (parent != null)
            {
                return parent.GetChildByName(sibling);
            }

            GlobalLogger.Error($"{this} is not is child mediator");
            return null;
        }

        public void OpenSibling(string sibling, object arg = null)
        {
            if (parent != null)
            {
                parent.OpenChild(sibling, arg);
                return;
            }

            GlobalLogger.Error($"{this} is not is child mediator");
        }

        /// <summary>
        /// Delegates to MediatorComp_TweenScreen and logs an error when the mediator has none.
        /// </summary>
        public void Switch(bool on)
        {
            var c = this.get_mediatorcomponent<MediatorComp_TweenScreen>();
            if (c == null)
            {
                GlobalLogger.Error($"{this} has no MediatorComp_TweenScreen");
                return;
            }

            c.Set(on);
        }

        public MediatorCore SwitchChild(string childName, bool on)
        {
            var mediator = GetChildByName(childName);
            mediator?.Switch(on);
            return mediator;
        }

        public MediatorCore SwitchSibling(string siblingName, bool on)
        {
            var mediator = GetSibling(siblingName);
            mediator?.Switch(on);
            return mediator;
        }

        /// <summary>
        /// Lua functions are cast to MediatorEvent before they are added or removed.
        /// </summary>
        public void AddListener(LuaFunction func) => AddListener(func.Cast<MediatorEvent>());
        public void RemoveListener(LuaFunction func) => RemoveListener(func.Cast<MediatorEvent>());

        [BlackList]
        public void AddListener(MediatorEvent act)
        {
            // Removing first keeps at most one subscription when the same delegate is added again.
            _events -= act;
            _events += act;
        }

        [BlackList]
        public void RemoveListener(MediatorEvent act)
        {
            _events -= act;
        }

        /// <summary>
        /// Listeners get the event type as an int and this mediator.
        /// </summary>
        private void invoke_event(MediatorEventType t)
        {
            _events?.Invoke((int) t, this);
        }

        /// <summary>
        /// Returns the first component assignable to T, or null before init or after disposal.
        /// </summary>
        public T GetMediatorComponent<T>() where T : class, IMediatorComponent
        {
            if (_components == null)
            {
                return null;
            }

            for (int i = 0, size = _components.Length; i < size; ++i)
            {
                var comp = _components[i] as T;
                if (comp != null)
                {
                    return comp;
                }
            }

            return null;
        }

        /// <summary>
        /// Forwards a visibility change to the components without touching _visible.
        /// </summary>
        internal void InvokeVisibleChange(bool val) => comp_on_visible(val);

        private void comp_on_visible(bool val)
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnVisibleChange(val);
                }
            }
        }

        private void comp_on_show(object obj, object position, ShowHidePhase phase)
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnShow(obj, position, phase);
                }
            }
        }

        private void comp_on_hide(object obj, ShowHidePhase phase)
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnHide(obj, phase);
                }
            }
        }

        private void comp_on_init()
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnInit();
                }
            }
        }

        private void comp_on_pause()
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnPause();
                }
            }
        }

        private void comp_on_resume()
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnResume();
                }
            }
        }

        private void comp_on_destroy()
        {
            if (_components != null)
            {
                for (int i = 0, size = _components.Length; i < size; ++i)
                {
                    _components[i].OnDestroy();
                }
            }
        }

        /// <summary>
        /// Runs only while available. Components get OnDestroy, and the finally block clears them,
        /// returns the view to GameObjectPool and releases the asset record even if an OnDestroy
        /// throws. Running coroutines are left alone.
        /// </summary>
        public void Dispose()
        {
            if (!available) return;
            try
            {
                comp_on_destroy();
            }
            finally
            {
                _components = null;
                available = false;
                if (view)
                {
                    GameObjectPool.Back(view);
                    view = null;
                }

                if (_asset != null)
                {
                    _asset.Release();
                    _asset = null;
                }
            }
        }

        /// <summary>
        /// Final teardown. It cancels the show and transition coroutines and then, if a view
        /// exists, destroys the components and the view outright instead of pooling, and releases
        /// the asset record. Unlike Dispose, it runs whenever a view exists, whatever available is.
        /// </summary>
        internal void Fin()
        {
            clear_fading();
            clear_enter();
            if (!view) return;
            try
            {
                comp_on_destroy();
            }
            finally
            {
                _components = null;
                available = false;
                Object.DestroyImmediate(view);
                if (_asset != null)
                {
                    _asset.Release();
                    _asset = null;
                }
            }
        }

        /// <summary>
        /// Dotted path cached by ToString.
        /// </summary>
        private string _path;

        public override string ToString()
        {
            if (string.IsNullOrEmpty(_path))
            {
                // Built once from the parent chain, e.g. parent Main and name Shop give Main.Shop;
                // later parent changes are not reflected.
                _path = parent != null ? parent?.ToString() + "." + name : name;
            }

            return _path;
        }

        protected MediatorCore()
        {
        }
    }
}
