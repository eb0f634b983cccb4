// Stand-in for the Unity engine: MaskableGraphic, Mask, MaskUtilities and StencilMaterial (stencil values on materials, no drawing)
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace UnityEngine.UI
{
    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public abstract class MaskableGraphic : Graphic, IMaterialModifier
    {
        [SerializeField] bool m_Maskable = true;
        protected bool m_ShouldRecalculateStencil = true;
        protected Material m_MaskMaterial;
        protected int m_StencilValue;

        public bool maskable
        {
            get { return m_Maskable; }
            set
            {
                if (m_Maskable == value)
                    return;
                m_Maskable = value;
                m_ShouldRecalculateStencil = true;
                SetMaterialDirty();
            }
        }

        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            if (m_ShouldRecalculateStencil)
            {
                m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, MaskUtilities.FindRootSortOverrideCanvas(transform)) : 0;
                m_ShouldRecalculateStencil = false;
            }
            if (m_StencilValue <= 0)
                return baseMaterial;
            var mat = StencilMaterial.Add(baseMaterial, (1 << m_StencilValue) - 1, StencilOp.Keep, CompareFunction.Equal, ColorWriteMask.All, (1 << m_StencilValue) - 1, 0);
            StencilMaterial.Remove(m_MaskMaterial);
            m_MaskMaterial = mat;
            return m_MaskMaterial;
        }

        protected override void OnEnable()
        {
            m_ShouldRecalculateStencil = true;
            base.OnEnable();
        }
    }

    public class Mask : UIBehaviour
    {
    }

    public class MaskUtilities
    {
        /// <summary>
        /// Returns the outermost Canvas on the parent chain, while Unity stops at the nearest
        /// active canvas that overrides sorting.
        /// </summary>
        public static Transform FindRootSortOverrideCanvas(Transform start)
        {
            Transform root = null;
            for (var t = start; t != null; t = t.parent)
                if (t.GetComponent<Canvas>())
                    root = t;
            return root;
        }

        public static int GetStencilDepth(Transform transform, Transform stopAfter)
        {
            int depth = 0;
            if (transform == stopAfter)
                return depth;
            for (var t = transform.parent; t != null; t = t.parent)
            {
                var mask = t.GetComponent<Mask>();
                if (mask && mask.IsActive())
                    depth++;
                if (t == stopAfter)
                    break;
            }
            return depth;
        }
    }

    public static class StencilMaterial
    {
        /// <summary>
        /// Makes a new material on every call with no check for stencil shader properties; Unity
        /// shares one material per setting and counts references.
        /// </summary>
        public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask, int readMask, int writeMask)
        {
            if (!baseMat)
                return null;
            var mat = new Material(baseMat) { name = "Stencil Id:" + stencilID + ", " + baseMat.name };
            mat.SetInt("_Stencil", stencilID);
            mat.SetInt("_StencilOp", (int)operation);
            mat.SetInt("_StencilComp", (int)compareFunction);
            mat.SetInt("_StencilReadMask", readMask);
            mat.SetInt("_StencilWriteMask", writeMask);
            mat.SetInt("_ColorMask", (int)colorWriteMask);
            return mat;
        }

        /// <summary>
        /// Destroys at once, where Unity only lowers the count and destroys on the last release.
        /// </summary>
        public static void Remove(Material customMat)
        {
            if (customMat)
                Object.DestroyImmediate(customMat);
        }
    }
}
