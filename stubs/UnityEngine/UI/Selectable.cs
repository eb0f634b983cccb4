// Stand-in for the Unity engine: Selectable (interactable flag and selection state, no visual transition)
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public void Select()
        {
            if (EventSystem.current)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual bool IsInteractable()
        {
            // Unity also returns false when a parent CanvasGroup blocks interaction; this stub
            // reads only the flag.
            return m_Interactable;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
                DoStateTransition(SelectionState.Pressed, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                DoStateTransition(IsInteractable() ? SelectionState.Normal : SelectionState.Disabled, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            DoStateTransition(IsInteractable() ? SelectionState.Normal : SelectionState.Disabled, false);
        }

        /// <summary>
        /// Empty here, so no visual change happens; Unity's version tints colors, swaps sprites or
        /// fires animation triggers for the new state.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }
    }
}
