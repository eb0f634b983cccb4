/*
 * Checks that a camera setting registers as the scene camera and follows a moving target. Target
 * is a bare IMovable whose position is set directly and serves as the follow target.
 */
using game.cam;
using game.manager;
using game.physic;
using pure.physic;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class CameraTests
{
    /// <summary>
    /// Only position carries behaviour: MoveTo sets it and localPosition mirrors it, while aoi and
    /// navScene are null.
    /// </summary>
    internal class Target : IMovable
    {
        public Vector3 position { get; set; }
        public Vector3 localPosition => position;
        public float radius { get; set; }
        public float height { get; set; }
        public float speed { get; set; }
        public IAoiBlock aoiblock { get; set; }
        public IAoi aoi => null;
        public PhysicStatus physicStatus { get; set; }
        public Movement movement { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 preferVelocity { get; set; }
        public float maxSpeed { get; set; }
        public int triangle { get; set; }
        public short navLayer { get; set; }
        public IPhysicScene navScene => null;
        public RvoData rvo { get; set; }
        public void MoveTo(Vector3 coords) { position = coords; }
        public float DistanceTo(IMovable tgt) { return Vector3.Distance(position, tgt.position); }
    }

    [Fact]
    public void Camera_setting_becomes_the_scene_camera_and_follows_its_target()
    {
        Engine.Start();
        var setting = World.Camera();
        var go = setting.gameObject;
        Assert.Same(setting, SceneCenter.camCtrl);
        SceneCenter.camCtrl.viewMode = CameraViewMode.BIRD;
        var target = new Target { position = new Vector3(10, 0, 20) };
        SceneCenter.followTarget = target;
        SceneCenter.Update();
        // In BIRD view, a target at (10, 0, 20) puts the camera at (10, 7, 10), which is 7 up and
        // 10 back along z.
        Assert.Equal(new Vector3(10, 7, 10), go.transform.position);
        target.MoveTo(new Vector3(30, 0, 20));
        // After the move to x 30 the camera catches up over several frames, and the wait ends once
        // it passes x 29.
        Assert.True(Engine.FramesUntil(() => { SceneCenter.Update(); return go.transform.position.x > 29; }));
        SceneCenter.followTarget = null;
        Object.DestroyImmediate(go);
        // Destroying the camera object must clear camCtrl.
        Assert.Null(SceneCenter.camCtrl);
    }
}
