/*
 * Holds camera tuning values as an abstract ScriptableObject asset: view offsets for follow,
 * third-person and first-person modes, a layer value, field of view, clip planes, third-person
 * distance limits, pitch and yaw limits, and two elasticity factors. Nothing in this file reads
 * them.
 */
using pure.assetdb;
using pure.refactor;
using UnityEngine;
using UnityEngine.Serialization;

namespace game.cam
{
    public abstract class CameraData_Dll : ScriptableObject
    {
        public Vector3 offset = new Vector3(0, 2);
        public Vector3 backward = new Vector3(0, 5, -10);
        public Vector3 fpsOffset;

        [LayerType]
        public int ignoreLayers;
        public float fov = 39;

        public float nearClipPlane = 0.01f;
        public float farClipPlane = 1000f;

        public float elaticity = 0.5f;

        public float tpsMaxDistance = 7;
        public float tpsMinDistance = 1;
        [FormerlySerializedAs("offset")]
        public Vector3 tpsOffset = new Vector3(0, 1, 0);
        public Vector2 pitchLimit = new Vector2(-120, 120);
        public Vector2 yawLimit = new Vector2(-360, 360);
        [Range(0, 1)]
        public float restoreElaticity = 0.1f;
    }
}
