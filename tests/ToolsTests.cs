/*
 * Loads the instructor, sandbox and demo scenes one at a time, drives them with held keys, touch
 * points and axis values, and checks what they produce after a counted number of frames.
 * Instructor() selects its config before loading and makes the raft kinematic, so only the code
 * under test moves or turns it.
 */
using System.Linq;
using DigitalRuby.WeatherMaker;
using Prime31.ZestKit;
using UnityEngine;
using Xunit;

public class ToolsTests : Game
{
    // The Instructor config: the Instructor scene alone.
    STDBoatController Instructor()
    {
        GameConfig.selectedConfig = "Instructor";
        Load("Instructor", 2);
        var boat = Find<InstructorBoatController>().boatController;
        // Kinematic, so physics cannot right or move the raft; any change comes from the code
        // under test.
        boat.boatRigidbody.isKinematic = true;
        return boat;
    }

    [Fact]
    public void ArrowsOrbitTheCameraAndAnUpsideDownRaftIsRightedAfterThreeSeconds()
    {
        var boat = Instructor();
        var rig = Find<STBCamera>();
        CapsizedEvent raised = null;
        // Kept in a variable so the same delegate can be removed after the check.
        System.Action<CapsizedEvent> listen = e => raised = e;
        Events.instance.AddListener(listen);
        boat.transform.rotation = Quaternion.Euler(0, 30, 180);
        Key(KeyCode.LeftArrow, true);
        Key(KeyCode.DownArrow, true);
        Frames(60); // 45 degrees a second
        // Sixty frames at 45 degrees a second give 45 degrees, so each frame is 1/60 s here.
        Assert.Equal(45f, rig.rotationX, 2);
        Assert.Equal(-7.5f, rig.rotationY);
        Key(KeyCode.LeftArrow, false);
        Key(KeyCode.DownArrow, false);
        Key(KeyCode.UpArrow, true);
        Frames(110);
        Assert.Equal(-70f, rig.rotationY);
        // 170 frames after the flip the raft is still upside down and no CapsizedEvent has been
        // raised. Fifteen frames later, at 185, just past three seconds, it has been righted with
        // its 30-degree yaw kept.
        Assert.True(boat.transform.up.y < 0);
        Assert.Null(raised);
        Frames(15);
        Events.instance.RemoveListener(listen);
        Assert.True(boat.transform.up.y > 0.99f);
        Assert.Equal(30f, boat.transform.eulerAngles.y, 2);
        Assert.Same(boat, raised.boatController);
        Assert.Equal(0.6f, boat.availableFuel, 3);
        Assert.True(Printed("[audio] capsized"));
        Assert.Equal(new Rect(0, 0, 1248, 1080), Named("InstructorView").GetComponent<Camera>().pixelRect);
        Assert.Equal(Vector3.one * 2, boat.GetComponent<STBPlayerStabilityUI>().headsUpDisplayParentRect.localScale);
        Hold(KeyCode.Q, 1); // the horn, without a race manager
        Frames(5);
        Assert.Single(output, "[audio] boatHorn");
    }

    [Fact]
    public void InInstructorModeTheCatamaranPadTogglesInsteadOfTimingOut()
    {
        var boat = Instructor();
        var pad = Object.FindObjectsOfType<PowerUpTrigger>().First(p => p.powerUp == BoatPowers.POWER_UP.CATAMARAN).transform.position;
        var catamaran = boat.powers.catamaranVisuals;
        // The limit is half a second, yet after the raft leaves the pad the catamaran stays on for
        // 60 frames; only a second visit to the pad turns it off.
        GameConfig.instance.raftRace.catamaranTime = 0.5f;
        boat.transform.position = pad;
        Frames(2);
        Assert.True(catamaran.activeSelf);
        boat.transform.position = pad + Vector3.up * 50;
        Frames(60);
        Assert.True(catamaran.activeSelf);
        boat.transform.position = pad;
        Frames(2);
        Assert.False(catamaran.activeSelf);
        Assert.True(Printed("[audio] powerUpCatamaranDeactivate"));
    }

