/*
 * Per-prefab settings for a 3D icon: an optional axis object to rotate, whether rotation is
 * allowed, and a box whose mesh bounds, scaled by the box's local scale, are computed on enable
 * for autosizing.
 */
using UnityEngine;

namespace game.ui
{
    public abstract class Icon3DSetting_Dll: MonoBehaviour
    {
        public GameObject axis;
        public MeshFilter box;
        public bool rotable = true;

        public Bounds bounds { get; private set; }

        protected void OnEnable()
        {
            calc_bounds();
        }

        private void calc_bounds()
        {
            if (!box) { return; }
            Mesh m = box.sharedMesh;
            if (!m) { return; }
            Bounds b = m.bounds;
            Vector3 s = box.transform.localScale;

            Vector3 min = b.min;
            Vector3 max = b.max;
            // Scales min and max per axis: bounds (-1,-1,-1) to (1,2,1) with scale (2,2,2) become
            // (-2,-2,-2) to (2,4,2); the box's position and parent scale are not applied.
            for (int idx = 0; idx < 3; idx++)
            {
                min[idx] *= s[idx];
                max[idx] *= s[idx];
            }
            b.max = max;
            b.min = min;
            bounds = b;
        }
    }
}
