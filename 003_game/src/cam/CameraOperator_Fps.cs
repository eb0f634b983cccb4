/*
 * Places a first-person camera at the offset turned by the entity's own rotation and reuses the
 * entity's orientation as the camera's.
 */
using game.ai.entity;
using pure.utils.mathTools;
using UnityEngine;

namespace game.cam
{
    public class CameraOperator_Fps : ICameraOperator
    {
        Vector3 ICameraOperator.CalcPosition(IModelEntity entity, CameraCalcArgs arg)
        {
            return entity.rotate * arg.offset + entity.position;
        }

        float ICameraOperator.CalcOrientation(IModelEntity entity, CameraCalcArgs args)
        {
            return entity.orientation;
        }
    }
}
