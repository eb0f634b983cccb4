/*
 * Runs scene actions as single-node plots on a hero entity and checks that each action finishes,
 * and leaves the hero where expected, before the plot reports done. Each test prepares the shared
 * plot setup, makes a hero, and builds a plot whose node fields are given as name/value pairs. It
 * plays the plot on the hero and pumps frames until the plot is done. Objects a node refers to by
 * number, such as a path or another plot, are reached through an id collection built by Ids.
 * Cleanup runs before the asserts, so a failing assert still removes the hero and destroys the
 * test's objects.
 */
using System.Reflection;
using game.ai.entity;
using game.ai.firefx;
using game.ai.scenetree;
using game.manager;
using game.mono.data;
using mono.scene;
using pure.assetdb;
using pure.refactor.serialize;
using pure.utils.fileTools;
using pure.utils.polygen;
using pure.utils.tween;
using UnityEngine;
using Xunit;
using HashCode = pure.utils.mathTools.HashCode;

/// <summary>
/// Joining the "engine" collection keeps xUnit from running these tests in parallel with the other
/// tests that share the engine state.
/// </summary>
[Collection("engine")]
public class SceneActTests
{
    // The scene's id collection, as a loaded scene holds it, mapping each id to its object.
    static GameObject Ids(int id, Object obj)
    {
        var go = new GameObject("ids");
        var ids = go.AddComponent<InstanceIdCollection>();
        // InstancePair is a non-public type nested in InstanceIdCollection_Dll, so the one-element
        // pair array is created and filled by reflection.
        var pairType = typeof(pure.scene.InstanceIdCollection_Dll).GetNestedType("InstancePair", BindingFlags.NonPublic);
        var pairs = System.Array.CreateInstance(pairType, 1);
        pairs.SetValue(System.Activator.CreateInstance(pairType), 0);
        pairType.GetField("id").SetValue(pairs.GetValue(0), id);
        pairType.GetField("obj").SetValue(pairs.GetValue(0), obj);
        // The filled array goes straight into the private _list field, so the collection maps the
        // given id to obj.
        typeof(pure.scene.InstanceIdCollection_Dll).GetField("_list", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ids, pairs);
        return go;
    }

    /// <summary>
    /// Builds a two-vertex path that runs from head to tail, in that order.
    /// </summary>
    static PathWayPoint Path(Vector3 head, Vector3 tail)
    {
        var path = new GameObject("path").AddComponent<PathWayPoint>();
        path.paths.Add(new Vertex { x = head.x, y = head.y, z = head.z });
        path.paths.Add(new Vertex { x = tail.x, y = tail.y, z = tail.z });
        return path;
    }

    [Fact]
    public void Ping_pong_path_walks_both_passes_before_the_plot_goes_on()
    {
        PlotTests.Ready();
        var hero = PlotTests.Hero(6201);
        var path = Path(Vector3.zero, new Vector3(2, 0, 0));
        var ids = Ids(6201, path);
        // PingPong with two loops goes out to (2,0,0) and comes back, so the hero should end at
        // the origin it started from.
        var plot = PlotTests.Plot(621, tb => tb.Node(typeof(SceneAct_Path), new object[] {
            "path", 6201, "speed", 10f, "wrapMode", (int)TweenWrapMode.PingPong, "loops", 2, "interval", 0.1f }));
        plot.Play(hero);
        var done = PlotTests.Frames(() => plot.Done());
        // Cleanup comes before the asserts, so the hero and objects are gone even when an assert
        // fails.
        EntityManager.Remove(hero);
        Object.DestroyImmediate(ids);
        Object.DestroyImmediate(plot.gameObject);
        Assert.True(done);
        Assert.Equal(ActionMode.Walk, hero.mode);
        Assert.True(Vector3.Distance(Vector3.zero, hero.position) < 0.01f, hero.position.ToString());
    }

