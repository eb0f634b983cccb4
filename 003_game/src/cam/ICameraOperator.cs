/*
 * Operators compute a camera position and an orientation angle for an entity, using CameraCalcArgs
 * that hold the camera's position, its rotation and an offset.
 */
using game.ai.entity;
using UnityEngine;

namespace game.cam
{
    public struct CameraCalcArgs
    {
        public Vector3 camPos;
        public Quaternion camRotate;
        public Vector3 offset;
    }

    public interface ICameraOperator
    {
        Vector3 CalcPosition(IModelEntity entity, CameraCalcArgs arg);
        float CalcOrientation(IModelEntity entity, CameraCalcArgs arg);
    }
}
