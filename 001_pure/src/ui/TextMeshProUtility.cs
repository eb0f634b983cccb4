/*
 * Static holders for TextMesh Pro font, asset, input field and text references. As static
 * reference fields, each is null until some code assigns it.
 */
using TMPro;
using UnityEngine;

namespace pure.ui
{
    public static class TextMeshProUtility
    {
        public static TMP_FontAsset useFontAsset;
        public static TMP_Asset useTextAsset;
        public static TMP_InputField useInput;
        public static TMP_Text useText;
    }
}
