/*
 * Implements a pooled list cell whose visible renderer is created from a prefab only while the
 * cell is placed in a parent; most behaviour is delegated to an IItemAction. AddToParent takes a
 * renderer from GameObjectPool, applies the stored scale, alpha, focus and position, then calls
 * the action's OnInit, and DrawNow calls Draw. Click, drag and drop triggers bind child components
 * and forward to the action, and clicks are also raised as ListEvent through the item's event
 * handler. ClearRenderer unbinds those triggers and returns the renderer to the pool; Dispose also
 * releases the listeners and the action.
 */
using System;
using System.Collections;
using game.ai.entity;
using pure.lang;
using pure.ui;
using pure.utils.debug;
using pure.utils.events;
using pure.utils.memory;
using pure.utils.tween;
using pure.utils.tween.extension;
using UnityEngine;
using UnityEngine.EventSystems;
using XLua;
using Time = UnityEngine.Time;

namespace game.ui
{
    [LuaCallCSharp]
    public abstract class SelectableItemBase : UIRendererBase, ISelectableItem
    {
        #region push renderer
        /// <summary>
        /// Incremented once per constructed item to give each a distinct _uuid, used only in
        /// ToString.
        /// </summary>
        private static int globalIndex;
        private readonly int _uuid;
        protected RectTransform renderer { get; set; }

        public int row { get; set; }
        public int column { get; set; }
        /// <summary>
        /// Target anchored position; it is kept while no renderer exists and applied when one is
        /// added.
        /// </summary>
        [NonSerialized] private Vector2 _position;
        public int index { get; set; }

        public Vector2 position
        {
            get { return _position; }
        }

        protected override Transform renderRoot
        {
            get { return renderer; }
        }

        /// <summary>
        /// True while a renderer exists, that is, between AddToParent and ClearRenderer.
        /// </summary>
        public bool rendering
        {
            get { return renderer; }
        }
        #endregion

        #region pull renderer

        protected GameObject prefab { get; private set; }
        SimpleEvent<ListEvent> ISelectableItem.eventHandler
        {
            get { return _eventListener; }
        }

        private SimpleEvent<ListEvent> _eventListener = new SimpleEvent<ListEvent>();

        protected GameObject focus;
        protected AudioSource sound;

        #endregion

        #region data

        private object _data;

        /// <summary>
        /// A ReferenceNull value reads as null here, while referenceObject still returns it, so a
        /// faded-out cell can be told apart from one that never had data.
        /// </summary>
        public object data
        {
            get { return _data is ReferenceNull ? null : _data; }
            set { _data = value; }
        }

        object ISelectableItem.referenceObject
        {
            get { return _data; }
        }
        private IItemAction _action;
        public virtual IItemAction itemAction
        {
            get { return _action; }
            set { _action = value; }
        }
        #endregion

        #region alpha
        [BlackList]
        public bool isDirty { get; protected set; }

        [BlackList]
        public void MarkDirty()
        {
            isDirty = true;
        }

        /// <summary>
        /// The scale is stored so that a renderer created later gets it too.
        /// </summary>
        [BlackList]
        public void SetScale(float sx,float sy)
        {
            _scale.Set(sx,sy);
            if (renderer)
                renderer.localScale = _scale;
        }
        [BlackList]
        public void SetDepth(int val)
        {
            if (renderer)
                renderer.SetSiblingIndex(val);
        }
        #endregion

        #region alpha
        /// <summary>
        /// Changes smaller than 0.0001 are ignored. The value is stored and applied to the
        /// CanvasGroup found when a renderer is created.
        /// </summary>
        [BlackList]
        public float alpha
        {
            get { return _alpha; }
            set
            {
                if (Math.Abs(this._alpha - value) < 0.0001f)
                    return;
                _alpha = value;
                if (_canvasGroup)
                    _canvasGroup.alpha = _alpha;
            }
        }

        private float _alpha = 1.0f;
        private CanvasGroup _canvasGroup;
        #endregion

        #region depth

        [BlackList]
        public float depth { get; set; }

