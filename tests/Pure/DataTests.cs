/*
 * Tests standalone utilities without starting the engine: event listener rules, JSON parsing and
 * printing, MD5 hashes, rectangle packing, 2D segment intersection and a left-handed perspective
 * matrix. The class joins no collection, so xUnit may run it alongside the engine tests.
 */
using System;
using System.IO;
using pure.utils.atlaspack;
using pure.utils.events;
using pure.utils.fileTools;
using pure.utils.json;
using pure.utils.mathTools;
using UnityEngine;
using Xunit;

public class DataTests
{
    [Fact]
    public void SimpleEvent_adds_a_listener_once_and_defers_listeners_added_while_invoking()
    {
        var e = new SimpleEvent();
        int a = 0, late = 0;
        Action l = () => a++;
        e.AddListener(l);
        // Adding the same delegate a second time is ignored, so a counts one call.
        e.AddListener(l);
        // A listener added while Invoke is running is not called during that same Invoke, so late
        // stays 0.
        e.AddListener(() => e.AddListener(() => late++));
        e.Invoke();
        Assert.Equal(1, a);
        Assert.Equal(0, late);
    }

    [Fact]
    public void Json_parses_nested_text_and_writes_it_back()
    {
        // The text includes an escaped quote and a newline inside a string, a float, a bool, a
        // null and a negative number.
        var node = Json.Parse("{\"a\":[1,2.5,\"x\\\"y\\n\"],\"b\":{\"c\":true,\"d\":null},\"e\":-3}");
        Assert.Equal(1, (int)node["a"][0]);
        Assert.Equal("x\"y\n", (string)node["a"][2]);
        Assert.True((bool)node["b"]["c"]);
        Assert.Equal(-3, (int)node["e"]);
        var again = Json.Parse(node.ToString());
        // Printing the re-parsed tree gives the same text, so the printed form survives a round
        // trip.
        Assert.Equal(node.ToString(), again.ToString());
        Assert.Equal("x\"y\n", (string)again["a"][2]);
    }

    [Theory]
    [InlineData("{\"a\":1")]
    [InlineData("{\"a\":1} x")]
    [InlineData("{a:1}")]
    public void Json_rejects_unclosed_trailing_or_unquoted_text(string text)
    {
        Assert.ThrowsAny<Exception>(() => Json.Parse(text));
    }

    [Fact]
    public void File_hashes_match_the_digests_of_the_content()
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, "hello pure");
        // The reference digest comes from .NET's MD5 and is lowercased, as are both results, so
        // hex letter case does not matter.
        var md5 = Convert.ToHexString(System.Security.Cryptography.MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant();
        Assert.Equal(md5, FileHash.ComputeFileMD5(file).ToLowerInvariant());
        Assert.Equal(md5, FileHash.ComputeMD5("hello pure").ToLowerInvariant());
        File.Delete(file);
    }

    [Fact]
    public void RectPack_places_areas_without_overlap_and_reports_what_does_not_fit()
    {
        // The first three areas fill the 64x64 bin exactly (1024 + 2048 + 1024 = 4096). The 8x8
        // area finds no room and stays Ongoing, yet Pack still returns true.
        var pack = new RectPack(64, 64);
        var areas = new[]
        {
            new TextureArea { width = 32, height = 32 },
            new TextureArea { width = 32, height = 64 },
            new TextureArea { width = 32, height = 32 },
            new TextureArea { width = 8, height = 8 },
        };
        Assert.True(pack.Pack(areas));
        Assert.Equal(TextureArea.Status.Ongoing, areas[3].status);
        for (int i = 0; i < 3; i++)
        {
            Assert.Equal(TextureArea.Status.Done, areas[i].status);
            var r = new Rect(areas[i].x, areas[i].y, areas[i].width, areas[i].height);
            Assert.True(r.xMin >= 0 && r.yMin >= 0 && r.xMax <= 64 && r.yMax <= 64);
            // Each placed area is checked against every earlier one, which covers every pair once.
            for (int j = 0; j < i; j++)
                Assert.False(r.Overlaps(new Rect(areas[j].x, areas[j].y, areas[j].width, areas[j].height)));
        }
    }

    [Theory]
    [InlineData(0, 0, 2, 2, 0, 2, 2, 0, true, 1, 1)]
    [InlineData(0, 0, 1, 1, 2, 0, 3, -1, false, 0, 0)]
    [InlineData(0, 0, 1, 0, 0, 1, 1, 1, false, 0, 0)]
    public void Segments_intersect_only_inside_both(float ax, float ay, float bx, float by, float cx, float cy, float dx, float dy, bool hit, float ix, float iy)
    {
        Assert.Equal(hit, LineMath2F.SegmentsIntersect(new Vector2(ax, ay), new Vector2(bx, by), new Vector2(cx, cy), new Vector2(dx, dy), out var p));
        Assert.Equal(ix, p.x, 4);
        Assert.Equal(iy, p.y, 4);
    }

    [Fact]
    public void Perspective_maps_the_near_and_far_planes_to_the_ends_of_the_depth_range()
    {
        // With near 1 and far 10, points at z = -1 and z = -10 should map to depths -1 and 1.
        // SetNearFar then moves these ends to 2 and 20.
        Perspective_LH.ViewLH(60f, 1.5f, 1f, 10f, out var m);
        Assert.Equal(-1f, m.MultiplyPoint(new Vector3(0, 0, -1f)).z, 4);
        Assert.Equal(1f, m.MultiplyPoint(new Vector3(0, 0, -10f)).z, 4);
        Perspective_LH.SetNearFar(ref m, 2f, 20f);
        Assert.Equal(-1f, m.MultiplyPoint(new Vector3(0, 0, -2f)).z, 4);
        Assert.Equal(1f, m.MultiplyPoint(new Vector3(0, 0, -20f)).z, 4);
    }
}
