/*
 * Supplies the projection for a portrait render space. With a camera setting, it builds an
 * orthographic or a perspective matrix, scales it by the setting's viewport height and shifts it
 * by the setting's size center. Without one, it sets the aspect from the texture and applies no
 * offset.
 */
using pure.ui;
using UnityEngine;
using pure.utils.memory;
using pure.utils.debug;
using pure.utils.mathTools;

namespace game.ui
{
    [RequireComponent(typeof(PImage_Dll))]
    public abstract class RTPortraitSpace_Dll : RTSpaceCore
    {
        #region projection

        protected override void UpdateCameraProjection()
        {
            if (!renderCamera) return;
            if (!renderTexture) return;
            if (cameraSetting)
            {
                cameraSetting.ToCamera(renderCamera);
                var r = rectTransform.rect;
                var s = cameraSetting.size;
                var w = r.width;
                var h = r.height;
                Matrix4x4 m = default;
                float t;
                if (cameraSetting.orthographic)
                {
                    // Height becomes twice orthographicSize and width keeps the rect aspect: a
                    // 200x100 rect with size 5 gives 20x10.
                    float szaspect = w / h;
                    h = 2 * cameraSetting.orthographicSize;
                    w = szaspect * h;
                    m = Perspective_LH.Orth(w, h, cameraSetting.nearClipPlane, cameraSetting.farClipPlane);
                    t = cameraSetting.viewPort.y / s.height;
                }
                else
                {
                    Perspective_LH.ViewLH(cameraSetting.fieldOfView, w / h,
                        cameraSetting.nearClipPlane, cameraSetting.farClipPlane, out m);
                    t = cameraSetting.viewPort.y / s.height;
                }

                Vector2 c;
                // Indices 0 and 5 are the x and y scale and are multiplied by t. Indices 8 and 9
                // are the x and y entries of the third column, which receive the center normalized
                // by the size and doubled.
                m[0] *= t;
                m[5] *= t;
                c = s.center;
                c.x = c.x / s.width * 2;
                c.y = c.y / s.height * 2;
                m[8] += c.x;
                m[9] += c.y;
                renderCamera.projectionMatrix = m;
            }
            else
            {
                renderCamera.aspect = renderTexture.width / (float)renderTexture.height;
                Perspective_LH.Offset(renderCamera, Vector2.zero);
            }
        }

        #endregion
    }
}