        #endregion

        private string _pname;
        #region select

        bool ISelectableItem.selectable { get; set; }

        /// <summary>
        /// OnSelectedChanged runs only when the value actually changes.
        /// </summary>
        public virtual bool selected
        {
            get { return _selected; }
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                OnSelectedChanged();
            }
        }

        private bool _selected;
        #endregion

        #region move

        void ISelectableItem.MoveTo(Vector2 val)
        {
            _position = val;
            InternalMove(false);
        }

        void ISelectableItem.MoveTo(float x, float y)
        {
            _position.x = x;
            _position.y = y;
            InternalMove(false);
        }

        private TweenLite<Vector2> _tween;

        /// <summary>
        /// Without a renderer nothing moves, and the stored position is applied on the next
        /// AddToParent. onInital forces a direct jump; otherwise any running tween is released
        /// before a new one starts from the current position.
        /// </summary>
        protected virtual void InternalMove(bool onInital)
        {
            if (!renderer) return;
            if (useTween && !onInital)
            {
                if (_tween != null) _tween.Release();
                _tween = renderer.TweenMoveTo(_position)
                    .SetEaseType(easeType).SetDuration(tweenDuration).OnComplete(on_tween_complete);
                _tween.Play();

            }
            else
            {
                renderer.anchoredPosition = _position;
            }
            
        }

        /// <summary>
        /// A finished tween clears the field only if it is still the current one, so an older tween
        /// cannot drop a newer one.
        /// </summary>
        private void on_tween_complete(TweenCore a)
        {
            if(ReferenceEquals(a,_tween))
                _tween = null;
        }
        #endregion

        #region prementage

        void ISelectableItem.SetPrefab(GameObject obj)
        {
            prefab = obj;
        }

        /// <summary>
        /// _firstInit makes the first AddToParent place the renderer without tweening. _sizeDirty
        /// starts true so the first size query always calculates.
        /// </summary>
        private bool _firstInit = true;
        private bool _sizeDirty = true;

        /// <summary>
        /// Recalculates when the action reports a size change or the flag is still set. An
        /// exception is logged and the flag is cleared anyway, so a failing calculation is not
        /// retried until the action marks the size dirty again; the last preferSize is returned.
        /// </summary>
        Vector2 ISelectableItem.GetPreferSize()
        {
            if (_action.IsSizeDirty(this, _data))
                _sizeDirty = true;
            if (_sizeDirty)
                try
                {
                    CalcPreferSize();
                }
                catch (Exception e)
                {
                    GlobalLogger.Error(e);
                }
                finally
                {
                    _sizeDirty = false;
                }
            return preferSize;
        }


        UIRendererBase.LayerPolicy ISelectableItem.layerPolicy
        {
            get { return _layerPolicy; }
            set { _layerPolicy = value; }
        }


        public bool useTween { get; set; }
        public EaseType easeType { get; set; }

        public float tweenDuration { get; set; }


        /// <summary>
        /// Prefers the bound click trigger; otherwise returns the first IUIPressable under the
        /// renderer, or null.
        /// </summary>
        UIBehaviour ISelectableItem.GetInteractiveObject()
        {
            if (_clicker != null) return _clicker as UIBehaviour;
            if (renderer)
            {
                var pr = renderer.GetComponentInChildren<IUIPressable>();
                if (pr != null)
                    return pr as UIBehaviour;
            }

            return null;
        }
        public T GetComponentInChildren<T>()
        {
            return renderer ? renderer.GetComponentInChildren<T>() : default(T);
        }

        protected virtual void CalcPreferSize()
        {
        }

        /// <summary>
        /// An action that returns true from OnSelectChanged takes over the selection display, and
        /// the focus node is left as it is.
        /// </summary>
        protected virtual void OnSelectedChanged()
        {
            if (_action!=null && _action.OnSelectChanged(this,data)) 
                return;
            update_focus();
        }
        #endregion

        #region event

        private pure.ui.IUIClickable _clicker;

        #region enent click

