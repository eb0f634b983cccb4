// Stand-in for the TMPro text library: font/text asset, text and input field types (data holders)
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject
    {
    }

    public class TMP_FontAsset : TMP_Asset
    {
    }

    public abstract class TMP_Text : MaskableGraphic
    {
    }

    public class TMP_InputField : Selectable
    {
    }
}
