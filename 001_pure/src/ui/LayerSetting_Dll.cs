using UnityEngine;

namespace pure.ui
{
    /// <summary>
    /// The canvases of the UI layer groups; the UI audio source sits on the same object.
    /// </summary>
    public abstract class LayerSetting_Dll : MonoBehaviour
    {
        public Canvas[] canvas = new Canvas[0];
    }
}