        /// <summary>
        /// Rebinding the same component does nothing; the old component loses its listener first,
        /// so a click is never delivered twice.
        /// </summary>
        private void set_clicker(pure.ui.IUIClickable value)
        {
            if (ReferenceEquals(_clicker, value)) return;
            if (_clicker != null)
                _clicker.RemoveListener(on_item_click);
            _clicker = value;
            if (_clicker == null) return;
            _clicker.AddListener(on_item_click);
        }

        /// <summary>
        /// Plays the optional sound and lets HandleClick notify the action. It then raises a CLICK
        /// event carrying row, column, index and the raw data, which may be a ReferenceNull.
        /// </summary>
        private void on_item_click(string n)
        {
            if (sound)
                sound.Play();
                        HandleClick();
            _eventListener.Invoke(new ListEvent()
            {
                action = ListAction.CLICK,
                column = column,
                row = row,
                index = index,
                item = this,
                data = _data
            });
        }

        protected virtual void HandleClick()
        {
            if (_action != null)
                _action.OnClick(this, data);
        }
        #endregion

        #region extra closure
        private ClosureClick _closureClick;
        private ClosureClickType<string> _stringClosure;
        /// <summary>
        /// Created on first use and disposed in ClearRenderer, so closures must be added again
        /// after each renderer change.
        /// </summary>
        public void AddClosureClick(string name, object arg)
        {
            if (_closureClick == null)
                _closureClick = new ClosureClick(this);
            this._closureClick.Set(name, arg);
        }

        public void AddStringClosure(string name, object arg)
        {
            if (_stringClosure == null)
                _stringClosure = new ClosureClickType<string>(this);
            this._stringClosure.Set(name, arg);
        }

        #endregion

        #region event drag

        /// <summary>
        /// Null or empty unbinds the click trigger, and "self" looks up the empty path. A path with
        /// no matching child or no clickable component also unbinds.
        /// </summary>
        public void SetClickTrigger(string o)
        {
            if (string.IsNullOrEmpty(o))
            {
                set_clicker(null);
                return;
            }
            var path = o=="self" ? string.Empty: o;
            var child = FindChild(path);
            var clicker = child ? child.GetComponent<pure.ui.IUIClickable>() : null;
            set_clicker(clicker);
        }

        private pure.ui.IUIDragable _dragger;
        /// <summary>
        /// On Start, the drag data receives this item and its data, the action is told, and the
        /// status becomes Dragging. Later Dragging updates are not forwarded; any other status goes
        /// to the action.
        /// </summary>
        protected virtual void OnDrag(string n, pure.ui.DragData dropper)
        {
            if (dropper.status == DragStatus.Start)
            {
                dropper.data = data;
                dropper.item = this;
                if (_action != null)
                {
                    _action.OnDrag(this, n, dropper);
                }
                dropper.status=DragStatus.Dragging;
            }
            else if(dropper.status!=DragStatus.Dragging)
            {
                if (_action != null)
                {
                    _action.OnDrag(this, n, dropper);
                }
            }

        }

        /// <summary>
        /// The old drag component is told to stop before it loses its listener.
        /// </summary>
        private void set_dragger(pure.ui.IUIDragable value)
        {
            if (ReferenceEquals(_dragger, value)) return;
            if (_dragger != null)
            {
                _dragger.RemoveListener(OnDrag);

                _dragger.StopDrag();
            }
            _dragger = value;
            if (_dragger == null) return;
            _dragger.AddListener(OnDrag);
        }
        public void SetDragTrigger(string o)
        {
            if (string.IsNullOrEmpty(o))
            {
                set_dragger(null);
                return;
            }
            var child = FindChild(o);
            var dragger = child ? child.GetComponent<pure.ui.IUIDragable>() : null;
            set_dragger(dragger);
        }
        #endregion

        #region event drop

        private pure.ui.IUIDropable _dropper;
        protected virtual void OnDrop(string n,pure.ui.DragData dropper, DropStatus st)
        {
            if (_action != null)
                _action.OnDrop(this, n, dropper, st);
            
        }


