using System;
using UnityEngine;
using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Text look kept by a widget and written onto its text children.
    /// </summary>
    [Serializable]
    public class TextStyle
    {
        public Font font;
        public int fontSize = 14;
        public Color color = Color.white;
        public TextAnchor alignment = TextAnchor.MiddleCenter;

        public void Validate(Text text)
        {
            if (!text) return;
            if (font) text.font = font;
            text.fontSize = fontSize;
            text.color = color;
            text.alignment = alignment;
        }
    }
}
