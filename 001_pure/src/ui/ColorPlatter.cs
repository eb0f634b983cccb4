using UnityEngine;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Shared colour asset: a component that holds one takes its colour on Init.
    /// </summary>
    public class ColorPlatter : ScriptableObject
    {
        public Color color = Color.white;

        public void Init(Component comp)
        {
            var graphic = comp.GetComponent<Graphic>();
            if (graphic) graphic.color = color;
        }
    }
}
