// Stand-in for the Unity engine: Camera (projection data, view/projection matrices and point conversions; renders nothing)
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();
        Matrix4x4? m_Projection;
        float? m_Aspect;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public static Camera current { get; internal set; }

        public static Camera main
        {
            get
            {
                foreach (var c in s_All)
                    if (c && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        public Camera()
        {
            s_All.Add(this);
        }

        public float fieldOfView { get; set; } = 60f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public DepthTextureMode depthTextureMode { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; } = true;
        public RenderTexture targetTexture { get; set; }
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public float aspect
        {
            get { return m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }

        public Rect rect
        {
            get { return m_Rect; }
            set { m_Rect = value; }
        }

        public int pixelWidth
        {
            get { return (int)((targetTexture ? targetTexture.width : Screen.width) * m_Rect.width); }
        }

        public int pixelHeight
        {
            get { return (int)((targetTexture ? targetTexture.height : Screen.height) * m_Rect.height); }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue)
                    return m_Projection.Value;
                float n = nearClipPlane, f = farClipPlane, a = aspect;
                var m = new Matrix4x4();
                if (orthographic)
                {
                    float h = orthographicSize;
                    m.m00 = 1f / (h * a);
                    m.m11 = 1f / h;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                }
                else
                {
                    float t = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = t / a;
                    m.m11 = t;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
            set { m_Projection = value; }
        }

        Matrix4x4? m_WorldToCamera;

        public Matrix4x4 worldToCameraMatrix
        {
            set { m_WorldToCamera = value; }
            get
            {
                if (m_WorldToCamera.HasValue)
                    return m_WorldToCamera.Value;
                var m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = worldToCameraMatrix.MultiplyPoint(position);
            var p = projectionMatrix;
            float x = p.m00 * c.x + p.m01 * c.y + p.m02 * c.z + p.m03;
            float y = p.m10 * c.x + p.m11 * c.y + p.m12 * c.z + p.m13;
            float w = p.m30 * c.x + p.m31 * c.y + p.m32 * c.z + p.m33;
            if (w == 0f)
                w = 1f;
            return new Vector3((x / w + 1f) * 0.5f, (y / w + 1f) * 0.5f, -c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3((m_Rect.x + v.x * m_Rect.width) * (pixelWidth / Mathf.Max(m_Rect.width, 1e-6f)), (m_Rect.y + v.y * m_Rect.height) * (pixelHeight / Mathf.Max(m_Rect.height, 1e-6f)), v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // Unprojected in camera space first: inverting the combined matrix loses the ray to
            // float rounding.
            var inv = projectionMatrix.inverse;
            var toWorld = worldToCameraMatrix.inverse;
            float z = position.z;
            var near = toWorld.MultiplyPoint(Unproject(inv, position.x * 2f - 1f, position.y * 2f - 1f, -1f));
            var far = toWorld.MultiplyPoint(Unproject(inv, position.x * 2f - 1f, position.y * 2f - 1f, 1f));
            var dir = far - near;
            var fwd = transform.forward;
            float along = Vector3.Dot(dir, fwd);
            float start = Vector3.Dot(near - transform.position, fwd);
            return along == 0f ? near : near + dir * ((z - start) / along);
        }

        static Vector3 Unproject(Matrix4x4 m, float x, float y, float z)
        {
            float w = m.m30 * x + m.m31 * y + m.m32 * z + m.m33;
            return new Vector3(m.m00 * x + m.m01 * y + m.m02 * z + m.m03, m.m10 * x + m.m11 * y + m.m12 * z + m.m13, m.m20 * x + m.m21 * y + m.m22 * z + m.m23) / w;
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The pixel position is divided by pixelWidth and pixelHeight without subtracting the
            // rect's offset. For a camera whose rect does not start at 0,0 the ray therefore
            // differs from Unity's, which measures from the camera's pixel rect.
            var v = new Vector3(pos.x / pixelWidth, pos.y / pixelHeight, 0f);
            var a = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            var b = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
            return new Ray(a, b - a);
        }

        internal void ScreenRay(Vector2 screen, out Vector3 origin, out Vector3 direction)
        {
            var ray = ScreenPointToRay(screen);
            origin = ray.origin;
            direction = ray.direction;
        }

        /// <summary>
        /// These draw nothing and ignore their arguments, whereas in Unity they render the camera,
        /// set its replacement shader or change its command buffers.
        /// </summary>
        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { }

        /// <summary>
        /// Only these settings and the transform are copied. Unlike Unity, targetTexture,
        /// depthTextureMode, allowHDR and allowMSAA are not taken from the other camera.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            depth = other.depth;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            m_Rect = other.m_Rect;
            m_Projection = other.m_Projection;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        internal override void DestroyNow()
        {
            s_All.Remove(this);
            base.DestroyNow();
        }
    }
}
