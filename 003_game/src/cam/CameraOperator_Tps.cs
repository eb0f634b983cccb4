/*
 * Places a third-person camera relative to the entity, facing along the flat line from the current
 * camera position to the entity, so the camera keeps its heading as the entity moves.
 */
using game.ai.entity;
using pure.utils.mathTools;
using UnityEngine;

namespace game.cam
{
    public class CameraOperator_Tps : ICameraOperator
    {
        Vector3 ICameraOperator.CalcPosition(IModelEntity entity, CameraCalcArgs args)
        {
            Vector3 e = entity.position - args.camPos;
            e.y = 0;
            // When the camera is directly above or on the entity, the flattened vector is zero and
            // gives LookRotation no direction, so world forward is used.
            if (e.magnitude == 0)
                e = Vector3.forward;
            Quaternion e1 = Quaternion.LookRotation(e.normalized, Vector3.up);
            return entity.position + e1 * args.offset;
        }

        float ICameraOperator.CalcOrientation(IModelEntity entity, CameraCalcArgs args)
        {
            return VectorMath.CalcOrientation(args.offset.normalized);
        }
    }
}
