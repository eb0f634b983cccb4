using System;
using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// One image too large for a single texture, cut into pieces. Each piece's rect is in pixels of
    /// the whole image, with y measured down from its top.
    /// </summary>
    public abstract class OversizeSprite_Dll : ScriptableObject
    {
        public Vector2 textureSize;
        public Sprite mainSprite;
        public Info[] sprites = new Info[0];

        [Serializable]
        public class Info
        {
            public Sprite sprite;
            public Rect rect;
        }
    }
}
