/*
 * Drives whole races through STBRaceManager. StartRace picks a config, loads its scenes and can
 * jump straight into racing. Tests then move rafts in one of two ways: they send checkpoint events
 * to the manager (Hit), or they set the rafts down so physics triggers fire (Place). Boat searches
 * the scene on every call, so it keeps working after scenes reload. Results are read from race
 * state, HUD text, printed log lines and raft properties.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scenes;

// The local race on the harbour course: start, gates and laps, positions, resets, coins, power-ups.
public class RaceTests : Game
{
    static STBRaceManager Manager => STBRaceManager.instance;
    static STDTrack Track => Manager.GetTrack();
    /// <summary>
    /// First throws if no controller maps to that index, for example player 2 in a two-player race.
    /// </summary>
    static STDBoatController Boat(int player) => Object.FindObjectsOfType<STDBoatController>().First(b => Manager.GetPlayerIndex(b) == player);
    static string Hud(int player, string text) => Boat(player).transform.Find("HUD/Root/Display/" + text).GetComponent<UnityEngine.UI.Text>().text;

    // Loads the config's scenes as the debug loader does; `go` skips the fly-over and countdown.
    void StartRace(string config = "Race", int laps = 1, bool four = false, bool go = true)
    {
        // Set before any scene loads, because the raft and viewport counts are expected to follow
        // this preference once the race scenes start.
        PlayerPrefs.SetInt("FOUR_PLAYERS", four ? 1 : 0);
        GameConfig.selectedConfig = config;
        configs[config].raftRace.numberOfLaps = laps;
        var scenes = configs[config].scenes;
        // The first scene replaces everything already loaded and the rest are added on top. For a
        // config listing Harbour, Race and Cargo, Harbour loads as Single and the other two as
        // Additive.
        for (int i = 0; i < scenes.Length; i++) SceneManager.LoadScene(scenes[i], i == 0 ? LoadSceneMode.Single : LoadSceneMode.Additive);
        // LoadScene takes effect on the following frame, so frames must pass before the manager
        // and rafts can be found.
        Frames(3);
        if (!go) return;
        // Stops the manager's coroutines first, so nothing it started before the jump keeps
        // running once the state is forced to RACE.
        Manager.StopAllCoroutines();
        Manager.GoToRaceState(STBRaceManager.RACE_STATE.RACE);
        Frames(1);
    }

    void Hit(int player, params int[] gates)
    {
        // Reports each gate in the order given, as if the raft's trigger had hit it. One frame
        // follows the whole batch so the manager and HUD can update.
        foreach (var g in gates)
            Manager.PlayerHitTrackElement(new CheckpointTriggeredEvent { boatController = Boat(player), trackElement = Track.GetElement(g) });
        Frames(1);
    }

    // Puts the raft at rest at a place; the physics step then sends the trigger messages there.
    void Place(int player, Vector3 position, int frames = 2)
    {
        var boat = Boat(player);
        boat.transform.position = position;
        boat.transform.rotation = Quaternion.identity;
        // The chained assignment zeroes angular velocity and then linear velocity, so the raft
        // cannot drift off the spot before its triggers fire.
        boat.boatRigidbody.velocity = boat.boatRigidbody.angularVelocity = Vector3.zero;
        Frames(frames);
    }

    static Vector3 Gate(int player, int gate) => new Vector3(laneX[player], 0f, gateZ[gate]);

    [Fact]
    public void TwoRaftsRaceThroughTheGatesToTheFinishAndBackToTheMap()
    {
        StartRace(go: false);
        Assert.Equal(2, Manager.GetPlayerCount());
        Assert.True(Printed("[scene] Harbour") && Printed("[scene] Race") && Printed("[audio] preRaceMusic"));
        Frames(60); // the fly-over camera is on, the players' cameras are off
        var cameras = Object.FindObjectsOfType<STBBoatCamera>().Where(c => c.enabled).Select(c => c.camera).ToList();
        Assert.Equal(2, cameras.Count);
        Assert.All(cameras, c => Assert.False(c.enabled));
        Assert.Equal(STBRaceManager.RACE_STATE.COUNTDOWN, Manager.GetRaceState());
        // By now 323 frames have passed since loading began (3 + 60 + 260), and the countdown is
        // expected to be over.
        Frames(260);
        Assert.All(cameras, c => Assert.True(c.enabled));
        // Substring(21) cuts off the 21-character prefix "[ui] CountDown/Text: ", leaving the
        // shown value, which must have gone 3, 2, 1, GO! in order.
        Assert.Equal(new[] { "3", "2", "1", "GO!" }, output.Where(l => l.StartsWith("[ui] CountDown/Text: ")).Select(l => l.Substring(21)).ToArray());
        Assert.Equal(STBRaceManager.RACE_STATE.RACE, Manager.GetRaceState());
        Assert.True(Printed("[ui] FinishLine/Text: Start"));
        var crow = Boat(0).GetComponent<BoatPowers>().crowVisuals;
        crow.SetActive(false);
        Frames(1);
        crow.SetActive(true);
        Frames(1);
        Assert.True(Boat(0).GetComponentInChildren<SpringBoosterVisuals>(true).springTransform.gameObject.activeInHierarchy);

        // Player 1 reaches each gate before player 0, so from gate 1 on player 1 leads. Gate 0 is
        // the start line, and after player 0 crosses it the Finish text replaces Start.
        for (int g = 0; g < gateZ.Length; g++)
        {
            Place(1, Gate(1, g));
            if (g == 1) Assert.Equal(("1st", "2nd"), (Hud(1, "Position"), Hud(0, "Position")));
            Place(0, Gate(0, g));
            if (g == 0) Assert.True(Printed("[ui] FinishLine/Text: Finish"));
        }
        Assert.Equal("1 / 1", Hud(0, "Lap"));
        Assert.True(Manager.PlayerHasFinishedRace(Boat(0)) && Manager.PlayerHasFinishedRace(Boat(1)));
        Assert.Equal(STBRaceManager.RACE_STATE.FINISHED, Manager.GetRaceState());
        output.Clear();
        Frames(760);
        Assert.True(Printed("[scene] Overworld"));
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 4)]
    public void EachPlayerGetsARaftAndAViewportByThePreference(bool four, int players)
    {
        StartRace(four: four, go: false);
        Assert.Equal(players, Object.FindObjectsOfType<STDBoatController>().Length);
        // Distinct merges cameras that share a viewport, so the count equals the number of players
        // only if each raft has its own rect.
        var rects = Object.FindObjectsOfType<STBBoatCamera>().Where(c => c.enabled).Select(c => c.GetComponentInChildren<Camera>().rect).Distinct().ToList();
        Assert.Equal(players, rects.Count);
        // Camera.rect is normalised, so width times height is the screen share: half with two
        // players, a quarter with four.
        Assert.All(rects, r => Assert.Equal(four ? 0.25f : 0.5f, r.width * r.height));
        Assert.Equal(four, Manager.fourPlayerVerticalScreenDivider.activeSelf);
    }

    [Fact]
    public void GatesCountOnlyInOrderAndAMissedGateIsShown()
    {
        StartRace();
        var missed = Boat(0).GetComponent<STBPlayerStabilityUI>().warningMissedCheckpointGameObject;
        Hit(0, 0);
        Assert.False(Manager.AllPlayersPastStartLine());
        // Gate 2 arrives before gate 1, so the missed-checkpoint warning comes on; hitting gate 1
        // next clears it.
        Hit(0, 2);
        Assert.True(missed.activeSelf);
        Hit(0, 1);
        Assert.False(missed.activeSelf);
        Hit(1, 0);
        Assert.True(Manager.AllPlayersPastStartLine());
        // The skipped gate 2 was not counted: a reset puts the raft 10 m before gate 2.
        Manager.ResetPlayerBoat(Boat(0));
        Assert.Equal(gateZ[2] + 10f, Boat(0).transform.position.z, 2);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void TheRaceEndsAfterTheLastLap(int laps)
    {
        StartRace(laps: laps);
        // With one lap, gates 0 to 3 finish the race. With two laps, the same gates leave the raft
        // on lap 1 of 2.
        Hit(0, 0, 1, 2, 3);
        Assert.Equal(laps == 1, Manager.PlayerHasFinishedRace(Boat(0)));
        var camera = Object.FindObjectsOfType<STBBoatCamera>().First(c => c.enabled && c.boatController == Boat(0));
        float distance = camera.distance;
        if (laps == 1) Hit(0, 0); // drifting back over the line after finishing
        Assert.Equal(distance, camera.distance);
        if (laps == 2)
        {
            Assert.Equal("1 / 2", Hud(0, "Lap"));
            Hit(0, 0);
            Assert.Equal("2 / 2", Hud(0, "Lap"));
            Hit(0, 1, 2, 3);
            Assert.False(Manager.PlayerHasFinishedRace(Boat(0)));
            Hit(0, 0);
            Assert.True(Manager.PlayerHasFinishedRace(Boat(0)));
        }
        // Still RACE because player 1 has not finished; the state turns FINISHED only once both
        // rafts have.
        Assert.Equal(STBRaceManager.RACE_STATE.RACE, Manager.GetRaceState());
        Hit(1, 0, 1, 2, 3);
        // For two laps player 1 goes through 0, 1, 2, 3 and then 0, 1, 2, 3, 0, the same sequence
        // player 0 used.
        if (laps == 2) Hit(1, 0, 1, 2, 3, 0);
        Assert.Equal(STBRaceManager.RACE_STATE.FINISHED, Manager.GetRaceState());
    }

    [Fact]
    public void PositionsFollowGatesThenDistanceAndTrailersGetMoreForce()
    {
        StartRace();
        Place(0, new Vector3(laneX[0], 0f, 0f));
        Place(1, new Vector3(laneX[1], 0f, -8f));
        // Neither raft has passed a gate, so distance decides. Player 1 at z -8 is further along
        // the -z course than player 0 at z 0, so it leads.
        Assert.Equal(("2nd", "1st"), (Hud(0, "Position"), Hud(1, "Position")));
        Assert.Equal((1.25f, 1f), (Boat(0).forceMultiplier, Boat(1).forceMultiplier));
        Hit(0, 0);
        // A passed gate outranks distance: after gate 0, player 0 leads although it is still 8 m
        // behind.
        Assert.Equal(("1st", "2nd"), (Hud(0, "Position"), Hud(1, "Position")));
        Place(0, new Vector3(60f, 0f, -50f));
        Assert.Equal(0.5f, Boat(0).forceMultiplier); // off the track
    }

    [Theory]
    [InlineData("Race")]
    [InlineData("DragRace")]
    public void ACapsizedRaftIsRightedAfterTwoSeconds(string config)
    {
        StartRace(config);
        Hit(0, 0, 1);
        var boat = Boat(0);
        Place(0, new Vector3(laneX[0], 0f, -100f), 1);
        boat.boatRigidbody.isKinematic = true;
        boat.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        Frames(60);
        boat.transform.rotation = Quaternion.identity; // rights itself before the reset
        Frames(1);
        output.Clear();
        boat.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        // The timer restarted at the second flip. After 100 frames the raft is still upside down
        // and after 130 it is upright, which brackets the two seconds in the test's name at 60
        // frames a second.
        Frames(100);
        Assert.True(boat.transform.up.y < 0f);
        Frames(30);
        Assert.True(boat.transform.up.y > 0.99f);
        Assert.True(Printed("[audio] capsized"));
        Assert.Equal(0.6f, boat.availableFuel, 3); // the reset adds two coins' worth ("You pay for this")
        if (config == "Race") // facing away from gate 2: a raft travels along its -z
            Assert.True(Vector3.Angle(-boat.transform.forward, new Vector3(0f, 0f, gateZ[2]) - boat.transform.position) < 2f);
        else // sent back to its spawn, start line not yet passed
            Assert.Equal((Track.spawnPoints[0].position, false), (boat.transform.position, Manager.AllPlayersPastStartLine()));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(4)]
    public void AStrandedRaftIsPutBackBeforeItsNextGate(int gatesPassed)
    {
        StartRace(laps: 2);
        Hit(0, Enumerable.Range(0, gatesPassed).ToArray());
        Place(0, islandCentre, 100);
        Assert.Equal(islandCentre.z, Boat(0).transform.position.z, 1); // still on the island
        Frames(30);
        // The modulo wraps after the last gate: 1 % 4 gives gate 1 and 4 % 4 gives gate 0.
        var next = gateZ[gatesPassed % gateZ.Length];
        // After the last gate the next one is gate 0, reached from gate 3's side.
        Assert.Equal(gatesPassed == 4 ? next - 10f : next + 10f, Boat(0).transform.position.z, 1);
        Assert.Equal(0f, Boat(0).transform.position.x, 1);
    }

    [Fact]
    public void ThrustAndBoostPushAlongTheRaftFarFromTheOrigin()
    {
        StartRace();
        var body = Boat(0).boatRigidbody;
        Place(0, new Vector3(3000f, 0f, -50f));
        Hold(KeyCode.W, 30);
        // Sideways speed must stay under 2 % of the speed along -z even 3000 m from the origin, so
        // the push follows the raft's own axis.
        Assert.True(Mathf.Abs(body.velocity.x) < 0.02f * -body.velocity.z, body.velocity.ToString());
        Boat(0).ApplyFuel(1f);
        Place(0, new Vector3(3000f, 0f, -50f));
        Hold(KeyCode.E, 1);
        Frames(1); // the release is read in Update, the boost in the next physics step
        Assert.True(Mathf.Abs(body.velocity.x) < 0.02f * -body.velocity.z, body.velocity.ToString());
    }

    [Fact]
    public void CoinsAddFuelAndComeBack()
    {
        StartRace();
        var coin = Object.FindObjectsOfType<Coin>().OrderBy(c => Vector3.Distance(c.transform.position, Gate(0, 0))).First();
        var boat = Boat(0);
        Place(0, coin.transform.position - Vector3.up * 0.5f);
        Assert.Equal(0.5f, boat.availableFuel, 3);
        Assert.True(Printed("[audio] coinPickup"));
        Frames(30);
        Assert.False(coin.rotatingTransform.gameObject.activeSelf);
        // Parked at the origin for 180 frames, away from the coin, until the coin and its collider
        // are back.
        Place(0, Vector3.zero, 180);
        Assert.True(coin.rotatingTransform.gameObject.activeSelf && coin.GetComponent<Collider>().enabled);
        boat.ApplyFuel(1f);
        output.Clear();
        Place(0, coin.transform.position - Vector3.up * 0.5f);
        Assert.False(Printed("[audio] coinPickup")); // a full tank leaves the coin
    }

    [Fact]
    public void TheCatamaranPadLastsTheConfiguredTime()
    {
        configs["Race"].raftRace.catamaranTime = 1f;
        StartRace();
        var powers = Boat(0).GetComponent<BoatPowers>();
        Place(0, new Vector3(laneX[0], 0f, Object.FindObjectOfType<PowerUpTrigger>().transform.position.z), 10);
        Assert.True(powers.catamaranVisuals.activeSelf && Printed("[audio] powerUpCatamaranActivate"));
        Place(0, Vector3.zero, 40);
        Assert.True(powers.catamaranVisuals.activeSelf);
        // The catamaran is still on 50 frames after the raft reached the pad and off after 70,
        // which brackets the one-second setting at 60 frames a second.
        Frames(20);
        Assert.False(powers.catamaranVisuals.activeSelf);
        Assert.True(Printed("[audio] powerUpCatamaranDeactivate"));
    }

    [Fact]
    public void FormatTimeReadsMilliseconds()
    {
        StartRace();
        // 83456 ms is 1 min, 23 s and 456 ms, printed with two, two and three digits. Likewise
        // 600001 ms gives 10:00:001.
        Assert.Equal("01:23:456", Manager.FormatTime(83456));
        Assert.Equal("00:00:000", Manager.FormatTime(0));
        Assert.Equal("10:00:001", Manager.FormatTime(600001));
    }
}
