// Stand-in for the Unity engine: ScrollRect, Scrollbar, Slider, Toggle and InputField (values and settings, no dragging)
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, ILayoutGroup
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1
        }

        public enum ScrollbarVisibility
        {
            Permanent = 0,
            AutoHide = 1,
            AutoHideAndExpandViewport = 2
        }

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1f;
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public float horizontalScrollbarSpacing { get; set; }
        public float verticalScrollbarSpacing { get; set; }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        RectTransform viewRect
        {
            get { return viewport ? viewport : (RectTransform)transform; }
        }

        Rect ContentRect()
        {
            var r = content.rect;
            var view = viewRect;
            Vector2 a = view.InverseTransformPoint(content.TransformPoint(r.min)), b = view.InverseTransformPoint(content.TransformPoint(r.max));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        float GetNormalized(int axis)
        {
            if (!content)
                return 0f;
            var c = ContentRect();
            var v = viewRect.rect;
            float hidden = c.size[axis] - v.size[axis];
            if (hidden <= 0f)
                return v.min[axis] > c.min[axis] ? 1f : 0f;
            return (v.min[axis] - c.min[axis]) / hidden;
        }

        void SetNormalized(int axis, float value)
        {
            if (!content)
                return;
            var c = ContentRect();
            var v = viewRect.rect;
            float target = v.min[axis] - value * (c.size[axis] - v.size[axis]);
            var ap = content.anchoredPosition;
            ap[axis] += target - c.min[axis];
            content.anchoredPosition = ap;
            // This fires on every set, so a normalizedPosition assignment fires it twice; Unity
            // raises onValueChanged from LateUpdate once the view has moved.
            onValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalized(0); }
            set { SetNormalized(0, value); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalized(1); }
            set { SetNormalized(1, value); }
        }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalized(0, value.x);
                SetNormalized(1, value.y);
            }
        }

        public void SetLayoutHorizontal()
        {
        }

        public void SetLayoutVertical()
        {
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            BottomToTop = 2
        }

        public Direction direction { get; set; }
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            TopToBottom = 3
        }

        [SerializeField] float m_Value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get { return m_Value; }
            // The setter only clamps; Unity's setter also rounds when wholeNumbers is set and
            // invokes onValueChanged.
            set { m_Value = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class Dropdown : Selectable
    {
        /// <summary>
        /// The body is empty here; Unity closes the open list.
        /// </summary>
        public void Hide()
        {
        }
    }

    public class Toggle : Selectable
    {
        public enum ToggleTransition
        {
            None = 0,
            Fade = 1
        }

        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public partial class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] string m_Text = string.Empty;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public CharacterValidation characterValidation { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public int selectionFocusPosition { get; set; }
        public int selectionAnchorPosition { get; set; }

        public string text
        {
            get { return m_Text; }
            // The text is cut to characterLimit, but no value-changed event is raised, unlike
            // Unity.
            set { m_Text = characterLimit > 0 && value != null && value.Length > characterLimit ? value.Substring(0, characterLimit) : value ?? ""; }
        }

        public void MoveTextEnd(bool shift)
        {
            selectionFocusPosition = m_Text.Length;
            if (!shift)
                selectionAnchorPosition = m_Text.Length;
        }
    }
}
