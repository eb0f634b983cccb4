// Stand-in for the Unity engine: Shader and Material (property data holders)
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();
        static readonly HashSet<string> s_Keywords = new HashSet<string>();

        public bool isSupported
        {
            get { return true; }
        }

        public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
        public static void SetGlobalColor(string name, Color value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(string name, float value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { s_Globals[nameID] = value; }

        /// <summary>
        /// Creates and caches a shader for any name, so this never returns null, unlike Unity,
        /// which returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var s))
                    s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id))
                    s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        static readonly int s_Color = Shader.PropertyToID("_Color");
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");
        readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            m_Props = new Dictionary<int, object>(source.m_Props);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return m_Props.TryGetValue(s_Color, out var c) ? (Color)c : Color.white; }
            set { m_Props[s_Color] = value; }
        }

        public Texture mainTexture
        {
            get { return m_Props.TryGetValue(s_MainTex, out var t) ? (Texture)t : null; }
            set { m_Props[s_MainTex] = value; }
        }

        public void SetInt(int nameID, int value) { m_Props[nameID] = value; }
        public void SetInt(string name, int value) { SetInt(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetColor(string name, Color value) { m_Props[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { m_Props[nameID] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Props[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Props[nameID] = value; }
        public void SetTexture(int nameID, Texture value) { m_Props[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public bool enableInstancing { get; set; }

        /// <summary>
        /// True only for properties that have been set on this material, unlike Unity, where it
        /// reports whether the material's shader declares the property.
        /// </summary>
        public bool HasProperty(int nameID) { return m_Props.ContainsKey(nameID); }
        public Color GetColor(int nameID) { return m_Props.TryGetValue(nameID, out var c) && c is Color col ? col : Color.clear; }
        public Texture GetTexture(int nameID) { return m_Props.TryGetValue(nameID, out var t) ? t as Texture : null; }
        public void SetShaderPassEnabled(string passName, bool enabled) { m_Props[Shader.PropertyToID("pass:" + passName)] = enabled; }
        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        /// <summary>
        /// Always returns true and activates nothing, unlike Unity, which readies the pass for
        /// immediate drawing and can return false when nothing should be drawn.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
