/*
 * Grays an image by giving it a copy of its material that uses grayMaterial's shader while the
 * flag is false. SetValue stores the flag and marks the child IImage's material dirty, so the
 * graphic asks this modifier for its material again.
 */
using game.ui;
using pure.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dl.UI
{
    public class GrayImage : GrayComponent
    {
        public Material grayMaterial;
        private bool m_isNotGray = true;

        private IImage m_image;
        private Material m_grey;

        public override void SetValue(bool val)
        {
            m_image = gameObject.GetComponentInChildren<IImage>();
            m_isNotGray = val;
            m_image.SetMaterialDirty();
        }

        public override bool GetValue()
        {
            return m_isNotGray;
        }

        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            // Until SetValue has run there is no image reference, and the material is left
            // unchanged.
            if (m_image == null)
                return baseMaterial;
            // The previous copy is destroyed before each rebuild, so at most one gray copy is
            // kept.
            if (m_grey != null)
                Destroy(m_grey);
            m_grey = null;
            if (GetValue())
                return baseMaterial;
            var grey = new Material(baseMaterial);
            grey.shader = grayMaterial.shader;
            m_grey = grey;
            baseMaterial = GetValue() ? baseMaterial : grey;
            return baseMaterial;
        }
    }
}
