/*
 * Turns the model root of an RTSpace_Dll about Y as the pointer drags horizontally. The first drag
 * event of a gesture records the start x and the current angle, and each later event sets an
 * absolute angle from them. Pointer up or disable ends the gesture.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using pure.ui;

namespace game.ui
{
    public abstract class UISpaceRotate_Dll : UIBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        #region sets
        [SerializeField] private RTSpace_Dll _space = null;
        /// <summary>
        /// Degrees of rotation per pixel of horizontal drag.
        /// </summary>
        [SerializeField] private float _flexbility = 0.1f;

        private float _startx = 0;
        private bool _press = false;
        private float _startrotate = 0;
        private Transform _target = null;
        #endregion

        #region pragram
        protected override void OnEnable()
        {
            if (!_space)
                _space = GetComponent<RTSpace_Dll>();
            base.OnEnable();
        }

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Clearing the flag makes the next drag record a new start point and angle.
        /// </summary>
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            _press = false;
        }

        /// <summary>
        /// The target is read again on every event, so a model root replaced mid-drag is picked up.
        /// </summary>
        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!_space) return;
            _target = _space.modelRoot;
            if (!_target) return;
            if (!_press)
            {
                _press = true;
                _startx = eventData.position.x;
                _press = true;
                _startrotate = _target.localEulerAngles.y;
            }
            // Dragging left turns the model positively: start x 100, now 60, at 0.1 gives 4
            // degrees added to the start angle. The remainder keeps the drag term within ±540.
            float dx = _startx - eventData.position.x;
            dx *= _flexbility;
            dx %= 540;
            _target.localEulerAngles = new Vector3(0, dx + _startrotate, 0);
        }

        protected override void OnDisable()
        {
            _press = false;
            base.OnDisable();
        }
        #endregion
    }
}
