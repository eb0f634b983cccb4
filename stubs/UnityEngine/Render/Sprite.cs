// Stand-in for the Unity engine: Sprite, Sprites.DataUtility and U2D.SpriteAtlas
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Texture2D associatedAlphaSplitTexture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // textureRect is set equal to rect and border stays zero, so there is no trimming or
            // slicing; Unity's Create also has overloads that take a border.
            return new Sprite { texture = texture, rect = rect, textureRect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            var t = sprite.texture;
            var r = sprite.textureRect;
            return new Vector4(r.x / t.width, r.y / t.height, r.xMax / t.width, r.yMax / t.height);
        }

        public static Vector4 GetInnerUV(Sprite sprite)
        {
            var t = sprite.texture;
            var r = sprite.textureRect;
            var b = sprite.border;
            return new Vector4((r.x + b.x) / t.width, (r.y + b.y) / t.height, (r.xMax - b.z) / t.width, (r.yMax - b.w) / t.height);
        }

        public static Vector4 GetPadding(Sprite sprite)
        {
            return new Vector4(0f, 0f, sprite.rect.width - sprite.textureRect.width, sprite.rect.height - sprite.textureRect.height);
        }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
    }
}
