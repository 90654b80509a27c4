/*
 * Tests the Overworld scene's raft and menus. The tests sail onto a level marker and confirm with
 * a held E, press E in open water, flip the four-player option, and let the raft settle to check
 * its floating depth. They also check fuel and coin drops, thrust with the propeller out of the
 * water, and Escape waiting on a running calculator. Reflection sets private statics that would
 * otherwise carry over between tests in the one process.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class OverworldTests : Game
{
    /// <summary>
    /// Looked up afresh each time, so it finds the raft of the latest load.
    /// </summary>
    STDBoatController Raft => Find<OverworldManager>().boatController;

    [Fact]
    public void SailingIntoAMarkerAndHoldingELoadsThatLevelThenTheMapStartsBesideIt()
    {
        Load("Overworld", 30);
        // Ten seconds of W sail straight onto the Race marker, which shows its popup and plays its
        // sound.
        Hold(KeyCode.W, 600);
        Assert.True(Printed("[ui] Canvas/Popup/LevelTitle: Race"));
        Assert.True(Printed("[audio] overworldLevelSelect"));
        Hold(KeyCode.E, 80);
        Assert.Equal("Race", GameConfig.selectedConfig);
        Assert.True(Printed("[scene] Harbour"));
        Load("Overworld");
        var start = Raft.transform.position;
        Assert.InRange(start.y, 5f, 6f);
        // On return the map starts the raft near the Race marker instead of its default spot.
        Assert.InRange(start.z, -75f, -65f);
    }

    [Fact]
    public void EAwayFromAMarkerDoesNothing()
    {
        // Resets the static last position to the origin, so an earlier test's return beside a
        // marker cannot place this raft on one.
        typeof(OverworldManager).GetField("lastPosition", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Vector3.zero);
        Load("Overworld", 10);
        Hold(KeyCode.E, 80);
        Assert.False(Printed("[scene] Harbour"));
        // E away from a marker neither loads a level nor moves the slider off 0.
        Assert.Equal(0f, Find<OverworldManager>().slider.value);
    }

    [Fact]
    public void FourPlayerButtonFlipsTheSliderAndThePreference()
    {
        Load("Overworld", 2);
        var manager = Find<OverworldManager>();
        manager.fourPlayerButton.onClick.Invoke();
        Assert.Equal(1, PlayerPrefs.GetInt("FOUR_PLAYERS"));
        Assert.Equal(1f, manager.fourPlayerSlider.value);
        // Each click flips the preference; a second click returns it to 0.
        manager.fourPlayerButton.onClick.Invoke();
        Assert.Equal(0, PlayerPrefs.GetInt("FOUR_PLAYERS"));
    }

    [Fact]
    public void TheRaftSettlesAtTheDraughtItsMassNeeds()
    {
        Load("Overworld", 240);
        var rb = Raft.boatRigidbody;
        float bottom = rb.transform.TransformPoint(new Vector3(0, -0.5f, 0)).y;
        // Hull bottom (local y -0.5) settles at a depth of mass / (1027 * 15), to one decimal.
        Assert.Equal(rb.mass / (1027f * 15f), -bottom, 1);
        Assert.InRange(rb.velocity.magnitude, 0f, 0.1f);
        Assert.InRange(rb.transform.up.y, 0.99f, 1f);
        Assert.InRange(Raft.GetComponent<SeasickMeter>().accumulatedAngleDifference, 0f, 10f); // calm water: no seasickness
    }

    [Fact]
    public void FuelRoundsToWholeCoinsClampsAndDropsACoinPerCoinSpent()
    {
        Load("Overworld", 2);
        var boat = Raft;
        boat.ApplyFuel(0.04f);
        // 0.04 becomes 0.4, 2 clamps to 1, and -0.2 brings 0.8 while dropping two coin
        // rigidbodies.
        Assert.Equal(0.4f, boat.availableFuel, 4);
        boat.ApplyFuel(2f);
        Assert.Equal(1f, boat.availableFuel);
        boat.ApplyFuel(-0.2f);
        Assert.Equal(0.8f, boat.availableFuel, 4);
        Assert.Equal(2, Object.FindObjectsOfType<Rigidbody>().Count(r => r.name == "Coin(Clone)"));
    }

    [Fact]
    public void NoThrustWhileThePropellerIsAboveWater()
    {
        Load("Overworld", 60);
        var rb = Raft.boatRigidbody;
        Key(KeyCode.W, true);
        for (int i = 0; i < 30; i++)
        {
            // Holding the raft 10 m up with no vertical speed keeps the propeller in the air while
            // W is held.
            rb.transform.position = new Vector3(rb.transform.position.x, 10f, rb.transform.position.z);
            rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
            Frames(1);
        }
        Assert.True(rb.velocity.magnitude < 0.2f);
        // Back at water level, the same held W speeds it above 1 m/s within 30 frames.
        rb.transform.position = new Vector3(0, -0.18f, 0);
        Frames(30);
        Assert.True(rb.velocity.magnitude > 1f);
    }

    /// <summary>
    /// Records the pause flag once per frame until the object hosting it is destroyed.
    /// </summary>
    static IEnumerator Watch(List<bool> paused) { while (true) { paused.Add(RRCalculator.pauseRequests); yield return null; } }

    [Fact]
    public void EscapeLeavesForTheMapOnlyOnceNoCalculatorRuns()
    {
        Load("Overworld", 2);
        RRCalculator.pauseRequests = true;
        Frames(30);
        var active = typeof(RRCalculator).GetField("activeCalculator", BindingFlags.NonPublic | BindingFlags.Static);
        var other = new GameObject("OtherCalculator");
        other.SetActive(false);
        // A disabled, inactive calculator stands as the running one, so Escape must wait for it.
        active.SetValue(null, other.AddComponent<RRCalculator>());
        // Cleared, so Printed only sees lines after the Escape press.
        output.Clear();
        Hold(KeyCode.Escape, 1);
        Frames(10);
        Assert.True(Printed("Exit to map - waiting for rrcalc..."));
        Assert.False(Printed("[scene] Overworld"));
        // Clearing the active calculator lets the pending exit go ahead within the next frames.
        active.SetValue(null, null);
        var paused = new List<bool>(); // as the old scene's later coroutines see it, until it is gone
        new GameObject("Watcher").AddComponent<MonoBehaviour>().StartCoroutine(Watch(paused));
        Frames(2);
        Assert.True(Printed("[scene] Overworld"));
        // The flag stays raised on every frame the old scene still runs and is lowered once the
        // map is loaded.
        Assert.DoesNotContain(false, paused);
        Assert.False(RRCalculator.pauseRequests);
    }
}
