/*
 * Applies the same spin as a graphic modifier: each Modify call rotates the setting's axis object,
 * or else the model, by speed degrees about local Y, and resets it to identity when rotation is
 * off.
 */
using pure.ui;
using UnityEngine;
using UnityEngine.Assertions;

namespace game.ui
{
    public abstract class Icon3DRotater_Dll : IGraphic3DModifier, IValueField<bool>
    {
        public float speed = 0.5f;

        [SerializeField]
        private bool _rotate;

        private void update_rotate(GameObject go)
        {
            if (!go) { return; }
            Transform t = go.transform;
            
            if (!_rotate || Mathf.Abs(speed) < 0.0001f)
            {
                t.localRotation = Quaternion.identity;
                return;
            }
           
            t.localEulerAngles -= Vector3.up * speed;
        }

        void IGraphic3DModifier.Modify(Graphic3D g, GameObject m)
        {
            Icon3D_Dll i = g as Icon3D_Dll;
            if (!i || i == null) { return; }
            Icon3DSetting_Dll s = i.setting;
            // A setting marked not rotable skips the call entirely, leaving the current rotation
            // as it is instead of resetting it.
            if (s && !s.rotable) { return; }
            if (!s || !s.axis)
            {
                update_rotate(m);
                return;
            }
            update_rotate(s.axis);
        }

        void IValueField<bool>.SetValue(bool val)
        {
            _rotate = val;
        }

        bool IValueField<bool>.GetValue()
        {
            return _rotate;
        }
    }
}
