/*
 * Shows an EventArea_Dll's shape as a mesh with no shadows and moves the object along local z to
 * match the isometric camera tilt, which it reads from the nearest AreaRendererGroup_Dll.
 */
using game.cam;
using UnityEngine;

namespace game.mono.area
{
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public abstract class AreaRenderer_Dll : MonoBehaviour
    {
        public EventArea_Dll source;

        Mesh _mesh;
        MeshRenderer _renderer;
        MeshFilter _filter;

        protected void OnEnable()
        {
            if (!source)
                source = GetComponent<EventArea_Dll>();
            if (!_renderer)
            {
                _renderer = GetComponent<MeshRenderer>();
                _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                _renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                _renderer.receiveShadows = false;
            }

            if (!_filter)
                _filter = GetComponent<MeshFilter>();

            // The mesh is built once, in this object's local space at first enable, and reused on
            // later enables.
            if (!_mesh)
            {
                _mesh = source.GetMesh(transform.worldToLocalMatrix);
            }

            _filter.mesh = _mesh;

            IsoCamData_Dll data = GetComponentInParent<AreaRendererGroup_Dll>().data;
            var p = transform.localPosition;
            var n = new Vector3(0, data.height, data.distance).normalized;
            // n.y/n.z equals height/distance, so z = -y*distance/height; for example, height 10,
            // distance 20 and y 1 give z -2.
            p.z = -p.y / (n.y / n.z);
            transform.localPosition = p;
        }
    }
}
