/*
 * Static helpers that fill Unity Matrix4x4 projection matrices through the single-index indexer,
 * where index = row + column × 4. ViewLH builds the base perspective matrix, and SetNearFar
 * rewrites only its depth terms. Offset adds a lens shift on top of ViewLH, while OffCenter
 * derives such a shift and a zoom from viewport, canvas and scissor rectangles. Orth builds an
 * orthographic matrix on its own, and the Camera overload of Offset is the only method that writes
 * to a camera.
 */
using pure.utils.mathTools;
using UnityEngine;

namespace pure.utils.mathTools
{
    public static class Perspective_LH
    {
        /// <summary>
        /// 修改投影矩阵视野，使其输出左手的Z轴
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="aspect"></param>
        /// <param name="near"></param>
        /// <param name="far"></param>
        public static void ViewLH(float fov, float aspect, float near, float far, out Matrix4x4 perspect)
        {
            // f is the cotangent of half the vertical fov: fov 90 gives f=1, and aspect 2 then
            // gives x=0.5, halving the horizontal scale for a wide view.
            float f = 1.0f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            float x = f / aspect;

            perspect = Matrix4x4.identity;
            perspect[0] = x;
            perspect[5] = f;

            // Indices 10 and 14 are m22 and m23, which map depth; near 1 and far 3 make them -2
            // and -3.
            perspect[10] = (far + near) / (near - far);
            // m32 = -1 makes w equal -z for the perspective divide.
            perspect[11] = -1.0f;
            perspect[14] = near * far / (near - far) * 2.0f;
            perspect[15] = 0.0f;
        }

        /// <summary>
        /// Expects a matrix laid out by ViewLH, since only m22 and m23 are replaced and every other
        /// element is kept.
        /// </summary>
        public static void SetNearFar(ref Matrix4x4 perspect, float near, float far)
        {
            perspect[10] = (far + near) / (near - far);

            perspect[14] = near * far / (near - far) * 2.0f;
        }

        /// <summary>
        /// 偏移视角，可以用来设置裁剪区域
        /// </summary>
        /// <param name="fov"></param>
        /// <param name="aspect"></param>
        /// <param name="near"></param>
        /// <param name="far"></param>
        /// <param name="offset"></param>
        public static void Offset(float fov, float aspect, float near, float far, Vector2 offset,
            out Matrix4x4 perspect)
        {
            ViewLH(fov, aspect, near, far, out perspect);
            // Indices 8 and 9 are m02 and m12, so x and y gain offset × z; after the divide by w =
            // -z the image shifts by a constant -offset in clip space.
            perspect[8] = offset.x;
            perspect[9] = offset.y;
        }

        public static void Offset(Camera cam, Vector2 offset)
        {
            Matrix4x4 perspect;
            Offset(cam.fieldOfView, cam.aspect, cam.nearClipPlane, cam.farClipPlane, offset, out perspect);
            // Once projectionMatrix is assigned, the camera stops rebuilding it from its own fov
            // and clip planes.
            cam.projectionMatrix = perspect;
        }

        /// <summary>
        /// 正交投影矩阵
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="zNear"></param>
        /// <param name="zFar"></param>
        /// <returns></returns>
        public static Matrix4x4 Orth(float width, float height, float zNear, float zFar)
        {
            Matrix4x4 projMatrix = Matrix4x4.identity;

            // Width 10 gives 0.2, mapping x from -5..5 onto -1..1.
            projMatrix[0] = 2.0f / width;
            projMatrix[5] = 2.0f / height;
            projMatrix[10] = -2.0f / (zFar - zNear);
            projMatrix[14] = (zFar + zNear) / (zNear - zFar);
            projMatrix[15] = 1.0f;
            return projMatrix;
        }


        public static void OffCenter(float fov, Rect viewport, float near, float far, Rect canvas, Rect scissor,
            out Matrix4x4 matrix)
        {
            float viewportW = viewport.width;
            float viewportH = viewport.height;
            ViewLH(fov, viewportW / viewportH, near, far, out matrix);


            var offset = Vector2.zero;


            // Zoom factor from scissor height to viewport height, applied to both axes so the
            // aspect is kept: a 50-high scissor in a 100-high viewport halves both scales.
            float ratio = scissor.height / viewportH;

            matrix[0] *= ratio;
            matrix[5] *= ratio;


            // Half the viewport's displacement from the canvas origin; it is subtracted together
            // with the viewport origin to make the scissor viewport-relative.
            offset.x = (viewport.x - canvas.x) * 0.5F;
            offset.y = (viewport.y - canvas.y) * 0.5F;

            Rect newScissor = scissor;
            newScissor.x -= viewport.x + offset.x;
            newScissor.y -= viewport.y + offset.y;

            // Lens shift from the scissor's relative size and position: viewport (0,0,100,100),
            // canvas at the origin and scissor (0,0,50,50) give 1 - 0.5 - 0 = 0.5 here, and
            // likewise 0.5 for m12.
            matrix[8] = 1F - newScissor.width / viewportW - newScissor.x / viewportW * 2F;
            matrix[9] = 1F - newScissor.height / viewportH - newScissor.y / viewportH * 2F;
        }
    }
}
