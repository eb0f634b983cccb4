/*
 * Does the same gray swap for the PText_Dll found in children. SetValue stores the flag and
 * dirties the text's material, and GetModifiedMaterial returns a shader-swapped copy while the
 * flag is false.
 */
using game.ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dl.UI
{
    public class GrayText : GrayComponent
    {
        public Material grayMaterial;
        private bool m_isNotGray = true;

        private PText_Dll m_pTextDll;
        private Material m_greyMaterial;

        public override void SetValue(bool val)
        {
            m_pTextDll = gameObject.GetComponentInChildren<PText_Dll>();
            m_isNotGray = val;
            m_pTextDll.SetMaterialDirty();
        }

        public override bool GetValue()
        {
            return m_isNotGray;
        }

        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            if (m_pTextDll == null)
                return baseMaterial;
            if (m_greyMaterial != null)
                Destroy(m_greyMaterial);
            // A new copy is made on every call, even when the base material is returned, and the
            // previous copy is destroyed first.
            var grey = new Material(baseMaterial);
            m_greyMaterial = grey;
            grey.shader = grayMaterial.shader;
            baseMaterial = GetValue() ? baseMaterial : grey;
            return baseMaterial;
        }
    }
}
