/*
 * Camera contracts. CameraOrbit carries the yaw and pitch deltas passed to Rotate, and
 * ICameraViewportModifier exposes an offset that is registered through Add and Remove.
 * ICameraControl covers following movables, locking, rotation, shake, and conversion between world
 * positions and map coordinates, with scales that depend on MapSize.
 */
using game.physic;
using game.ui;
using UnityEngine;

namespace game.cam
{
    public struct CameraOrbit
    {
        public float deltaYaw;
        public float deltaPitch;
    }

    public interface ICameraViewportModifier
    {
        Vector2 offset { get; }
    }

    public interface ICameraControl
    {
        Vector3 position { get; }
        Quaternion rotation { get; }
        Transform transform { get; }
        Vector3 focusPosition { get; }
        Vector3 surface { get; }
        CameraViewMode viewMode { get; set; }
        IMovable currentTarget { get; }
        bool isLocked { get; }
        float elaticity { get; set; }
        float rawOrthsize { get; set; }
        CameraShaker shaker { get; }
        /// <summary>
        /// Two overloads: one follows an IMovable target, the other goes to a fixed world position.
        /// </summary>
        void MoveTo(IMovable t);
        void MoveTo(Vector3 pos);
        void UpdateFollow();
        void Rotate(CameraOrbit rot);
        void ResetRotate();
        void AssignFollower(IMovable locker);
        void RemoveFollower(IMovable locker);
        void Add(ICameraViewportModifier m);
        void Remove(ICameraViewportModifier m);
        Vector2 World2Map(Vector3 pos);
        Vector3 Map2World(Vector2 pos);
        Sprite GetMap();
        float GetImageScale(MapSize type);
        float GetCoordiatorScale(MapSize type);
    }
}