        /// <summary>
        /// Drops are refused when no action is set.
        /// </summary>
        protected virtual bool IsDropAcceptable(DragData d)
        {
            return _action != null && _action.IsDropAcceptable(this, d);
        }



        /// <summary>
        /// Binding registers the drag system and IsDropAcceptable as the worker, and unbinding
        /// clears both.
        /// </summary>
        private void set_dropper(pure.ui.IUIDropable value)
        {
            if (ReferenceEquals(_dropper, value)) return;
            if (_dropper != null)
            {
                _dropper.RemoveListener(OnDrop);
                _dropper.SetWorker(null,null);

            }
            _dropper = value;
            if (_dropper == null) return;
            _dropper.AddListener(OnDrop);
            _dropper.SetWorker(DragSystem_Dll.instacne, IsDropAcceptable);

        }
        public void SetDropTrigger(string o)
        {
            if (string.IsNullOrEmpty(o))
            {
                set_dropper(null);
                return;
            }
            var child = FindChild(o);
            var dropper = child ? child.GetComponent<pure.ui.IUIDropable>() : null;
            set_dropper(dropper);
        }


        #endregion


        #endregion

        #region impl
        private Vector2 _scale=Vector2.one;
        private LayerPolicy _layerPolicy;


        /// <summary>
        /// A missing template yields a bare placeholder RectTransform named demo and logs an error,
        /// with no parenting or init. If the current renderer already comes from this template, it
        /// is kept; otherwise the old one is cleared and a pooled instance is configured. Children
        /// named focus and sound are optional. Parenting with worldPositionStays false keeps the
        /// prefab's local layout. The Buttom layer policy puts the renderer first, behind its
        /// siblings. With tweening on, the renderer is snapped to the stored position, so a later
        /// tween does not start from wherever the pooled object was.
        /// </summary>
        protected virtual void CreateRenderer(GameObject template, RectTransform p)
        {
            if (!template)
            {
                var obj = new GameObject("demo", typeof(RectTransform));
                renderer = obj.GetComponent<RectTransform>();
                GlobalLogger.Error($"{this} not found prefab");
                return;
            }
            if (renderer && GameObjectPool.isUsingPrefab(renderer.gameObject, template))
            {
                return;
            }
            
            ClearRenderer();
            var g = GameObjectPool.Get(template, LifeMode.SceneLife);
            renderer = g.GetComponent<RectTransform>();
            if (!renderer) return;
            _pname = renderer.name;

            var f = renderer.Find("focus") as RectTransform;
            focus = f && f != null ? f.gameObject : null;
            update_focus();
            f = renderer.Find("sound") as RectTransform;
            sound = f && f!=null ?  f.GetComponent<AudioSource>() : null;
            _canvasGroup = renderer.GetComponentInChildren<CanvasGroup>();
            if (_canvasGroup)
                _canvasGroup.alpha = _alpha;
            renderer.localScale = _scale;

            XLang.RestoreUI(renderer);
            renderer.SetParent(p, false);
            if (_layerPolicy == LayerPolicy.Buttom)
                renderer.SetAsFirstSibling();
            GameObjectUtils.SetActive(renderer.gameObject, true);

            if (useTween)
            {
                renderer.anchoredPosition = _position;
            }

            OnRenderInit();
        }

        /// <summary>
        /// When the focus node has IFocusEffect components, each receives the selected state and
        /// the node's active state is not touched. Otherwise the node is simply shown or hidden.
        /// The using block returns the pooled list.
        /// </summary>
        private void update_focus()
        {
            if (!focus) return;
            using (var list = new RecycleListVO<IFocusEffect>())
            {
                var cs = list.list;
                focus.GetComponentsInChildren<IFocusEffect>(cs);
                if (cs.Count > 0)
                {
                    foreach (var obj in cs)
                    {
                        obj.OnSelect(selected);
                    }

                    return;
                }
                GameObjectUtils.SetActive(focus, selected);
            }
        }

