/*
 * Creates pooled one-second tweens on a material's main colour or on its alpha alone. Start and
 * end both equal the current value, so the caller must change one before anything visibly moves.
 */
using pure.utils.tween;
using UnityEngine;

namespace pure.utils.tween.extension
{
    public static class TweenMaterialExtensions
    {
        public static TweenLite<float> TweenAlpha(this Material mat)
        {
            void Do(float o)
            {
                // Reads the colour on every step, so RGB changes made elsewhere in the meantime
                // are kept and only alpha is overwritten.
                var col = mat.color;
                col.a = o;
                mat.color = col;
            }

            return TweenLite<float>.Obtain()
                .SetStartValue(mat.color.a)
                .SetEndValue(mat.color.a)
                .SetDuration(1.0f)
                .OnExecute(Do);
        }

        public static TweenLite<Color> TweenColor(this Material mat)
        {
            return TweenLite<Color>.Obtain()
                .SetStartValue(mat.color)
                .SetEndValue(mat.color)
                .SetDuration(1.0f)
                .OnExecute(col => { mat.color = col; });
        }
    }
}