    [Fact]
    public void Plot_started_from_a_plot_ends_before_the_outer_plot_goes_on()
    {
        PlotTests.Ready();
        var hero = PlotTests.Hero(6202);
        var inner = PlotTests.Plot(622, tb => tb.Node(typeof(SceneDeco_Wait), new object[] { "duration", 0.3f }));
        var ids = Ids(6202, inner);
        // The outer plot's node names the inner plot only by id 6202, which Ids maps to the inner
        // plot object.
        var outer = PlotTests.Plot(623, tb => tb.Node(typeof(SceneAct_PlayPlot), new object[] { "plot", 6202 }));
        outer.Play(hero);
        var done = PlotTests.Frames(() => outer.Done());
        // Read before the inner plot's object is destroyed below; it must already be done when the
        // outer plot finishes.
        var innerDone = inner.Done();
        EntityManager.Remove(hero);
        Object.DestroyImmediate(ids);
        Object.DestroyImmediate(outer.gameObject);
        Object.DestroyImmediate(inner.gameObject);
        Assert.True(done);
        Assert.True(innerDone);
    }

    [Fact]
    public void Path_tween_on_a_turned_dynamic_nav_scene_heads_along_the_world_path()
    {
        PlotTests.Ready();
        var go = new GameObject("deck");
        // The object stays inactive while the navigator's fields are set, so the navigator has
        // them when its enabling callbacks run at SetActive(true).
        go.SetActive(false);
        // Turning the deck 90 degrees about y makes the test check that the hero follows the path
        // in world space, not in the deck's turned frame.
        go.transform.rotation = Quaternion.Euler(0, 90, 0);
        var nav = go.AddComponent<mono.physic.Navigator>();
        nav.layer = 9;
        nav.type = game.physic.NavType.Dynamic;
        nav.storeData = new byte[] { 1, 2, 3 };
        go.SetActive(true);
        var hero = PlotTests.Hero(6203);
        // The hero is put on layer 9, the same layer as the deck's navigator.
        hero.navLayer = 9;
        var path = Path(Vector3.zero, new Vector3(4, 0, 0));
        var ids = Ids(6203, path);
        var plot = PlotTests.Plot(624, tb => tb.Node(typeof(SceneTween_Path), new object[] {
            "path", 6203, "duration", 0.3f, "direction", (int)DirectionMode.Forward, "head2Tail", true }));
        plot.Play(hero);
        var done = PlotTests.Frames(() => plot.Done());
        EntityManager.Remove(hero);
        Object.DestroyImmediate(ids);
        Object.DestroyImmediate(plot.gameObject);
        Object.DestroyImmediate(go);
        Assert.True(done);
        Assert.True(Vector3.Distance(new Vector3(4, 0, 0), hero.position) < 0.01f, hero.position.ToString());
        // Walking along world +x faces 90 degrees.
        Assert.Equal(90f, hero.orientation, 2);
    }

    [Fact]
    public void Fx_played_without_a_target_aims_around_its_host()
    {
        PlotTests.Ready();
        var tb = new TreeBytes();
        // Builds a one-file fx tree named "look": a FireFxRoot with one LookAt child in TargetPos
        // mode.
        var file = tb.Package("look", tb.Node(typeof(FireFxRoot), new object[0],
            tb.Node(typeof(FireFxAct_LookAt), new object[] { "mode", (int)FxLookMode.TargetPos })));
        // UseTree serves this tree under "look" and returns the previous AssetDB instance, which
        // is put back at the end of the test.
        var prev = PlotTests.UseTree("look", file);
        var hero = PlotTests.Hero(6204);
        hero.MoveTo(new Vector3(10, 0, 10));
        // Aimed 3 units away at heading 90: the fx looks along +x from the host.
        var plot = PlotTests.Plot(625, t => t.Node(typeof(SceneAct_PlayFx), new object[] { "fx", "look", "distanceRange", new Vector2(3, 3), "orientRange", new Vector2(90, 90) }));
        plot.Play(hero);
        var done = PlotTests.Frames(() => plot.Done());
        // The previous asset database is restored before the asserts, so later tests see it even
        // if this test fails.
        AssetDB.SetInstance(prev);
        EntityManager.Remove(hero);
        Object.DestroyImmediate(plot.gameObject);
        Assert.True(done);
        Assert.Equal(ActionMode.Walk, hero.mode);
        Assert.Equal(90f, hero.orientation, 3);
    }
}
