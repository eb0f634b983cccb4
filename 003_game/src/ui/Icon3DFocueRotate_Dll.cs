/*
 * Spins a 3D icon while it is selected or its bool value is set: each frame Update turns the icon
 * setting's axis object, or the icon's render target when there is no axis, about local Y. When
 * rotation is off, the object snaps back to identity rotation.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;

namespace game.ui
{
    public class Icon3DFocueRotate_Dll : UIBehaviour, IFocusEffect, IValueField<bool>
    {
        public Icon3D_Dll icon = null;
        public float speed = 0.5f;

        [SerializeField]
        private bool _rotate;

        void IFocusEffect.OnSelect(bool val)
        {
            _rotate = val;
        }

        void IValueField<bool>.SetValue(bool val)
        {
            _rotate = val;
        }

        bool IValueField<bool>.GetValue()
        {
            return _rotate;
        }

        private void update_rotate(GameObject go)
        {
            if (!go) { return; }
            Transform t = go.transform;

            // A speed of 0.5 turns 0.5 degrees per frame, a full turn in 720 frames; a speed below
            // 0.0001 in size counts as stopped.
            if (!_rotate || Mathf.Abs(speed) < 0.0001f)
            {
                t.localRotation = Quaternion.identity;
                return;
            }

            t.localEulerAngles -= Vector3.up * speed;
        }

        protected void Update()
        {
            if (!icon) { return; }
            Icon3DSetting_Dll s = icon.setting;
            if (!s || !s.axis)
            {
                update_rotate(icon.renderTarget);
                return;
            }
            update_rotate(s.axis);
        }
    }
}
