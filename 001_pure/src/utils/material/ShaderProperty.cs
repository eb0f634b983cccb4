using UnityEngine;

namespace pure.utils.material
{
    public static class ShaderProperty
    {
        public static readonly int MainTex = Shader.PropertyToID("_MainTex");
        public static readonly int AlphaTex = Shader.PropertyToID("_AlphaTex");
        public static readonly int Source = Shader.PropertyToID("_SrcBlend");
        public static readonly int Dest = Shader.PropertyToID("_DstBlend");
    }
}
