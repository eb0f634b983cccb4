/*
 * Turns an avatar image by horizontal drags: the first drag event after a press records the
 * pointer x and the image's rotate value, and each later event sets rotate to that start plus the
 * x offset times flexiblity. Releasing the pointer or disabling the component ends the drag.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace game.ui {
    public abstract class AvatarImageRotater_Dll : UIBehaviour, IDragHandler, IPointerDownHandler, IPointerUpHandler {
        public AvatarImage3D_Dll image;

        public float flexiblity = 0.1f;


        private float _startx;
        private bool _press;
        private float _startrotate;

        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {

        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
            _press = false;
        }

        void IDragHandler.OnDrag(PointerEventData eventData) {
            if (!image) { return; }
            if (!_press) {
                _press = true;
                _startx = eventData.position.x;
                _press = true;
                _startrotate = image.rotate;
            }
            // Dragging left raises the angle: start x 500, now 300, flexiblity 0.1 gives 20
            // degrees; the remainder keeps the offset between -540 and 540.
            float offsetangle = (_startx - eventData.position.x) * flexiblity;
            offsetangle %= 540;
            image.rotate = offsetangle + _startrotate;
        }

        protected override void OnDisable() {
            _press = false;
            base.OnDisable();
        }
    }
}
