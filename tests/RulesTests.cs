/*
 * Exercises small game classes directly with hand-built inputs, mostly without a loaded scene, and
 * checks their results against values worked out by hand.
 */
using System.Linq;
using BoatTutorial;
using UnityEngine;
using Xunit;

// The rules the game's own new classes carry.
public class RulesTests : Game
{
    class Ping : GameEvent { }
    class Pong : GameEvent { }

    [Fact]
    public void EventBusCallsHandlersOfTheExactTypeUntilRemoved()
    {
        int pings = 0, pongs = 0;
        // Kept in a variable so the same delegate instance can be removed; the Pong lambda is
        // never removed.
        System.Action<Ping> onPing = e => pings++;
        Events.instance.AddListener(onPing);
        Events.instance.AddListener<Pong>(e => pongs++);
        Events.instance.Raise(new Ping());
        Events.instance.RemoveListener(onPing);
        Events.instance.Raise(new Ping());
        // Ping is counted once, from before its removal, and Pong's handler never runs for a Ping.
        Assert.Equal(1, pings);
        Assert.Equal(0, pongs);
    }

    [Fact]
    public void ConfigInstanceFollowsTheSelectedName()
    {
        Assert.False(GameConfig.instance.raftRace.raceEnabled);
        GameConfig.selectedConfig = "CargoRace";
        Assert.True(GameConfig.instance.raftRace.cargoActive);
        Assert.Equal(new[] { "Harbour", "Race", "Cargo" }, GameConfig.instance.scenes);
        // A name with no matching config yields null rather than the previously selected one.
        GameConfig.selectedConfig = "Missing";
        Assert.Null(GameConfig.instance);
    }

    [Fact]
    public void CacheKeysMatchElementByElement()
    {
        var mesh = new Mesh();
        StabilityCache.Key Key(Mesh m, float x) => new StabilityCache.Key
        {
            meshes = new[] { m }, positions = new[] { new Vector3(x, 0, 0) }, scales = new[] { Vector3.one }, rotations = new[] { Quaternion.identity },
        };
        var grid = new Vector3[1, 1, 1];
        StabilityCache.CreateCacheEntry(new StabilityCache.CacheEntry { key = Key(mesh, 1), pointData = grid });
        Assert.Same(grid, StabilityCache.GetCachedEntry(Key(mesh, 1)).pointData);
        Assert.Null(StabilityCache.GetCachedEntry(Key(mesh, 2)));
        // An equal but separate Mesh misses, so keys compare meshes by identity, while positions
        // are compared by value.
        Assert.Null(StabilityCache.GetCachedEntry(Key(new Mesh(), 1)));
    }

    [Fact]
    public void HullTrianglesAreCutAtTheWaterline()
    {
        Load("Overworld");
        var boat = new GameObject("Hull").transform;
        // A right triangle with legs of 2 in the z = 0 plane. Below y = 0 lies the trapezoid
        // (0,-1), (2,-1), (1,0), (0,0), whose area is (2 + 1) / 2 = 1.5. The 0-1-2 winding gives
        // the -z normal.
        var mesh = new Mesh { vertices = new[] { new Vector3(0, -1, 0), new Vector3(0, 1, 0), new Vector3(2, -1, 0) }, triangles = new[] { 0, 1, 2 } };
        var cut = new ModifyBoatMesh(boat, mesh);
        cut.GenerateUnderwaterMesh();
        var under = cut.underWaterTriangleData;
        Assert.NotEmpty(under);
        Assert.All(under, t => Assert.True(Mathf.Max(t.p1.y, t.p2.y, t.p3.y) <= 1e-4f));
        Assert.Equal(1.5f, under.Sum(t => t.area), 3);
        Assert.All(under, t => Assert.Equal(-1f, t.normal.z, 3));
        // Raised by 2, the lowest vertex sits at y 1, so nothing is under water.
        boat.position = Vector3.up * 2;
        cut.GenerateUnderwaterMesh();
        Assert.Empty(cut.underWaterTriangleData);
    }

    [Fact]
    public void NoiseReductionAveragesNeighbours()
    {
        var curve = new float[] { 0, 0, 3, 0, 0 };
        var smooth = StabilityUtility.NoiseReductionCopy(curve, 3);
        // A window of 3 averages each inner value with its neighbours: (0 + 0 + 3) / 3 = 1 for
        // indexes 1 to 3. The ends are left as they are, and the input array is unchanged.
        Assert.Equal(new float[] { 0, 1, 1, 1, 0 }, smooth);
        Assert.Equal(new float[] { 0, 0, 3, 0, 0 }, curve);
    }
}
