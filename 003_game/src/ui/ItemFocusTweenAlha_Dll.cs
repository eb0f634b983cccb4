/*
 * Fades a graphic's alpha to fully opaque when selected and fully transparent when deselected,
 * over a set duration that ignores time scale.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace game.ui {
    public abstract class ItemFocusTweenAlha_Dll : UIBehaviour, IFocusEffect {
        public Graphic graphic;

        public void OnSelect(bool val) {
            if (!graphic) return;
            graphic.CrossFadeAlpha(val ? 1 : 0.0f, duration, true);
        }

        public float duration = 0.1f;
    }
}
