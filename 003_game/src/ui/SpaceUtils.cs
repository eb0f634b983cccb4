/*
 * Builds custom projection matrices that draw a portrait model into the screen area of a UI rect.
 * Crop sets the camera's viewport and projection without calling ToCamera. Scale calls ToCamera
 * with the PortraitSetting_Dll first and then replaces the projection.
 */
using pure.ui;
using pure.utils.mathTools;
using UnityEngine;

namespace game.ui
{
    
    internal static class SpaceUtils
    {
        internal static void Crop(Camera camera, RectTransform ui, Vector2 pixelSize, PortraitSetting_Dll data, bool autoscale)
        {
            Rect port = new Rect(0, 0, data.viewPort.x, data.viewPort.y);
            Rect view = new Rect(Vector2.zero, pixelSize);
            
            // render rect on the screen
            var suiRect = ui.CalcScreenArea();
            // Normalised viewport taken from the rect's screen area. For example, an area at (320,
            // 180) sized 640 by 360 on a 1280 by 720 view gives (0.25, 0.25, 0.5, 0.5).
            camera.rect = new Rect(
                suiRect.x / view.width,
                suiRect.y / view.height,
                suiRect.width / view.width,
                suiRect.height / view.height
            );
            
            // this will be 3d transform, not canvas scale
            Matrix4x4 m1 = default(Matrix4x4);

            // view matrix
            float height = suiRect.height;
            float width = suiRect.width;
            float near = data.nearClipPlane;
            float far = data.farClipPlane;
            float sui_screen_aspect = width / height;
            Perspective_LH.ViewLH(data.fieldOfView, sui_screen_aspect, near, far, out m1);

            // fit cube size
            var screen = data.size;
            float screen_width = screen.width;
            float screen_height = screen.height;
            // Zoom ratio of design height to on-screen height: a viewPort.y of 720 over a height
            // of 360 gives 2. With autoscale and a size height of 400, it becomes 2 × 360 / 400 =
            // 1.8, which equals 720 / 400.
            float change = port.height   / height;
            
            if (autoscale)
                change *= height / screen_height;
            
            m1.m00 *= change;
            m1.m11 *= change;
            
            //move to pos in design canvas
            m1.m02 = (data.size.x + screen_width * 0.5f) / screen_width * 2f;
            m1.m12 = -(data.size.y + screen_height * 0.5f) / screen_height * 2f;
            camera.projectionMatrix = m1;
        }

        internal static void Scale(Camera camera, RectTransform ui, PortraitSetting_Dll data)
        {
            data.ToCamera(camera);
            Rect port = new Rect(0, 0, data.viewPort.x, data.viewPort.y);

            // render rect on the screen
            Rect suiRect = ui.CalcScreenArea();
            var ext = suiRect;

            // this will be 3d transform, not canvas scale
            Matrix4x4 m1 = default(Matrix4x4);

            // view matrix
            float height = suiRect.height;
            float width = suiRect.width;
            float near = data.nearClipPlane;
            float far = data.farClipPlane;
            Perspective_LH.ViewLH((data.fieldOfView), width / height, near, far, out m1);
            float change = 1f * (port.height / height) * ((port.height / data.size.height));
            
            m1.m00 *= change;
            m1.m11 *= change;
            // ext is a copy of suiRect, so these lines make ext.x and ext.y zero while ext.width
            // still equals width. As a result, m02 and m12 both come out as 0.
            ext.x -= suiRect.x;
            ext.y -= suiRect.y;
            m1.m02 = 1 - ext.width / width - ext.x / width * 2f;
            m1.m12 = 1- ext.height / height - ext.y / height * 2f ;
            camera.projectionMatrix = m1;
        }
    }
}
