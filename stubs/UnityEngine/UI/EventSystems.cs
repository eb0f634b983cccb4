// Stand-in for the Unity engine: UnityEngine.EventSystems (UIBehaviour, EventSystem with a graphic raycast, event data, handler interfaces)
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnDidApplyAnimationProperties() { }

        protected virtual void OnRectTransformDimensionsChange() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public bool IsDestroyed()
        {
            return this == null;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        public static EventSystem current
        {
            // This returns the most recently enabled system; Unity returns the first one in its
            // list.
            get { return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null; }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected)
        {
            // The object is only stored; Unity also sends deselect and select events.
            currentSelectedGameObject = selected;
        }

        public bool IsPointerOverGameObject()
        {
            // This always returns false here, unlike Unity, which raycasts at the current pointer.
            return false;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Systems.Add(this);
        }

        protected override void OnDisable()
        {
            s_Systems.Remove(this);
            base.OnDisable();
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<KeyValuePair<List<int>, GameObject>>();
            foreach (var g in Graphic.s_Active)
            {
                if (!g.raycastTarget || !g.IsActive() || !RectTransformUtility.ScreenPointToLocalPointInRectangle(g.rectTransform, eventData.position, eventData.pressEventCamera, out var p) || !g.rectTransform.rect.Contains(p))
                    continue;
                var filters = g.GetComponents<ICanvasRaycastFilter>();
                if (System.Array.TrueForAll(filters, f => f.IsRaycastLocationValid(eventData.position, eventData.pressEventCamera)))
                    hits.Add(new KeyValuePair<List<int>, GameObject>(Path(g.transform), g.gameObject));
            }
            // Hits are ordered by hierarchy path, with later siblings and deeper children first.
            // For example, a path of [0,1,0] sorts ahead of its parent [0,1]. Every active Graphic
            // is tested, instead of Unity's per-canvas raycasters with their sorting order and
            // depth.
            hits.Sort((a, b) => Compare(b.Key, a.Key));
            foreach (var h in hits)
                raycastResults.Add(new RaycastResult { gameObject = h.Value });
        }

        static List<int> Path(Transform t)
        {
            var path = new List<int>();
            for (; t != null; t = t.parent)
                path.Insert(0, t.GetSiblingIndex());
            return path;
        }

        static int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count);
        }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
}