    [Fact]
    public void StabilityGizmoWorksOutDraughtHeelAndTrimForItsJerryCans()
    {
        Host.isEditor = true;
        Load("Sandbox", 1);
        var results = Find<Stability>().lastResults;
        // Three cans in a row fill a 6x1x1 block (density 1): 3 kg sinks it 3 / 6 = 0.5.
        Assert.True(Printed("1, 6, 3"));
        Assert.Equal(0.5f, results.diepgang, 4);
        Assert.Equal(2f, results.slagzij, 4);
        Assert.Equal(0f, results.trimhoek, 4);
    }

    [Theory]
    [InlineData(3f, false)] // three cans carry 6
    [InlineData(7f, true)]
    public void JerryCansSinkOnlyUnderMoreWeightThanTheyCarry(float weight, bool sunk)
    {
        var cans = new StabPhysics.JerryCan[3];
        for (int i = 0; i < 3; i++) cans[i] = new StabPhysics.JerryCan { position = new Vector3(i, 0, 0) };
        var results = StabPhysics.Calculate(new StabPhysics.StabilityParameters { totaal_gewicht = weight, jerryCans = cans });
        Assert.Equal(sunk, results.sunkByWeight);
    }

    [Fact]
    public void TouchSliderAxisAndHeelMoveTheSandboxTools()
    {
        Load("Sandbox", 1);
        var box = Named("TouchBox").transform;
        Host.SetTouch(0, TouchPhase.Moved, new Vector2(100, 200));
        Host.SetTouch(1, TouchPhase.Began, Vector2.zero);
        Frames(1);
        // Moving touch 0 sets the box's position directly, and a second touch starting shrinks the
        // box to 0.75 until that touch ends.
        Assert.Equal(new Vector3(100, 200, 0), box.position);
        Assert.Equal(Vector3.one * 0.75f, box.localScale);
        Host.SetTouch(1, TouchPhase.Ended, Vector2.zero);
        Frames(1);
        Assert.Equal(Vector3.one, box.localScale);

        var water = Find<SDBWaterLevelSlider>();
        water.slider.value = 0.25f;
        // Checked with no frame in between, so the slider's change has already reached the mass.
        Assert.Equal(750f, water.rigidbody.mass);
        var body = Named("CentreOfMass").GetComponent<Rigidbody>();
        body.centerOfMass = Vector3.zero;
        Frames(2);
        // The centre of mass was zeroed by hand and is expected back at (0, -0.5, 0.25) after two
        // frames.
        Assert.Equal(new Vector3(0, -0.5f, 0.25f), body.centerOfMass);

        Host.SetAxis("Joystick Look X", 0.5f);
        Frames(12);
        // An axis value of 0.5 held for 12 frames turns the shifter to 351, that is 9 degrees in
        // the negative direction.
        Assert.Equal(351f, Find<WeightShifter>().transform.eulerAngles.y, 2);

        // Heeled 20 degrees: 2 * sin 20 = 0.68 a second towards the low side.
        var roller = Find<CargoRoller>();
        var cargo = roller.rollingTransform.localPosition;
        // The 17 frames since loading (1 + 1 + 1 + 2 + 12) hold 14 physics steps, 0.28 s at 0.02 s
        // each. That gives 0.68 × 0.28 ≈ 0.19 of travel, toward -x.
        Assert.InRange(cargo.x, -0.2f, -0.18f); // 17 frames: 14 physics steps
        Assert.Equal(cargo, roller.GetComponentInChildren<FixedJoint>().connectedAnchor);
        Assert.True(Printed("Hoi"));
        var outer = Named("OuterBox").GetComponent<BoxCollider>();
        // The point at x 1 counts as inside the collider and the one at x 2 as outside.
        Assert.Equal((true, false), (STest.IsPointWithinCollider(outer, new Vector3(1, 0, 50)), STest.IsPointWithinCollider(outer, new Vector3(2, 0, 50))));
    }

