/*
 * Starts the nav library, forces five garbage collections with pending finalizers, then builds a
 * Navigator and expects its nav scene to report no error.
 */
using Xunit;

[Collection("engine")]
public class NavLoggerTests
{
    [Fact]
    public void Default_nav_logger_outlives_a_collection_and_still_logs_a_new_scene()
    {
        pure.physic.NavDll.Start();
        for (var i = 0; i < 5; i++) { System.GC.Collect(); System.GC.WaitForPendingFinalizers(); }
        var go = new UnityEngine.GameObject("n");
        go.SetActive(false);
        var n = go.AddComponent<mono.physic.Navigator>();
        go.SetActive(true);
        Assert.False(n.navScene.error);
        UnityEngine.Object.DestroyImmediate(go);
    }
}
