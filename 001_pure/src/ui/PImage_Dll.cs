using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Image whose mesh can be forced to rebuild every frame (for animated materials).
    /// </summary>
    public abstract class PImage_Dll : Image, IImage
    {
        public bool forceRebuild;

        protected virtual void LateUpdate()
        {
            if (forceRebuild)
                SetVerticesDirty();
        }
    }
}
