/*
 * Holds one model's portrait camera settings. ToCamera copies the lens, transform, HDR, MSAA and
 * clear settings onto a camera. size and viewPort are read by SpaceUtils instead, to fit the model
 * into the portrait rect.
 */
using UnityEngine;

namespace game.ui
{
    
    public abstract class PortraitSetting_Dll : MonoBehaviour
    {
        /// <summary>
        /// Design-space rectangle that frames the model. The default is 300 by 400 centred on the
        /// origin, which gives SpaceUtils.Crop a projection offset of zero.
        /// </summary>
        public Rect size = new Rect(-150, -200, 300, 400);

        public Vector3 position = Vector3.zero;
        public Quaternion rotate = Quaternion.identity;
        public Vector2 viewPort = new Vector2(1280f, 720f);
        public float fieldOfView = 45;
        public float farClipPlane = 2000f;
        public float nearClipPlane = 0.01f;
        public float orthographicSize = 5;
        public bool orthographic;
        public bool allowHDR = false;
        public bool allowMSAA = false;
        public CameraClearFlags clearFlags = CameraClearFlags.SolidColor;
        public Color backgroundColor = new Color(0,0,0,0);

        public void ToCamera(Camera cam)
        {
            cam.fieldOfView = fieldOfView;
            cam.farClipPlane = farClipPlane;
            cam.nearClipPlane = nearClipPlane;
            cam.transform.localPosition = position;
            cam.transform.localRotation = rotate;
            cam.orthographic = orthographic;
            cam.orthographicSize = orthographicSize;
            cam.allowHDR = allowHDR;
            cam.allowMSAA = allowMSAA;
            cam.clearFlags = clearFlags;
            cam.backgroundColor = backgroundColor;
        }
    }
}
