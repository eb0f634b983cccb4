/*
 * Provides UI building blocks: drag-and-drop, an image drawn from several sprite pieces of one
 * large texture, a clickable control, a flowing-light material and an icon that loads its asset
 * asynchronously. During a drag, Draggable_Dll lifts itself onto the DragSystem_Dll layer and
 * raises a Start event. On each move it repositions itself and asks the system to hit-test
 * registered Dropable_Dll targets. On release it returns to its original parent, and the system
 * settles Success or Fail. One DragData object per drag is shared by the draggable, the system and
 * the targets. A target can be found only after SetWorker has registered it with the static system
 * instance and given it a predicate.
 */
using pure.refactor;

namespace pure.ui
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using System.Xml.Linq;
    using Object = UnityEngine.Object;
    using UnityEngine.UI;
    using UnityEngine.Serialization;

    /// <summary>
    /// One instance is created per drag in OnBeginDrag and passed to every listener and target;
    /// status moves from Start to Dragging, then to Success or Fail.
    /// </summary>
    [pure.lua.LuaNameSpace]
    public class DragData
    {
        public IUIDragable[] draggees;
        public IUIDragable draggee;
        public DragStatus status;
        public object data;
        public object item;
        /// <summary>
        /// Drop target that accepted the pointer at the last ProcessDrag call, or null; comparing
        /// against it is how enter and out transitions are detected.
        /// </summary>
        public IUIDropable currentDropper;
    }

    /// <summary>
    /// Listeners receive (GameObject name, DragData) three times at most per drag: at start, at
    /// end, or on a forced stop. The dragable flag gates starting and moving and is also exposed
    /// through IValueField&lt;bool&gt;.
    /// </summary>
    public abstract class Draggable_Dll : UnityEngine.EventSystems.UIBehaviour, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler, IUIElement, IUIDragable, pure.utils.events.IEventDispatcher<string, DragData>, pure.utils.events.IEventInvoker, ILuaEvent, IValueField<bool>
    {
        public Graphic graphic;
        public bool dragable;
        /// <summary>
        /// Applied as the element's scale while lifted, and also to the grab offset so the grabbed
        /// point stays under the pointer after scaling: a grab 10 units right of the pivot becomes
        /// an offset of 15 at 1.5.
        /// </summary>
        public float dragScale = 1.5f;
        public Color invalidColor = Color.red;
        public Color valideColor = Color.white;

        private pure.utils.events.SimpleEvent<string, DragData> _event = new pure.utils.events.SimpleEvent<string, DragData>();
        /// <summary>
        /// Original parent and anchored position, kept for restore; a non-null _prevTransform means
        /// the element is currently lifted.
        /// </summary>
        private RectTransform _prevTransform;
        private RectTransform _transfrom;
        private Vector3 _prevPos;
        private RectTransform _dragCanvas;
        /// <summary>
        /// Pointer position relative to the element's pivot at grab time, in its own local space,
        /// already multiplied by dragScale.
        /// </summary>
        private Vector2 _offset;

        private DragSystem_Dll _system;
        private DragData _dragData;
        private Color _sourceColor;

        protected override void Start()
        {
            base.Start();
            _transfrom = GetComponent<RectTransform>();
            // Captured once so restore can undo the valid or invalid tint applied by
            // DragSystem_Dll.ProcessDrag.
            _sourceColor = graphic ? graphic.color : Color.white;
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData evt)
        {
            if (!dragable) return;
            // The system and its layer are looked up lazily and cached; if no system exists yet,
            // _system stays null and the lookup is retried on the next drag.
            if (!_system)
            {
                _system = DragSystem_Dll.instacne;
                _dragCanvas = _system ? _system.layer : null;
            }
            if (!_system || !_dragCanvas) return;

            _prevTransform = _transfrom.parent as RectTransform;
            _prevPos = _transfrom.anchoredPosition;
            // Measured in the element's own rect before it is reparented; if the conversion fails,
            // the offset is zero and the pivot snaps to the pointer.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_transfrom, evt.position, evt.pressEventCamera, out _offset))
                _offset = Vector2.zero;
            _offset *= dragScale;
            _dragData = new DragData()
            {
                status = DragStatus.Start
            };
            // Raised before reparenting, so Start listeners see the element still under its
            // original parent; the same DragData object then reads Dragging for the rest of the
            // drag.
            invoke(_dragData);
            _dragData.status = DragStatus.Dragging;
            // worldPositionStays is false, so the old anchored values are reused under the layer
            // until the first OnDrag overwrites the position.
            _transfrom.SetParent(_dragCanvas, false);
            _transfrom.localScale = Vector3.one * dragScale;
        }

        void IDragHandler.OnDrag(PointerEventData evt)
        {
            if(!dragable) return;
            if (!_system || !_dragCanvas || !_transfrom) return;
            Vector2 anchor;
            // The pointer is converted into the drag layer's space; if that fails, the frame is
            // skipped entirely, including the hit test and tinting.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(_dragCanvas, evt.position, evt.pressEventCamera, out anchor)) return;
            // Subtracting the scaled offset keeps the grabbed point under the pointer: with the
            // pointer at (200,100) and an offset of (15,0), the anchored position becomes
            // (185,100).
            _transfrom.anchoredPosition = anchor - _offset;
            _system.ProcessDrag(evt, this, _dragData);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData evt)
        {
            // Continues while a drag is in progress even if dragable was turned off mid-drag, so
            // the element is still restored and the end event still fires.
            if(!dragable && _dragData == null) return;
            if (!_system) return;
            // Runs before HandleDragEnd, so Dropped handlers and the final event see the element
            // back under its old parent, untinted and at scale one.
            restore();
            if (_dragData != null)
            {
                _system.HandleDragEnd(evt, this, _dragData);
                // The final event carries the Success or Fail status that HandleDragEnd has just
                // written.
                invoke(_dragData);
            }
            // Cleared so that a later OnDisable or StopDrag does not raise a second end event for
            // the same drag.
            _dragData = null;
        }

        private void restore()
        {
            // Returns at once if nothing is lifted, so repeated calls are harmless.
            if (!_prevTransform) return;
            _transfrom.SetParent(_prevTransform, false);
            _transfrom.anchoredPosition = _prevPos;
            if (graphic)
                graphic.color = _sourceColor;
            _transfrom.localScale = Vector3.one;
            _prevTransform = null;
        }

        /// <summary>
        /// Forced cancel, used on disable and by IUIDragable.StopDrag. Only this element's
        /// listeners are told, with status Fail; neither the system nor the current drop target is
        /// called.
        /// </summary>
        private void stop_drag()
        {
            restore();
            if (_dragData != null)
            {
                _dragData.status = DragStatus.Fail;
                invoke(_dragData);
            }
            _dragData = null;
        }

        protected override void OnDisable()
        {
            stop_drag();
        }

        private void invoke(DragData val)
        {
            // name is the GameObject name, which lets a shared handler tell sources apart.
            _event.Invoke(name, val);
        }

        public void AddListener(Action<string, DragData> action)
        {
            _event.AddListener(action);
        }

        public void RemoveListener(Action<string, DragData> action)
        {
            _event.RemoveListener(action);
        }

        public void RemoveAllListeners()
        {
            _event.RemoveAllListeners();
        }

        public void AddListener(XLua.LuaFunction call)
        {
            _event.AddListener(call.Cast<System.Action<string, DragData>>());
        }

        public void RemoveListener(XLua.LuaFunction call)
        {
            _event.RemoveListener(call.Cast<System.Action<string, DragData>>());
        }

        #region IUIDraggable
        void IUIDragable.StopDrag()
        {
            stop_drag();
        }
        #endregion

        /// <summary>
        /// Listeners are cleared on destroy so the event holds no callbacks after the component is
        /// gone.
        /// </summary>
        protected override void OnDestroy()
        {
            RemoveAllListeners();
            base.OnDestroy();
        }

        /// <summary>
        /// Turning this off mid-drag freezes movement and hit-testing, but OnEndDrag still
        /// completes the drag because _dragData is set.
        /// </summary>
        void IValueField<bool>.SetValue(bool val)
        {
            dragable = val;
        }

        bool IValueField<bool>.GetValue()
        {
            return dragable;
        }
    }

    /// <summary>
    /// 拖拽系统: 管理拖拽回调
    /// </summary>
    public abstract class DragSystem_Dll : UnityEngine.EventSystems.UIBehaviour
    {
        /// <summary>
        /// _layer is the RectTransform that lifted elements are reparented onto; _eventSystem does
        /// the raycasts and is searched for in the parents on enable if not assigned.
        /// </summary>
        [SerializeField] private RectTransform _layer;
        [SerializeField] private EventSystem _eventSystem;

        /// <summary>
        /// Set by the most recently enabled system and not cleared on disable; every draggable uses
        /// whatever this points to when it first drags.
        /// </summary>
        public static DragSystem_Dll instacne { get; private set; }

        public RectTransform layer { get { return _layer; } }

        #region EventProperty

        public pure.utils.events.SimpleEvent<DragStatus> eventHandler { get { return _events; } }
        readonly private pure.utils.events.SimpleEvent<DragStatus> _events = new pure.utils.events.SimpleEvent<DragStatus>();

        #endregion

        /// <summary>
        /// Targets join and leave this set through IUIDropable.SetWorker; only members of the set
        /// can be returned by the hit test.
        /// </summary>
        private HashSet<IUIDropable> _droplist = new HashSet<IUIDropable>();

        protected override void OnEnable()
        {
            base.OnEnable();
            instacne = this;
            if (!_eventSystem)
                _eventSystem = GetComponentInParent<UnityEngine.EventSystems.EventSystem>();
        }

        public void AddDrop(IUIDropable drop)
        {
            if (!_droplist.Contains(drop)) _droplist.Add(drop);
        }

        public void RemoveDrop(IUIDropable drop)
        {
            _droplist.Remove(drop);
        }

        /// <summary>
        /// Called on every drag move. The tint is refreshed each time, but targets are notified
        /// only when the resolved target changes. Moving from A to B sends DropOut to A and
        /// DropEnter to B, and currentDropper becomes B; moving to empty space sends DropOut to B,
        /// and currentDropper becomes null.
        /// </summary>
        public void ProcessDrag(PointerEventData pointer, Draggable_Dll drag, DragData data)
        {
            // A target under the pointer whose CanDropTo refuses counts as no target, so it
            // receives DropOut even though the pointer is still over it.
            var drop = find_target_under_touch(pointer, drag, data);
            bool can_drop = drop != null;
            if (drag.graphic)
                drag.graphic.color = can_drop ? drag.valideColor : drag.invalidColor;
            var lastDrop = data.currentDropper;
            if (lastDrop == drop) return;
            if (lastDrop != null)
                lastDrop.ProcessDrag(data, DropStatus.DropOut);
            if (drop != null)
                drop.ProcessDrag(data, DropStatus.DropEnter);
            data.currentDropper = drop;
        }

        /// <summary>
        /// Repeats the hit test at release rather than trusting currentDropper. The accepting
        /// target receives Dropped with status already Success; the last hovered target receives no
        /// DropOut here.
        /// </summary>
        public void HandleDragEnd(PointerEventData pointer, Draggable_Dll drag, DragData data)
        {
            var drop = find_target_under_touch(pointer, drag, data);
            if (drop != null)
            {
                data.status = DragStatus.Success;
                drop.ProcessDrag(data, DropStatus.Dropped);
            }
            else data.status = DragStatus.Fail;
        }

        /// <summary>
        /// Takes the first raycast hit that is present, active and not the dragged object;
        /// EventSystem.RaycastAll sorts results front to back, so this is the topmost. Only an
        /// exact GameObject match with a registered target counts, so a hit on a target's child
        /// finds nothing, and later hits are never examined.
        /// </summary>
        private IUIDropable find_target_under_touch(PointerEventData pointer, Draggable_Dll drag, DragData data)
        {
            using (var recycle = default(pure.utils.memory.RecycleListVO<RaycastResult>))
            {
                var hitList = recycle.list;
                _eventSystem.RaycastAll(pointer, hitList);
                var dragGO = drag.gameObject;
                GameObject hit = null;
                for (int i = 0; i < hitList.Count; i++)
                {
                    var go = hitList[i].gameObject;
                    // activeSelf checks only the object's own flag, not its parents.
                    if (!go || !go.activeSelf || go == dragGO)
                        continue;
                    hit = go;
                    break;
                }
                if (hit)
                {
                    foreach (var target in _droplist)
                    {
                        if (target.gameObject == hit)
                            return target.CanDropTo(data) ? target : null;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>
    /// Drop target that forwards (GameObject name, DragData, DropStatus) to listeners for
    /// DropEnter, DropOut and Dropped. It accepts drops only after SetWorker has given it a system
    /// and a predicate.
    /// </summary>
    public abstract class Dropable_Dll : UnityEngine.EventSystems.UIBehaviour, IUIDropable,
        pure.utils.events.IEventDispatcher<string, DragData, DropStatus>, pure.utils.events.IEventInvoker, ILuaEvent, IUIElement
    {
        private DragSystem_Dll _system;
        private System.Predicate<DragData> _predict;

        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(System.Action<string, DragData, DropStatus> action)
        {
            _events.AddListener(action);
        }

        public void RemoveListener(System.Action<string, DragData, DropStatus> action)
        {
            _events.RemoveListener(action);
        }

        public void AddListener(XLua.LuaFunction call)
        {
            _events.AddListener(call.Cast<System.Action<string, DragData, DropStatus>>());
        }

        public void RemoveListener(XLua.LuaFunction call)
        {
            _events.RemoveListener(call.Cast<System.Action<string, DragData, DropStatus>>());
        }

        protected override void OnDestroy()
        {
            RemoveAllListeners();
            base.OnDestroy();
        }

        #region EventProperty

        private pure.utils.events.SimpleEvent<string, DragData, DropStatus> _events = new pure.utils.events.SimpleEvent<string, DragData, DropStatus>();

        #endregion

        #region IUIDropable

        /// <summary>
        /// Free slot for callers; nothing in this class reads it.
        /// </summary>
        public object data { get; set; }

        GameObject IUIDropable.gameObject { get { return gameObject; } }

        void IUIDropable.ProcessDrag(DragData d, DropStatus st)
        {
            _events.Invoke(name, d, st);
        }

        /// <summary>
        /// Moves registration from the old system to the new one, and null just unregisters.
        /// Calling it again with the same system returns early, so the predicate is not replaced:
        /// SetWorker(sys, p1) then SetWorker(sys, p2) keeps p1.
        /// </summary>
        void IUIDropable.SetWorker(DragSystem_Dll val, Predicate<DragData> predict)
        {
            if (_system == val) return;
            if (_system) _system.RemoveDrop(this);
            _system = val;
            if (_system) _system.AddDrop(this);
            _predict = predict;
        }

        /// <summary>
        /// Needs a registered system, a non-null predicate and the predicate's approval; any
        /// missing part makes the target refuse.
        /// </summary>
        bool IUIDropable.CanDropTo(DragData d)
        {
            return _system && _predict != null && _predict(d);
        }

        #endregion
    }

    public abstract class MultiLangCollection_Dll : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Component[] multiLangList = new UnityEngine.Component[0];
    }

    /// <summary>
    /// Graphic that draws each selected piece of an OversizeSprite_Dll as one quad, placed where
    /// that piece sits inside the full textureSize, so the pieces together fill the rect like one
    /// large image.
    /// </summary>
    public abstract class OversizeImage_Dll : UnityEngine.UI.MaskableGraphic, IUIElement, UnityEngine.UI.ILayoutElement,
        UnityEngine.ICanvasRaycastFilter, IValueField<Color>, IValueField<int>, IValueField<string>
    {
        [SerializeField] private bool _preserveAspect = true;


        public bool preserveAspect
        {
            get { return _preserveAspect; }
            set
            {
                if (_preserveAspect != value)
                {
                    _preserveAspect = value;
                    SetVerticesDirty();
                }
            }
        }

        [SerializeField] private OversizeSprite_Dll _sprites;

        public OversizeSprite_Dll sprites
        {
            get { return _sprites; }
            set
            {
                if (_sprites == value) return;
                _sprites = value;
                SetAllDirty();
            }
        }

        public Sprite sprite
        {
            get
            {
                if (!_sprites) return null;
                return _sprites.mainSprite;
            }
        }

        /// <summary>
        /// Bit i enables piece i, and -1 sets every bit. C# wraps shift counts modulo 32, so only
        /// the first 32 pieces have distinct bits.
        /// </summary>
        [SerializeField]
        private int _renderMask = -1;

        public int renderMask
        {
            get { return _renderMask; }
            set
            {
                if (_renderMask != value)
                {
                    _renderMask = value;
                    SetVerticesDirty();
                }
            }
        }


        /// <summary>
        /// An explicitly assigned material wins. Otherwise the ETC1 alpha-split material is used
        /// when the main sprite has a separate alpha texture, or else the default material.
        /// </summary>
        public override Material material
        {
            get
            {
                if (m_Material) return m_Material;
                if (sprite && sprite.associatedAlphaSplitTexture != null)
                    return Image.defaultETC1GraphicMaterial;
                return defaultMaterial;
            }
            set { base.material = value; }
        }

        public override Texture mainTexture
        {
            get
            {
                // Every quad is drawn with this single texture, taken from mainSprite, while UVs
                // come from each piece's own sprite.
                return sprite != null ? sprite.texture : s_WhiteTexture;
            }
        }

        /// <summary>
        /// quad_count counts only drawn pieces, so vertex indices stay contiguous: mask 0b101 draws
        /// pieces 0 and 2 as quads 0 and 1, using vertices 0–3 and 4–7.
        /// </summary>
        protected override void OnPopulateMesh(UnityEngine.UI.VertexHelper toFill)
        {
            toFill.Clear();
            if (!_sprites) return;
            var infos = _sprites.sprites;
            int quad_count = 0;
            for (int i = 0; i < infos.Length; i++)
            {
                if ((_renderMask & (1 << i)) == 0) continue;
                gen_sprite(quad_count++, toFill, infos[i], _preserveAspect);
            }
        }

        private void gen_sprite(int quad, VertexHelper vh, OversizeSprite_Dll.Info info, bool keepAspect)
        {
            var drawingDimensions = GetDrawingDimensions(info, keepAspect);
            // A piece without a sprite gets all-zero UVs, so its whole quad samples a single
            // texture corner.
            Vector4 v = info.sprite ? UnityEngine.Sprites.DataUtility.GetOuterUV(info.sprite) : new Vector4(0, 0, 0, 0);
            var color = this.color;

            // Vertices go bottom-left, top-left, top-right, bottom-right; triangles 0-1-2 and
            // 2-3-0 cover the quad.
            vh.AddVert(new Vector3(drawingDimensions.x, drawingDimensions.y), color, new Vector2(v.x, v.y));
            vh.AddVert(new Vector3(drawingDimensions.x, drawingDimensions.w), color, new Vector2(v.x, v.w));
            vh.AddVert(new Vector3(drawingDimensions.z, drawingDimensions.w), color, new Vector2(v.z, v.w));
            vh.AddVert(new Vector3(drawingDimensions.z, drawingDimensions.y), color, new Vector2(v.z, v.y));

            int index = quad * 4;
            vh.AddTriangle(index + 0, index + 1, index + 2);
            vh.AddTriangle(index + 2, index + 3, index + 0);
        }

        /// <summary>
        /// Turns the piece's edge gaps into fractions of the texture, then maps them into the rect.
        /// For a 1000×500 texture with gaps left 250, bottom 0, right 500, top 250, v is (0.25, 0,
        /// 0.5, 0.5); in a 200×100 rect at (-100,-50), the quad spans x -50..0 and y -50..0.
        /// </summary>
        private Vector4 GetDrawingDimensions(OversizeSprite_Dll.Info info, bool keepAspect)
        {
            var textureSize = _sprites.textureSize;
            var padding = get_padding(info);
            Vector4 v = new Vector4(
                padding.x / textureSize.x,
                padding.y / textureSize.y,
                (textureSize.x - padding.z) / textureSize.x,
                (textureSize.y - padding.w) / textureSize.y);
            Rect r = GetPixelAdjustedRect();
            // Shrinks one axis to the texture's ratio and shifts it by the pivot. A 1000×500
            // texture (ratio 2) in a 300×100 rect (ratio 3) gets width 200, and x moves by
            // (300-200)×0.5 = 50 at pivot 0.5; a zero-sized texture skips this.
            if (keepAspect && textureSize.sqrMagnitude > 0)
            {
                var tsRatio = textureSize.x / textureSize.y;
                var trRatio = r.width / r.height;
                if (tsRatio > trRatio)
                {
                    float sourceHeight = r.height;
                    r.height = r.width * (1 / tsRatio);
                    r.y += (sourceHeight - r.height) * rectTransform.pivot.y;
                }
                else
                {
                    float sourceWidth = r.width;
                    r.width = r.height * tsRatio;
                    r.x += (sourceWidth - r.width) * rectTransform.pivot.x;
                }
            }

            v = new Vector4(
                r.x + r.width * v.x,
                r.y + r.height * v.y,
                r.x + r.width * v.z,
                r.y + r.height * v.w
            );

            return v;
        }

        /// <summary>
        /// Mirrors the piece rect vertically within textureSize, then returns the gaps from the
        /// left, bottom, right and top texture edges to the sprite's visible area, including the
        /// sprite's own transparent padding. With height 500 and a rect at y 0 of height 250, the
        /// mirrored rect gives a bottom gap of 250 and a top gap of 0, before padding.
        /// </summary>
        private Vector4 get_padding(OversizeSprite_Dll.Info info)
        {
            var sp = info.sprite;
            var textureSize = _sprites.textureSize;
            Vector4 v = new Vector4();

            var padding = UnityEngine.Sprites.DataUtility.GetPadding(sp);
            var r = info.rect;
            r.y = textureSize.y - r.yMax;

            v.x = r.x + padding.x;
            v.y = r.y + padding.y;
            v.z = textureSize.x - r.xMax - padding.z;
            v.w = textureSize.y - r.yMax - padding.w;
            return v;
        }

        /// <summary>
        /// Any point inside the rect is a hit, including transparent gaps between pieces.
        /// </summary>
        public bool IsRaycastLocationValid(UnityEngine.Vector2 sp, UnityEngine.Camera eventCamera)
        {
            Vector2 local;
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, sp, eventCamera, out local);
        }

        #region ILayoutElement
        /// <summary>
        /// Ratio of sprite to canvas pixels per unit, with 100 for whichever is missing: a sprite
        /// at 200 on a 100 canvas gives 2, so a 1000-wide texture prefers width 500.
        /// </summary>
        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100;
                if (sprite)
                    spritePixelsPerUnit = sprite.pixelsPerUnit;

                float referencePixelsPerUnit = 100;
                if (canvas)
                    referencePixelsPerUnit = canvas.referencePixelsPerUnit;

                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        /// <summary>
        /// The alpha texture comes from the main sprite only, matching the material choice above.
        /// </summary>
        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            if (!sprite)
            {
                canvasRenderer.SetAlphaTexture(null);
                return;
            }

            Texture2D texture = sprite.associatedAlphaSplitTexture;
            canvasRenderer.SetAlphaTexture(texture ? texture : null);
        }

        public void CalculateLayoutInputHorizontal() { }
        public void CalculateLayoutInputVertical() { }
        public float minWidth { get { return 0; } }

        public float preferredWidth
        {
            get
            {
                if (!_sprites) return 0;
                return _sprites.textureSize.x / pixelsPerUnit;
            }
        }

        public float flexibleWidth { get { return -1; } }

        public float minHeight { get { return 0; } }

        public float preferredHeight
        {
            get
            {
                if (!_sprites) return 0;
                return _sprites.textureSize.y / pixelsPerUnit;
            }
        }

        public float flexibleHeight { get { return -1; } }

        public int layoutPriority { get { return 0; } }
        #endregion

        void IValueField<int>.SetValue(int val)
        {
            renderMask = val;
        }

        int IValueField<int>.GetValue()
        {
            return _renderMask;
        }

        void IValueField<Color>.SetValue(UnityEngine.Color val)
        {
            this.color = val;
        }

        Color IValueField<Color>.GetValue()
        {
            return this.color;
        }

        /// <summary>
        /// Forwards to a LangOversizeImage_Dll on the same object when one exists, and otherwise
        /// throws; the getter always returns an empty string.
        /// </summary>
        void IValueField<string>.SetValue(string val)
        {
            var marker = GetComponent<LangOversizeImage_Dll>();
            if (marker)
            {
                marker.SetValue(val);
                return;
            }
            throw new System.Exception("OversizeImage.SetValue is Obsolute");
        }

        string IValueField<string>.GetValue()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Selectable that raises its GameObject name on a left click or a submit, and plays its sound
    /// on a left-button press-down.
    /// </summary>
    public class PClickable_Dll : UnityEngine.UI.Selectable, IPointerClickHandler, IEventSystemHandler, IUIClickable,
        pure.utils.events.IEventDispatcher<string>, pure.utils.events.IEventInvoker, ILuaEvent, IUIElement
    {
        private readonly pure.utils.events.SimpleEvent<string> _events = new pure.utils.events.SimpleEvent<string>();

        public void OnPointerClick(PointerEventData eventData)
        {
            // The active and left-button checks live here; Press adds the interactable check, so a
            // disabled control stays silent.
            if (!IsActive() || eventData.button != PointerEventData.InputButton.Left)
                return;

            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
                return;

            _events.Invoke(name);
        }

        public AudioSource sound;

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable())
                return;

            Press();

            // After raising the event, the Pressed state is shown with an animated rather than
            // instant transition.
            DoStateTransition(Selectable.SelectionState.Pressed, false);
        }

        private void play_sound(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            UIManager.PlaySound(sound);
        }

        /// <summary>
        /// The sound plays at press-down for the left button, before the base handling, whether or
        /// not a click follows.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            play_sound(eventData);
            base.OnPointerDown(eventData);
        }

        #region Event

        public void RemoveAllListeners()
        {
            _events.RemoveAllListeners();
        }

        public void AddListener(Action<string> action)
        {
            _events.AddListener(action);
        }

        public void AddListener(XLua.LuaFunction call)
        {
            _events.AddListener(call.Cast<Action<string>>());
        }

        public void RemoveListener(XLua.LuaFunction call)
        {
            _events.RemoveListener(call.Cast<Action<string>>());
        }


        public void RemoveListener(Action<string> action)
        {
            _events.RemoveListener(action);
        }

        protected override void OnDestroy()
        {
            RemoveAllListeners();
            base.OnDestroy();
        }

        #endregion

        #region IClickable Implment
        /// <summary>
        /// Raises the event without the active or interactable checks that Press applies.
        /// </summary>
        void IUIClickable.ManualInvoke()
        {
            _events.Invoke(name);
        }
        #endregion

        public sealed class Runtime : PClickable_Dll
        {
        }
    }

    /// <summary>
    /// Builds a new material from the UI/FloatLight shader using the serialized parameters and the
    /// graphic's current color, and assigns it to the graphic. It is rebuilt on enable and when
    /// floatColor changes; editing other fields at runtime takes effect only at the next rebuild.
    /// </summary>
    [RequireComponent(typeof(UnityEngine.UI.MaskableGraphic))]
    public abstract class PFloatMaterial_Dll : UnityEngine.EventSystems.UIBehaviour
    {
        [SerializeField] UnityEngine.UI.MaskableGraphic _image;
        [SerializeField] private Color _floatColor;
        [SerializeField, Range(0, 0.5f)] public float lenghtlitAndLar = 0.005f;
        public float speed = 5;
        public float power = 1;
        [Range(0, 0.005f)] public float largeWidth = 0.0035f;
        [Range(0, 0.001f)] public float littleWidth = 0.0002f;
        public float widthRate = 0;
        public float xOffset = 0;
        public float heightRate = 0;
        public float yOffset = 0;
        private Material _createdMaterial;

        public Color floatColor
        {
            get { return _floatColor; }
            set
            {
                if (_floatColor != value)
                {
                    _floatColor = value;
                    SetShader();
                }
            }
        }

        protected override void OnEnable()
        {
            if (_image == null)
                _image = GetComponent<UnityEngine.UI.MaskableGraphic>();
            SetShader();
        }

        private void SetShader()
        {
            if (_image == null)
            {
                return;
            }

            var mat = new Material(Shader.Find("UI/FloatLight"));
            mat.SetColor("_Color", _image.color);
            mat.SetColor("_FlowlightColor", _floatColor);
            mat.SetFloat("_Lengthlitandlar", lenghtlitAndLar);
            mat.SetFloat("_MoveSpeed", speed);

            mat.SetFloat("_Power", power);
            mat.SetFloat("_LargeWidth", largeWidth);
            mat.SetFloat("_LittleWidth", littleWidth);
            mat.SetFloat("_WidthRate", widthRate);
            mat.SetFloat("_XOffset", xOffset);
            mat.SetFloat("_HeightRate", heightRate);
            mat.SetFloat("_YOffset", yOffset);
            _image.material = mat;
            // The previous material is destroyed only after the new one is assigned, so the
            // graphic never points at a destroyed material.
            if (_createdMaterial) Destroy(_createdMaterial);
            _createdMaterial = mat;
        }
    }

    /// <summary>
    /// Shows an icon from a string id, which IconUtils resolves to a file and an IconType. An Image
    /// type loads a Sprite into the IImage; a Movie type loads a SpriteCollection_Dll into
    /// PMovieClip_Dll. Loading runs in a coroutine, and renderers are cleared when the id is empty
    /// or the component is disabled.
    /// </summary>
    [UnityEngine.RequireComponent(
        typeof(UnityEngine.UI.Graphic),
        typeof(IImage))]
    public abstract class PIcon_Dll : UnityEngine.EventSystems.UIBehaviour, IUIElement, IValueField<string>
    {
        [SerializeField]
        [Asset(typeof(Sprite))]
        private string _iconId;

        /// <summary>
        /// Reloads only when the id changes; while inactive, load_image returns early and the load
        /// happens in OnEnable.
        /// </summary>
        public string icon
        {
            get { return _iconId; }
            set
            {
                if (_iconId != value)
                {
                    _iconId = value;
                    load_image();
                }
            }
        }


        private Coroutine _loadOperation;
        PMovieClip_Dll _movie;
        IImage _image;

        /// <summary>
        /// 比较复杂，但实际上是为了兼容 image icon sprcoll icon
        /// 检查 image == null 是因为运行时图片和 sprcoll可能会被删除少了一个组件，导致为 null
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _movie = GetComponent<PMovieClip_Dll>();
            _image = GetComponent<IImage>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // In game-mode play, a leftover sprite named NullIcon is removed before loading.
            if (Application.isPlaying && pure.assetdb.AssetUtils.isGameMode
                && _image != null
                && _image.sprite
                && _image.sprite.name == "NullIcon")
                _image.sprite = null;
            load_image();
        }

        /// <summary>
        /// call me when setting icon or activing image
        /// </summary>
        void load_image()
        {
            // StartCoroutine needs an active component, so an inactive icon only keeps its id.
            if (!isActiveAndEnabled) return;
            // Cancels the previous load so a slow earlier request cannot overwrite a newer icon.
            remove_loader();
            string file;
            pure.assetdb.IconType type;
            if (tryget_icon(_iconId, out file, out type))
                _loadOperation = StartCoroutine(load_process(file, type));
            else
                clear_renderer();
        }

        static bool tryget_icon(string icon, out string file, out pure.assetdb.IconType type)
        {
            // NullIcon is treated like an empty id, which clears the renderers.
            if (icon == "NullIcon") icon = string.Empty;
            if (string.IsNullOrEmpty(icon))
            {
                file = string.Empty;
                type = pure.assetdb.IconType.Image;
                return false;
            }
            return pure.assetdb.IconUtils.TryGet(icon, out file, out type);
        }

        System.Collections.IEnumerator load_process(string file, pure.assetdb.IconType type)
        {
            switch (type)
            {
                case pure.assetdb.IconType.Image:
                    // Waits one frame before requesting the asset, then polls it every frame until
                    // done.
                    if (_image == null) yield break;
                    yield return null;
                    {
                        var loader = pure.assetdb.AssetUtils.Load<Sprite>(file, pure.assetdb.AssetLife.SceneLife);
                        while (!loader.isDone)
                        {
                            yield return null;
                        }
                        // The result is dropped if the component stopped being active during the
                        // load.
                        if (!IsActive()) yield break;
                        _image.sprite = loader.asset;
                    }
                    // clear_renderer disabled the image, so it is re-enabled once a sprite is set.
                    _image.enabled = true;
                    break;

                case pure.assetdb.IconType.Movie:
                    if (_movie == null) yield break;
                    yield return null;
                    {
                        var loader = pure.assetdb.AssetUtils.Load<ScriptableObject>(file, pure.assetdb.AssetLife.SceneLife);

                        while (!loader.isDone)
                        {
                            yield return null;
                        }
                        if (!IsActive()) yield break;
                        _movie.asset = loader.asset as SpriteCollection_Dll;
                    }
                    // In the Movie case, both the movie and the image are enabled after the asset
                    // is set.
                    _movie.enabled = true;
                    if (_image != null)
                        _image.enabled = true;
                    break;
                // An unknown type throws inside the coroutine, which ends that load.
                default: throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        void remove_loader()
        {
            if (_loadOperation != null)
            {
                StopCoroutine(_loadOperation);
            }
            _loadOperation = null;
        }

        void clear_renderer()
        {
            if (_movie)
            {
                _movie.Stop();
                _movie.asset = null;
                _movie.enabled = false;
            }
            if (_image != null)
            {
                _image.sprite = null;
                _image.enabled = false;
            }
        }

        /// <summary>
        /// Clears the renderers but leaves the loader running; the next load_image cancels it, and
        /// a finishing load is rejected by its IsActive check.
        /// </summary>
        protected override void OnDisable()
        {
            clear_renderer();
            base.OnDisable();
        }

        /// <summary>
        /// Stops any pending load before clearing, so nothing writes to the renderers afterwards.
        /// </summary>
        protected override void OnDestroy()
        {
            remove_loader();
            clear_renderer();
            base.OnDestroy();
        }

        void IValueField<string>.SetValue(string val)
        {
            icon = val;
        }

        string IValueField<string>.GetValue()
        {
            return _iconId;
        }
    }
}