        protected virtual void OnRenderInit()
        {
            if (_action != null)
            {
                _action.OnInit(this, data);
                
            }
        }

        protected virtual void OnRenderClear()
        {
            if (_action != null)
            {
                _action.OnRemove(this, data);
            }
        }

        protected virtual void DrawData()
        {
            if (_action != null)
                _action.Draw(this, data);
        }

        /// <summary>
        /// Stops early unless an action, a renderer and a named child with a CellFade_Dll all
        /// exist. It waits delay seconds of unscaled time, so a paused timeScale does not stall it,
        /// then plays the fade and waits for it to finish. After a fade-out the data is replaced by
        /// a ReferenceNull and redrawn, so the action draws an empty cell.
        /// </summary>
        [BlackList]
        public IEnumerator Fade(float delay, CellFade_Dll.CellInOut inout)
        {
            if (_action == null)
                yield break;
            if (!renderer)
                yield break;
            var name = _action.GetFadeControl(this, data, inout);
            if(string.IsNullOrEmpty(name))
                yield break;
            var node = FindChild(name);
            if (!node) yield break;
            var fs = node.GetComponent<CellFade_Dll>();
            if (!fs)
                yield break;
            var t = Time.unscaledTime;
            while (true)
            {
                if (Time.unscaledTime - t >= delay)
                    break;
                yield return null;
            }

            fs.Play();
            while (!fs.done)
                yield return null;
            if (CellFade_Dll.CellInOut.Out == inout)
            {
                data = new ReferenceNull();
                DrawNow();
            }
            
        }



        #endregion



        protected SelectableItemBase()
        {
            _uuid = globalIndex++;
        }

        /// <summary>
        /// An existing renderer under another parent is not reparented, only moved. A new renderer
        /// is created only when none exists.
        /// </summary>
        [BlackList]
        public virtual void AddToParent(RectTransform parent)
        {
            if (renderer && renderer.parent == parent) return;
            if (!renderer)
                CreateRenderer(prefab, parent);
            InternalMove(_firstInit);
            _firstInit = false;
        }

        [BlackList]
        public virtual void RemoveFromParent(bool autoDispose)
        {
            ClearRenderer();
            if (autoDispose) Dispose();
        }
        /// <summary>
        /// isDirty is cleared even if drawing throws.
        /// </summary>
        [BlackList]
        public void DrawNow()
        {
            try
            {
                DrawData();
            }
            finally
            {
                isDirty = false;
            }
        }

        protected Vector2 preferSize = Vector2.zero;
        
        /// <summary>
        /// Order matters: the tween is released and the action's OnRemove runs while the renderer
        /// still exists, then the triggers are unbound before the object goes back to the pool.
        /// Closure helpers are disposed even when there is no renderer.
        /// </summary>
        protected virtual void ClearRenderer()
        {
            if (renderer)
            {
                if (_tween != null)
                    _tween.Release();
                _tween = null;
                OnRenderClear();
                set_clicker(null);
                set_dragger(null);

                set_dropper(null);
                

                GameObjectPool.Back(renderer.gameObject);
                renderer = null;
            }

            if (_closureClick != null)
            {
                _closureClick.Dispose();
                _closureClick = null;
            }

            if (_stringClosure != null)
            {
                _stringClosure.Dispose();
                _stringClosure = null;
            }
        }
        
        /// <summary>
        /// After this the item has dropped all event listeners and its action, so later calls no
        /// longer reach any action.
        /// </summary>
        [BlackList]
        public virtual void Dispose()
        {
            if(_eventListener!=null)
                _eventListener.RemoveAllListeners();
            ClearRenderer();
            if (_action!=null)
            {
                _action.Dispose();
                _action = null;
            }
        }


        /// <summary>
        /// Without a renderer, the name of the last pooled renderer is shown.
        /// </summary>
        public override string ToString()
        {
            if (renderer)
                return "Cell:[" + (renderer.name) + "]" + _uuid;
            return string.Format("Cell[Null:{0}] :{1}", _pname, _uuid);

        }
    }
}
