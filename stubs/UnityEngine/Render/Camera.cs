// Stand-in for the Unity engine: Camera (projection data and view matrix)
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera current { get; internal set; }

        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20;
                m.m21 = -m.m21;
                m.m22 = -m.m22;
                m.m23 = -m.m23;
                return m;
            }
        }

        internal void ScreenRay(Vector2 screen, out Vector3 origin, out Vector3 direction)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var d = new Vector3((screen.x / Screen.width * 2f - 1f) * h * aspect, (screen.y / Screen.height * 2f - 1f) * h, 1f);
            origin = transform.position;
            direction = transform.rotation * d;
        }
    }
}
