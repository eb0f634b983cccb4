/*
 * Minimal UI element contract exposing a name and a Transform.
 */
using UnityEngine;

namespace pure.ui {
    public interface IUIElement {
        string    name      { get; }
        Transform transform { get; }
    }
}