    [Fact]
    public void WeightShifterStopsAtItsLimits()
    {
        Load("Sandbox", 1);
        var shifter = Find<WeightShifter>();
        Host.SetAxis("Joystick Look X", -1);
        Frames(60);
        // Full left stick drives the wanted angle to its +30 limit and full right stick to -30,
        // which the transform shows as 330.
        Assert.Equal(30f, shifter.wantedAngle);
        Host.SetAxis("Joystick Look X", 1);
        Frames(60);
        Assert.Equal(-30f, shifter.wantedAngle);
        Assert.Equal(330f, shifter.transform.localEulerAngles.y, 2);
    }

    [Fact]
    public void CargoRollerIgnoresSmallHeelAndStopsAtItsEnds()
    {
        Load("Sandbox", 0);
        var roller = Find<CargoRoller>();
        roller.transform.rotation = Quaternion.Euler(0, 0, -3);
        Frames(60);
        // Three degrees of heel moves nothing, while twenty degrees rolls the cargo to its end at
        // x 1.
        Assert.Equal(Vector3.zero, roller.rollingTransform.localPosition);
        roller.transform.rotation = Quaternion.Euler(0, 0, -20);
        Frames(240);
        Assert.Equal(new Vector3(1, 0, 0), roller.rollingTransform.localPosition);
        roller.rollSpeed = 0.2f; // the default rolls too
        roller.transform.rotation = Quaternion.Euler(0, 0, 20);
        Frames(60);
        // At a roll speed of 0.2, the cargo rolls back from x 1 for 60 frames and is expected to
        // end between 0.9 and 0.95.
        Assert.InRange(roller.rollingTransform.localPosition.x, 0.9f, 0.95f);
    }

    [Fact]
    public void DemosAnimatePanSwapCloudsFollowTheSunAndTweenEveryEase()
    {
        Load("Demo", 60);
        Assert.Equal(-2.5f, Named("Mover").transform.position.x, 3);
        Assert.Equal(10f, Named("Spinner").transform.eulerAngles.y, 2);
        Assert.InRange(Find<ReflectionProbe>().renderCount, 20, 30);
        Assert.Equal("MaskClouds", ((WeatherMakerCloudManagerScript)WeatherMakerScript.Instance.CloudManager).CloudScript.CloudProfile.name);
        var lamp = Named("Lamp").GetComponent<Light>();
        Assert.Equal(0.2f, lamp.intensity);
        Named("Sun").GetComponent<Light>().intensity = 1f;
        Frames(1);
        // The lamp goes from 0.2 to 0.35 one frame after the sun's intensity is set to 1.
        Assert.Equal(0.35f, lamp.intensity);

        var camera = Camera.main.transform;
        Hold(KeyCode.RightArrow, 60);
        Assert.Equal(16f / 9f, camera.position.x, 2);

        var tester = Named("ZestKitTester").transform;
        // Every child but the first is a clone, named after each EaseType in enum order.
        var clones = Enumerable.Range(1, tester.childCount - 1).Select(tester.GetChild).ToList();
        Assert.Equal(System.Enum.GetNames(typeof(EaseType)), clones.Select(c => c.name));
        // Two seconds in, every clone is partway up its third leg, each at its own ease.
        Assert.All(clones, c => Assert.InRange(c.localPosition.y, 0.01f, 29.99f));
        // The clones show only five different heights, so several eases land on the same value at
        // this moment.
        Assert.Equal(5, clones.Select(c => c.localPosition.y).Distinct().Count());
        Assert.Equal(Vector3.zero, tester.GetChild(0).localPosition);
        Assert.Equal(120f, clones[4].localPosition.x);
    }
}
