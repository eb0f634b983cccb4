using System;
using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// Frames of a sprite animation, shown in order at frameRate frames per second.
    /// </summary>
    public abstract class SpriteCollection_Dll : ScriptableObject
    {
        public int frameRate = 12;
        public SpriteInfo[] sprites = new SpriteInfo[0];
    }

    [Serializable]
    public class SpriteInfo
    {
        public Sprite sprite;
    }
}
