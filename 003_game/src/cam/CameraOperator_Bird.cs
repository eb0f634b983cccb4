/*
 * Places a bird's-eye camera at the entity plus the configured offset, turned by the camera's
 * current yaw, and takes the view orientation from the offset direction alone.
 */
using game.ai.entity;
using pure.utils.mathTools;
using UnityEngine;

namespace game.cam
{
    public class CameraOperator_Bird : ICameraOperator
    {
        Vector3 ICameraOperator.CalcPosition(IModelEntity entity, CameraCalcArgs arg)
        {
            Vector3 e = arg.camRotate.eulerAngles;
            // Zeroing pitch and roll keeps only the yaw, so the offset swings around the entity
            // horizontally and never tilts.
            e.x = e.z = 0;
            Quaternion rot = Quaternion.Euler(e);
            return entity.position + rot * arg.offset;
        }

        float ICameraOperator.CalcOrientation(IModelEntity entity, CameraCalcArgs arg)
        {
            return VectorMath.CalcOrientation(arg.offset.normalized);
        }
    }
}
