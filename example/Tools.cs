using DigitalRuby.WeatherMaker;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

// Scenes 6, 8 and 9: instructor mode, the editor and touch tools, and the
// weather and tween demos.
public static partial class Scenes
{
    // Scene 6: open sea without a track (instructor mode runs with no race manager): one raft
    // steered by the instructor controller, watched by an orbiting camera, heading for a catamaran
    // pad.
    public static void BuildInstructor()
    {
        Water();
        Audio();
        EventSystem();
        Trigger<PowerUpTrigger>("Catamaran", null, new Vector3(0f, 0f, -30f), new Vector3(36f, 4f, 3f)).GetComponent<PowerUpTrigger>().powerUp = BoatPowers.POWER_UP.CATAMARAN;
        Obj("SceneLoader", null, typeof(SimpleSceneLoader));
        var raft = Object.Instantiate(raftPrefab, new Vector3(0, 0.2f, 0), Quaternion.identity);
        raft.name = "Raft";
        var rig = Obj("InstructorCamera", null, typeof(STBCamera)).GetComponent<STBCamera>();
        rig.watchTargetBase = raft.transform;
        rig.rotationY = -20f;
        rig.distanceTo = 15f;
        var view = Obj("InstructorView", rig.transform, typeof(Camera), typeof(AudioListener));
        view.tag = "MainCamera";
        var instructor = Obj("Instructor", null, typeof(InstructorBoatController)).GetComponent<InstructorBoatController>();
        instructor.boatController = raft.GetComponent<STDBoatController>();
        instructor.cameraController = rig;
    }

    // Scene 8 (run with --editor): each tool on its own named object. The stand-in has no collision
    // response, so the free bodies float without gravity.
    public static void BuildSandbox()
    {
        var stability = Obj("Stability", null, typeof(Stability)).GetComponent<Stability>();
        stability.totaalGewicht = 3f;
        stability.zwpt = new Vector3(3f, 0.5f, 0.2f);
        stability.jerryCans = new StabPhysics.JerryCan[3];
        for (int i = 0; i < 3; i++) stability.jerryCans[i] = new StabPhysics.JerryCan { position = new Vector3(i, 0, 0) };

        Obj("TouchBox", null, typeof(SDBInput));

        var canvas = Canvas("Canvas").transform;
        var water = Obj("WaterLevel", null, new Vector3(0, 0, 10), typeof(Rigidbody), typeof(SDBWaterLevelSlider)).GetComponent<SDBWaterLevelSlider>();
        water.slider = UI<Slider>("WaterLevelSlider", canvas);
        water.rigidbody = water.GetComponent<Rigidbody>();
        water.rigidbody.useGravity = false;
        water.minWeight = 500f;
        water.maxWeight = 1500f;

        var com = Obj("CentreOfMass", null, new Vector3(0, 0, 20), typeof(SDBCentreOfMass)).GetComponent<SDBCentreOfMass>();
        com.GetComponent<Rigidbody>().useGravity = false;
        com.centerOfMass = new Vector3(0, -0.5f, 0.25f);

        var shifter = Obj("WeightShifter", null, new Vector3(0, 0, 30), typeof(WeightShifter)).GetComponent<WeightShifter>();
        shifter.minYaw = -30f;
        shifter.maxYaw = 30f;

        // A deck heeled 20 degrees: the cargo rolls to the low side.
        var roller = Obj("CargoRoller", null, new Vector3(0, 0, 40), typeof(CargoRoller)).GetComponent<CargoRoller>();
        roller.transform.rotation = Quaternion.Euler(0, 0, 20);
        roller.rollSpeed = 2f;
        roller.min = -1f;
        roller.max = 1f;
        roller.rollingTransform = Obj("Cargo", roller.transform).transform;
        Obj("CargoJoint", roller.transform, typeof(FixedJoint));

        // A free box resting inside a fixed one: their overlap is a collision every physics step.
        var outer = Obj("OuterBox", null, new Vector3(0, 0, 50), typeof(BoxCollider));
        outer.GetComponent<BoxCollider>().size = new Vector3(3, 3, 3);
        var inner = Obj("InnerBox", null, new Vector3(0, 0, 50), typeof(Rigidbody), typeof(BoxCollider), typeof(STest));
        inner.GetComponent<Rigidbody>().useGravity = false;
    }

    // Scene 9: the weather asset's demo scripts and the tween tester.
    public static void BuildDemo()
    {
        // Orthographic: the 2D pan measures the view's width at depth 0, where a perspective view has none.
        var cam = MainCamera(new Vector3(0, 0, -10), Vector3.zero);
        cam.orthographic = true;
        cam.gameObject.AddComponent<WeatherMakerDemoScript2D>();

        var mover = Obj("Mover", null, typeof(WeatherMakerDemoAnimateMoveScript)).GetComponent<WeatherMakerDemoAnimateMoveScript>();
        mover.Start = new Vector3(-5, 0, 0);
        mover.End = new Vector3(5, 0, 0);
        mover.Duration = 4f;

        var probe = Obj("Probe", null, typeof(ReflectionProbe), typeof(WeatherMakerDemoReflectionProbeScript));
        probe.GetComponent<WeatherMakerDemoReflectionProbeScript>().ReflectionProbe = probe.GetComponent<ReflectionProbe>();

        var weather = Obj("WeatherMaker", null, typeof(WeatherMakerScript), typeof(WeatherMakerCloudManagerScript));
        var clouds = weather.GetComponent<WeatherMakerCloudManagerScript>();
        clouds.CloudScript.CloudProfile = ScriptableObject.CreateInstance<WeatherMakerCloudProfileScript>();
        clouds.CloudScript.CloudProfile.name = "DefaultClouds";
        weather.GetComponent<WeatherMakerScript>().CloudManager = clouds;
        var mask = Obj("CloudMask", null, typeof(WeatherMakerDemoScriptCloudMask)).GetComponent<WeatherMakerDemoScriptCloudMask>();
        mask.MaskProfile = ScriptableObject.CreateInstance<WeatherMakerCloudProfileScript>();
        mask.MaskProfile.name = "MaskClouds";

        Obj("Spinner", null, typeof(WeatherMakerDemoScriptRotateYScript));

        var sun = Obj("Sun", null, typeof(Light)).GetComponent<Light>();
        sun.intensity = 0.2f;
        Obj("LightManager", null, typeof(WeatherMakerLightManagerScript)).GetComponent<WeatherMakerLightManagerScript>().SunPerspective =
            new WeatherMakerCelestialObject { Light = sun };
        var lamp = Obj("Lamp", null, typeof(WeatherMakerLightToSunIntensityScript)).GetComponent<WeatherMakerLightToSunIntensityScript>();
        lamp.LightMinIntensity = 0.1f;

        var tester = Obj("ZestKitTester", null, new Vector3(0, -20, 0), typeof(ZestKitTester));
        Obj("Template", tester.transform);
    }
}
