/*
 * Runs the cargo race in the engine world. Each test loads the CargoRace config's scenes, forces
 * the RACE state with kinematic rafts, and then either teleports a raft through gates or under a
 * pooper, or calls CargoHold.LoadCargo directly. It then checks crate positions, column heights,
 * the active HUD icons, printed audio and log lines, and the lap label. The helpers look boats up
 * by the race manager's player index, so they work only after StartCargoRace.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Scenes;

// The cargo race: crates from gates 1 and 2 and the poopers, stacked in each raft's 3x3x3 hold
// (cells 0.8 x 0.6 x 0.8 m), shown on the HUD, slot cycled with E, lost on a capsize.
public class CargoTests : Game
{
    static STBRaceManager Manager => STBRaceManager.instance;
    /// <summary>
    /// First throws when no controller has that player index, so this needs the race scenes loaded.
    /// </summary>
    static STDBoatController Boat(int player) => Object.FindObjectsOfType<STDBoatController>().First(b => Manager.GetPlayerIndex(b) == player);
    static CargoHold HoldOf(int player) => Boat(player).GetComponentInChildren<CargoHold>();
    static GameObject Crate() => Object.Instantiate(cratePrefab);
    /// <summary>
    /// Never filled: the tests pass it to load a crate with no extra cells, so only the selected
    /// column grows.
    /// </summary>
    static readonly List<Vector3Int> OneCell = new List<Vector3Int>();
    /// <summary>
    /// Local Y of a crate resting on stack level y: 0.9 at the floor plus 0.6 per level, so
    /// Level(2) = 0.9 + 1.2 = 2.1.
    /// </summary>
    static float Level(int y) => 0.9f + 0.6f * y;
    /// <summary>
    /// Passes within 0.1 mm and prints both vectors on failure.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{expected} != {actual}");

    /// <summary>
    /// The cargo race shows its gate count in raft 0's lap label, so this reads that label.
    /// </summary>
    static string Lap() => Boat(0).GetComponent<STBPlayerStabilityUI>().raceLapText.text;
    /// <summary>
    /// Counts the active children of one HUD row under the raft, which is the number of crate icons
    /// shown in that row of the side or front view.
    /// </summary>
    static int Icons(int player, string view, int row) => Boat(player).transform.Find($"HUD/Root/Display/{view}/Row{row}").Cast<Transform>().Count(t => t.gameObject.activeSelf);

    // The config's scenes as the debug loader loads them; the race on, the rafts held in place.
    void StartCargoRace()
    {
        GameConfig.selectedConfig = "CargoRace";
        var scenes = configs["CargoRace"].scenes;
        for (int i = 0; i < scenes.Length; i++) SceneManager.LoadScene(scenes[i], i == 0 ? LoadSceneMode.Single : LoadSceneMode.Additive);
        Frames(3);
        Manager.StopAllCoroutines();
        Manager.GoToRaceState(STBRaceManager.RACE_STATE.RACE);
        foreach (var b in Manager.GetAllBoatControllers()) b.boatRigidbody.isKinematic = true;
        Frames(1);
    }

    void Place(int player, float z, int frames = 2)
    {
        // Each raft is kept on its own lane's x, so only depth z varies, and the frames let the
        // triggers at z fire.
        Boat(player).transform.position = new Vector3(laneX[player], 0f, z);
        Frames(frames);
    }

    [Fact]
    public void PassingACargoGateLoadsOneDroppedCrateOnceAndTheHudShowsItAndTheGateCount()
    {
        StartCargoRace();
        // Display crates are pickups whose trigger is off. Ten are expected within 0.5 m of each
        // of gates 1 and 2.
        var shown = Object.FindObjectsOfType<CargoPickup>().Where(p => !p.triggerCollider.enabled).ToList();
        Assert.Equal(10, shown.Count(p => Mathf.Abs(p.transform.position.z - gateZ[1]) < 0.5f));
        Assert.Equal(10, shown.Count(p => Mathf.Abs(p.transform.position.z - gateZ[2]) < 0.5f));
        float turn = shown[0].transform.eulerAngles.y;
        Frames(1);
        // A display crate turns 3 degrees per frame, compared to two decimals.
        Assert.Equal(3f, Mathf.DeltaAngle(turn, shown[0].transform.eulerAngles.y), 2);

        var hold = HoldOf(0);
        Place(0, gateZ[0]);
        // Passing gate 0 and then gate 1 loads one crate into slot (0,0), which is the default
        // selection.
        Place(0, gateZ[1], 1);
        var crate = hold.cargoHolderTransform.GetChild(0);
        // A frame after loading, the crate is still above level 0, because it drops into place
        // over the next frames.
        Assert.True(crate.localPosition.y > Level(0) + 0.01f);
        Frames(10);
        // Slot (0,0) lies one 0.8 m cell left of and behind the hold's centre.
        Near(new Vector3(-0.8f, Level(0), -0.8f), crate.localPosition);
        Assert.True(Printed("[audio] cargoPlace"));
        Assert.Equal((1, 1, 0), (Icons(0, "CargoSide", 0), Icons(0, "CargoFront", 0), Icons(1, "CargoSide", 0)));
        Assert.Equal("3 / 4", Lap());

        Place(0, gateZ[1] + 10f);
        // Leaving gate 1 and re-entering it adds nothing: the gate loads once per raft.
        Place(0, gateZ[1]);
        Assert.Equal(1, hold.cargoHolderTransform.childCount);
        Place(0, gateZ[2], 10);
        // Gate 2 adds a second crate on the same column, making it two high.
        Assert.Equal(2, hold.GetCargoHeight(0, 0));
        Assert.Equal(2, Icons(0, "CargoSide", 0));
        Assert.Equal("4 / 4", Lap());
        // Raft 1 passed no gate, so its hold stays empty.
        Assert.Equal(0, HoldOf(1).cargoHolderTransform.childCount);
    }

    [Fact]
    public void UnderThePooperCratesStackUntilTheColumnIsFullThenTheNextIsKeptFalling()
    {
        StartCargoRace();
        var pooper = Object.FindObjectsOfType<CargoPooper>().First(p => p.transform.position.x == laneX[0]);
        var hold = HoldOf(0);
        // Parked under its lane's pooper for 90 frames, the raft catches crates until column (0,0)
        // holds 3, the top level. The next crate is refused with the printed error.
        Place(0, pooper.transform.position.z, 90);
        Assert.Equal(3, hold.cargoHolderTransform.childCount);
        for (int y = 0; y < 3; y++) Near(new Vector3(-0.8f, Level(y), -0.8f), hold.cargoHolderTransform.GetChild(y).localPosition);
        Assert.Equal(3, Icons(0, "CargoSide", 0));
        Assert.True(Printed("Error: Stack is too high!"));

        // One crate per pooper falls; the refused one is among them, still a pickup.
        var falling = Object.FindObjectsOfType<CargoPickup>().Where(p => p.triggerCollider.enabled).ToList();
        Assert.Equal(laneX.Length, falling.Count);
        Assert.All(falling, p => Assert.Null(p.transform.parent));
        // The crate in lane 0 is the refused one; it stays unparented and keeps moving each frame.
        var kept = falling.First(p => p.transform.position.x == laneX[0]).transform;
        float top = kept.position.y;
        Frames(1);
        Assert.NotEqual(top, kept.position.y);

        // E moves the selection to slot (1,0), so the still-falling crate is caught there at level
        // 0, with local x 0.
        Hold(KeyCode.E, 1);
        Frames(60);
        Assert.Same(hold.cargoHolderTransform, kept.parent);
        Near(new Vector3(0f, Level(0), -0.8f), kept.localPosition);
        // Row 0 of the front view still shows 3, and row 1 shows as many as column (1,0) holds.
        Assert.Equal((3, hold.GetCargoHeight(1, 0)), (Icons(0, "CargoFront", 0), Icons(0, "CargoFront", 1)));
    }

    [Fact]
    public void WideCratesAtTheGridsEdgeShiftInwardAndClimbToALevelFreeForAllTheirCells()
    {
        StartCargoRace();
        var hold = HoldOf(0);
        int[] Row(int z) => new[] { 0, 1, 2 }.Select(x => hold.GetCargoHeight(x, z)).ToArray();
        (hold.selectedSlotX, hold.selectedSlotZ) = (2, 0);
        var right = Crate();
        Assert.True(hold.LoadCargo(right, new List<Vector3Int> { new Vector3Int(1, 0, 0) }));
        Near(new Vector3(0f, Level(0), -0.8f), right.transform.localPosition);
        Assert.Equal(new[] { 0, 1, 1 }, Row(0));

        (hold.selectedSlotX, hold.selectedSlotZ) = (0, 2);
        // At (0,2) a -x offset shifts the anchor to x 1, so columns 0 and 1 of row 2 fill.
        Assert.True(hold.LoadCargo(Crate(), new List<Vector3Int> { new Vector3Int(-1, 0, 0) }));
        Assert.Equal(new[] { 1, 1, 0 }, Row(2));

        (hold.selectedSlotX, hold.selectedSlotZ) = (1, 1);
        hold.LoadCargo(Crate(), OneCell);
        hold.selectedSlotX = 0;
        var high = Crate();
        // Column (1,1) is one high, so the two-cell crate from (0,1) climbs to level 1 on both
        // cells, and both become 2.
        Assert.True(hold.LoadCargo(high, new List<Vector3Int> { new Vector3Int(1, 0, 0) }));
        Near(new Vector3(-0.8f, Level(1), 0f), high.transform.localPosition);
        Assert.Equal(new[] { 2, 2, 0 }, Row(1));
        (hold.selectedSlotX, hold.selectedSlotZ) = (2, 2);
        Assert.True(hold.LoadCargo(Crate(), new List<Vector3Int> { new Vector3Int(-1, 0, 0) }));
        // Row 2 was {1,1,0}, so cells (1,2) and (2,2) are both taken at level 1.
        Assert.Equal(new[] { 1, 2, 2 }, Row(2)); // fits as chosen, so it is not shifted

        // The other raft's hold: Z offsets shift inward too, the height is read where the crate
        // lands, and a level is taken only where every cell is free and under the top.
        var two = HoldOf(1);
        // Loads n one-cell crates into column (x,z) of raft 1's hold, reselecting that slot before
        // each.
        void Stack(int x, int z, int n) { for (int i = 0; i < n; i++) { (two.selectedSlotX, two.selectedSlotZ) = (x, z); two.LoadCargo(Crate(), OneCell); } }
        Stack(1, 0, 1);
        (two.selectedSlotX, two.selectedSlotZ) = (2, 0);
        var shifted = Crate();
        Assert.True(two.LoadCargo(shifted, new List<Vector3Int> { new Vector3Int(1, 0, 0) }));
        // Column (1,0) is 1 high, so the crate shifted from (2,0) rests at level 1 with anchor x
        // 0.
        Near(new Vector3(0f, Level(1), -0.8f), shifted.transform.localPosition);
        (two.selectedSlotX, two.selectedSlotZ) = (2, 2);
        Assert.True(two.LoadCargo(Crate(), new List<Vector3Int> { new Vector3Int(0, 0, 1) }));
        // A +z offset from row 2 shifts inward to row 1, and selectedSlotZ itself changes to 1.
        Assert.Equal((1, 1, 1), (two.selectedSlotZ, two.GetCargoHeight(2, 1), two.GetCargoHeight(2, 2)));
        Stack(0, 2, 3);
        (two.selectedSlotX, two.selectedSlotZ) = (1, 2);
        // Column (0,2) is full at 3, so a crate that needs it is refused and (1,2) stays empty.
        Assert.False(two.LoadCargo(Crate(), new List<Vector3Int> { new Vector3Int(-1, 0, 0) }));
        Stack(0, 1, 2);
        // Selection is (0,1) at height 2. A +y offset needs level 3 as well, which is above the
        // top, so the crate is refused.
        Assert.False(two.LoadCargo(Crate(), new List<Vector3Int> { new Vector3Int(0, 1, 0) }));
        Assert.Equal((0, 2), (two.GetCargoHeight(1, 2), two.GetCargoHeight(0, 1)));
        Assert.True(Printed("Stack is too high!"));
    }

    [Fact]
    public void ECyclesTheSlotXFirstThenZWithItsSoundAndTheIndicatorFollows()
    {
        StartCargoRace();
        var hold = HoldOf(0);
        hold.LoadCargo(Crate(), OneCell);
        var seen = new List<(int, int)>();
        for (int i = 0; i < 9; i++)
        {
            // Each press advances x and wraps it to 0 while stepping z, so nine presses visit
            // every slot and return to (0,0).
            Hold(KeyCode.E, 1);
            seen.Add((hold.selectedSlotX, hold.selectedSlotZ));
        }
        Assert.Equal(new[] { (1, 0), (2, 0), (0, 1), (1, 1), (2, 1), (0, 2), (1, 2), (2, 2), (0, 0) }, seen);
        Assert.Equal(9, output.Count(l => l == "[audio] cargoChangeSlot"));
        Frames(1); // the indicator is placed before the press is read, so it follows a frame later
        // Back at (0,0), the column holds one crate, so the indicator sits 0.05 above Level(1)
        // there.
        Near(new Vector3(-0.8f, Level(1) + 0.05f, -0.8f), hold.nextSlotIndicator.localPosition);
        Assert.Equal((0, 0), (HoldOf(1).selectedSlotX, HoldOf(1).selectedSlotZ));
        // Return moves only raft 1's selection, leaving raft 0's untouched.
        Hold(KeyCode.Return, 1);
        Assert.Equal((1, 0), (HoldOf(1).selectedSlotX, HoldOf(1).selectedSlotZ));
    }

    [Fact]
    public void ACapsizeEmptiesThatRaftsHoldOnly()
    {
        StartCargoRace();
        var lost = new[] { Crate(), Crate() };
        HoldOf(0).LoadCargo(lost[0], OneCell);
        HoldOf(0).selectedSlotZ = 2;
        HoldOf(0).LoadCargo(lost[1], OneCell);
        var kept = Crate();
        HoldOf(1).LoadCargo(kept, OneCell);
        Frames(1);
        Assert.Equal((1, 1), (Icons(0, "CargoSide", 0), Icons(0, "CargoSide", 2)));

        // Rolled upside down, the raft capsizes and is righted within the 130 frames.
        Boat(0).transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        Frames(130);
        Assert.True(Printed("[audio] capsized"));
        Assert.True(Boat(0).transform.up.y > 0.99f);
        // Unity's == reports destroyed objects as null, so raft 0's crates were destroyed.
        Assert.All(lost, c => Assert.True(c == null));
        Assert.Equal((0, 0), (Icons(0, "CargoSide", 0), Icons(0, "CargoSide", 2)));
        // Raft 1's crate and icon survive, so the capsize only clears the raft it hit.
        Assert.True(kept != null);
        Assert.Equal(1, Icons(1, "CargoSide", 0));
    }
}
