/*
 * Builds navigation components with Prefab and checks the scenes they create. It covers
 * registration with EntityManager by layer, path finding, surface and passability queries, and
 * cleanup when the component's object is destroyed.
 */
using System.Collections.Generic;
using game.ai.entity;
using game.ai.firefx;
using game.manager;
using game.physic;
using pure.physic;
using pure.refactor.serialize;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class NavSceneTests
{
    /// <summary>
    /// The object stays inactive while fill sets the component's fields, so the component is
    /// enabled only once its data is in place.
    /// </summary>
    static T Prefab<T>(System.Action<T> fill) where T : Component
    {
        var go = new GameObject("nav");
        go.SetActive(false);
        var c = go.AddComponent<T>();
        fill(c);
        go.SetActive(true);
        return c;
    }

    [Fact]
    public void Navigator_makes_the_registered_scene_and_aoi_that_find_paths_and_heights()
    {
        var before = SceneCenter.aoi;
        var nav = Prefab<mono.physic.Navigator>(n => { n.layer = 0; n.storeData = new byte[] { 1, 2, 3 }; });
        IPhysicScene scene = nav.navScene;
        Assert.True(EntityManager.TryGetNavigator(0, out _));
        Assert.True(SceneCenter.aoi != null && SceneCenter.aoi != before);
        var ctx = new PathFindContext { source = new Vector3(1, 5, 1), destiny = new Vector3(20, 5, 30), radius = 0.5f };
        Assert.Equal(PathFoundResult.Success, scene.FindPath(ctx, out var path));
        var pts = path[0].GetWaypoints();
        // The path ends at the destination dropped to height 0, and GetSurface from height 9
        // reports 0, so this scene's surface is flat at y 0.
        Assert.Equal(new Vector3(20, 0, 30), pts[pts.Length - 1]);
        Assert.Equal(0f, scene.GetSurface(new Vector3(3, 9, 4)).y);
        Assert.True(scene.GetPassable(new Vector3(3, 0, 4)));
        Object.DestroyImmediate(nav.gameObject);
        // Destroying the object disposes the scene and clears SceneCenter.aoi.
        Assert.True(scene.disposed);
        Assert.Null(SceneCenter.aoi);
    }

    [Fact]
    public void Tile_scene_walks_around_a_blocked_column_and_reports_it_unpassable()
    {
        // 4x4 grid of 1-unit tiles; column 1 is blocked except its top row.
        var w = new ByteWriter();
        // The header is the magic number, the version, two counts of 4 and two tile sizes of 1,
        // followed by one byte per cell.
        w.WriteUint(NavTile_Dll.MAGIC);
        w.WriteInt(NavTile_Dll.VERSION);
        w.WriteInt(4);
        w.WriteInt(4);
        w.WriteFloat(1);
        w.WriteFloat(1);
        // Cell i is column i % 4 and row i / 4. Cells 1, 5 and 9 are set to 1 (blocked), while
        // cell 13, in row 3, stays open.
        for (var i = 0; i < 16; i++) w.WriteByte((byte)(i % 4 == 1 && i / 4 < 3 ? 1 : 0));
        var tile = Prefab<mono.physic.NavTile>(n => { n.layer = 3; n.storeData = w.ToBuffer(); });
        var scene = tile.tileScene;
        Assert.False(scene.error);
        Assert.True(EntityManager.TryGetNavigator(3, out var reg), "reg");
        Assert.Same(scene, reg);
        // The point (1.5, 0.5) lies in column 1, row 0, which is a blocked cell.
        Assert.False(scene.GetPassable(new Vector3(1.5f, 0, 0.5f)));
        var ctx = new PathFindContext { source = new Vector3(0.5f, 0, 0.5f), destiny = new Vector3(2.5f, 0, 0.5f) };
        Assert.Equal(PathFoundResult.Success, scene.FindPath(ctx, out var path));
        var pts = path[0].GetWaypoints();
        // Going from column 0 to column 2 in row 0, the path must pass through row 3, so some
        // waypoint has z above 3.
        Assert.Contains(pts, p => p.z > 3);
        Assert.Equal(new Vector3(2.5f, 0, 0.5f), pts[pts.Length - 1]);
        Object.DestroyImmediate(tile.gameObject);
        Assert.False(EntityManager.TryGetNavigator(3, out _));
    }
}
