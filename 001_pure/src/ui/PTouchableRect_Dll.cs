using UnityEngine.UI;

namespace pure.ui
{
    /// <summary>
    /// Invisible graphic over its rect that only catches raycasts.
    /// </summary>
    public abstract class PTouchableRect_Dll : Graphic
    {
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
