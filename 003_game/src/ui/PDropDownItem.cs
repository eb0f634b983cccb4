/*
 * One row of a Dropdown's list, holding its text, image, rect and toggle. Hovering the row makes
 * it the EventSystem's selected object, so pointer and keyboard navigation share one selection,
 * and a cancel event closes the nearest Dropdown above it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace game.ui
{
    internal class PDropDownItem : MonoBehaviour, IPointerEnterHandler, ICancelHandler
    {
        [SerializeField]
        TextBase _text;
        [SerializeField]
        Image _image;
        [SerializeField]
        RectTransform _rectTransform;
        [SerializeField]
        Toggle _toggle;

        public TextBase text
        {
            get { return _text; }
            set { _text = value; }
        }

        public Image image
        {
            get { return _image; }
            set { _image = value; }
        }

        public RectTransform rectTransform
        {
            get { return _rectTransform; }
            set { _rectTransform = value; }
        }

        public Toggle toggle
        {

            get { return _toggle; }
            set { _toggle = value; }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnCancel(BaseEventData eventData)
        {
            // Searches this object and its parents; without a Dropdown, the cancel is ignored.
            var dropdown = GetComponentInParent<Dropdown>();
            if (dropdown)
                dropdown.Hide();
        }
    }
}
