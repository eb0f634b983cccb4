/*
 * Plays the first UIEffect_Dll found under this object when set to true and reports whether that
 * effect's GameObject is active. The lookup happens lazily on the first SetValue and is cached.
 */
using pure.ui;
using UnityEngine;

namespace dl.UI
{
    [ExecuteAlways]
    public class UIEffectVisible : MonoBehaviour, IUIElement, IValueField<bool>
    {
        private game.ui.UIEffect_Dll _effect;

        void IValueField<bool>.SetValue(bool val)
        {
            if (_effect == null)
            {
                _effect = GetComponentInChildren<game.ui.UIEffect_Dll>();
            }

            if (_effect == null)
            {
                return;
            }

            // Setting false does nothing, and setting true while the effect is already playing
            // does not restart it.
            if (val && !_effect.playing)
            {
                _effect.Play();
            }
        }

        bool IValueField<bool>.GetValue()
        {
            if (_effect == null)
            {
                return false;
            }

            // Returns false until a SetValue call has found the effect, because GetValue never
            // does the lookup itself.
            return _effect.gameObject.activeSelf;
        }

        string IUIElement.name => base.name;
        Transform IUIElement.transform => base.transform;
    }
}
