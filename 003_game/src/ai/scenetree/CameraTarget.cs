/*
 * A bare movable point for the camera to follow during a scripted sequence. Constructing it
 * registers it as the camera controller's follower, MoveTo sets its position, and Dispose
 * unregisters it.
 */
using game.cam;
using game.manager;
using game.physic;
using pure.physic;
using UnityEngine;

namespace game.ai.scenetree
{
    public class CameraTarget : IMovable
    {
        private ICameraControl _ctrl;

        /// <summary>
        /// If SceneCenter has no camera controller at construction, the point is never registered
        /// and Dispose does nothing.
        /// </summary>
        public CameraTarget()
        {
            _ctrl = SceneCenter.camCtrl;
            if (_ctrl != null)
            {
                _ctrl.AssignFollower(this);
            }
        }

        public Vector3 position { get; private set; }
        public Vector3 localPosition { get; private set; }
        public float radius { get; set; }
        public float height { get; set; }

        /// <summary>
        /// Sets the world and local position to the same coordinates.
        /// </summary>
        public void MoveTo(Vector3 coords)
        {
            position = coords;
            localPosition = coords;
        }

        public float speed { get; set; }
        public IAoiBlock aoiblock { get; set; }
        public IAoi aoi => null;
        public PhysicStatus physicStatus { get; set; }
        public Movement movement { get; set; }

        public float DistanceTo(IMovable tgt)
        {
            return (tgt.position - position).magnitude;
        }

        public Vector3 velocity { get; set; }
        public Vector3 preferVelocity { get; set; }
        public float maxSpeed { get; set; }
        public int triangle { get; set; }
        public short navLayer { get; set; }
        /// <summary>
        /// The nav scene is null, so DestinyLocation never snaps this point onto a surface.
        /// </summary>
        public IPhysicScene navScene => null;
        public RvoData rvo { get; set; }

        /// <summary>
        /// Detaches the point from the camera. SceneAct_CamRelease calls this when it clears
        /// input.cameraTarget.
        /// </summary>
        public void Dispose()
        {
            if (_ctrl != null)
            {
                _ctrl.RemoveFollower(this);
            }
        }
    }
}
