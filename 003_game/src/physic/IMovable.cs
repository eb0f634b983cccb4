/*
 * Contract for a moving entity: position, size and speeds, links to its area index and navigation
 * scene, and steering data such as velocities and RVO state.
 */
using pure.physic;
using UnityEngine;

namespace game.physic
{
    public interface IMovable
    {
        Vector3 position { get; }
        Vector3 localPosition { get; }
        float radius { get; set; }
        float height { get; set; }
        float speed { get; set; }
        IAoiBlock aoiblock { get; set; }
        IAoi aoi { get; }
        PhysicStatus physicStatus { get; set; }
        Movement movement { get; set; }
        Vector3 velocity { get; set; }
        Vector3 preferVelocity { get; set; }
        float maxSpeed { get; set; }
        int triangle { get; set; }
        short navLayer { get; set; }
        IPhysicScene navScene { get; }
        RvoData rvo { get; set; }
        void MoveTo(Vector3 coords);
        float DistanceTo(IMovable tgt);
    }
}
