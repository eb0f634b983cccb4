/*
 * Checks that animator parameter hashes match NavDll.AnimHash, and that SteeringSeek asks for full
 * speed outside its slow radius and less inside it.
 */
using pure.physic;
using pure.utils.animation;
using UnityEngine;
using Xunit;

public class NavTests
{
    [Fact]
    public void Animator_hashes_come_from_the_native_hash()
    {
        Assert.Equal(AnimatorType.GetHash("isRunning"), AnimatorType.IsRunning);
        Assert.NotEqual(AnimatorType.IsRunning, AnimatorType.IsDead);
        Assert.Equal(NavDll.AnimHash("isDead"), AnimatorType.IsDead);
    }
}

public class SteeringTests
{
    class Agent : pure.steer.ISteerEntity
    {
        /// <summary>
        /// The agent sits at the origin moving at 1 along +x, so the expected forces are the
        /// desired velocity minus (1,0,0).
        /// </summary>
        public Vector3 position => Vector3.zero;
        public Vector3 velocity => new Vector3(1, 0, 0);
        public float maxSpeed => 10;
    }

    [Theory]
    [InlineData(10f, 9f)]
    [InlineData(2f, 4f)]
    public void Seek_wants_full_speed_outside_the_slow_radius_and_scales_inside(float target, float expected)
    {
        var seek = new pure.steer.SteeringSeek { entity = new Agent(), slow = 4 };
        var force = seek.Calc(new Vector3(target, 0, 0));
        Assert.Equal(expected, force.x, 4);
        Assert.Equal(0f, force.z, 4);
    }
}
