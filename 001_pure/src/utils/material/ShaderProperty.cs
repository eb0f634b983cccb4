/*
 * Turns shader property names into Unity property ids once, when the class is first used, so
 * callers pass ints instead of strings. Beside the fixed ids it keeps a table from a stable FNV-1a
 * name hash to the property id. Numeric hashes can then be turned back into properties. Only names
 * passed to Register enter that table.
 */
using System.Collections.Generic;
using pure.utils.mathTools;
using UnityEngine;

namespace pure.utils.material
{
    public static class ShaderProperty
    {
        public static readonly int MainTex = Shader.PropertyToID("_MainTex");
        public static readonly int AlphaTex = Shader.PropertyToID("_AlphaTex");
        public static readonly int Source = Shader.PropertyToID("_SrcBlend");
        public static readonly int Dest = Shader.PropertyToID("_DstBlend");
        public static readonly int Color = Shader.PropertyToID("_Color");
        public static readonly int MouseColor = Shader.PropertyToID("_MouseColor");
        public static readonly int BuffColor = Shader.PropertyToID("_BuffColor");
        public static readonly int ForceColor = Shader.PropertyToID("_ForceColor");
        public static readonly int KForceColorOn = Shader.PropertyToID("_FORCECOLOR_ON");
        public static readonly int KDissolveOn = Shader.PropertyToID("_DISSOLVE_ON");
        public static readonly int RenderQueue = Shader.PropertyToID("_RenderQueue");
        public static readonly int Alpha = Shader.PropertyToID("_Alpha");
        public static readonly int TintColor = Shader.PropertyToID("_TintColor");
        public static readonly int BumpTex = Shader.PropertyToID("_BumpTex");
        public static readonly int NoiseTex = Shader.PropertyToID("_NoiseTex");
        public static readonly int ControlTex = Shader.PropertyToID("_ControlTex");
        public static readonly int IlluminTex = Shader.PropertyToID("_IlluminTex");
        public static readonly int MaskTex = Shader.PropertyToID("_MaskTex");
        public static readonly int CutThreshold = Shader.PropertyToID("_CutThreshold");
        public static readonly int ZTest = Shader.PropertyToID("_ZTest");
        public static readonly int Emission = Shader.PropertyToID("_Emission");
        public static readonly int Ratio = Shader.PropertyToID("_Ratio");
        public static readonly int RawBackgroundGrab = Shader.PropertyToID("_RawBackgroundGrab");
        public static readonly int DisperMask = Shader.PropertyToID("_DisperMask");
        public static readonly int DisperGradient = Shader.PropertyToID("_DisperGradient");
        public static readonly int DisperDistance = Shader.PropertyToID("_DisperDistance");
        public static readonly int DisperTile = Shader.PropertyToID("_DisperTile");
        public static readonly int HitCeoff = Shader.PropertyToID("_HitCeoff");

        // Properties the server may set by the hash of their name (GUID.GetHashCode).
        private static readonly Dictionary<int, int> s_hashes = new Dictionary<int, int>();
        public static readonly int DissolveThreshold = Register("_DissolveThreshold");
        /// <summary>
        /// A name hash, not a shader property id, and it is not added to the hash table here.
        /// </summary>
        public static readonly int KEY_VISIBLE = GUID.GetHashCode("_Visible");

        /// <summary>
        /// Returns the same id as Shader.PropertyToID and also records it under the name's hash.
        /// Registering a name twice just rewrites the same entry.
        /// </summary>
        public static int Register(string name)
        {
            var id = Shader.PropertyToID(name);
            s_hashes[GUID.GetHashCode(name)] = id;
            return id;
        }

        /// <summary>
        /// Gives -1 for a hash that was never registered.
        /// </summary>
        public static int HashToProperty(int hash)
        {
            return s_hashes.TryGetValue(hash, out var id) ? id : -1;
        }
    }
}
