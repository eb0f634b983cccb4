/*
 * UI effect contract that can be played and reports whether it is playing.
 */
using UnityEngine;

namespace pure.ui {
    public interface IUIEffect {
        void Play();

        bool playing { get; }
    }
}
