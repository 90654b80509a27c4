using DigitalRuby.WeatherMaker;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Scenes 2, 3 and 5: the harbour course, the local race on top of it, and the drag-race rules.
public static partial class Scenes
{
    // The course runs along -z from the spawn line (z 0): four gates 70 m apart, 40 m wide.
    public static readonly float[] gateZ = { -15f, -85f, -155f, -225f };
    public const float gateHalfWidth = 20f;
    public static readonly float[] laneX = { -7.5f, -2.5f, 2.5f, 7.5f };
    // The island: land from x -56 to -24 beside the course (on a boat's right) between gates 1 and 2.
    public static readonly Vector3 islandCentre = new Vector3(-40f, 0f, -120f);

    static GameObject Trigger<T>(string name, Transform parent, Vector3 position, Vector3 size) where T : Component
    {
        var go = Obj(name, parent, position, typeof(BoxCollider), typeof(T));
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return go;
    }

    static GameObject Buoy(string name, Transform gate, float x)
    {
        var go = Obj(name, gate, new Vector3(x, 0f, 0f), typeof(Rigidbody), typeof(BuoyPhysics));
        var rb = go.GetComponent<Rigidbody>();
        rb.mass = 330f; // floats with a quarter under water
        rb.drag = 2f;
        rb.angularDrag = 2f;
        go.GetComponent<BuoyPhysics>().buoyRigidbody = rb;
        Visual("Visual", go.transform, Vector3.zero, new Vector3(1f, 2f, 1f));
        return go;
    }

    static Transform Pose(string name, Transform parent, Vector3 position, Vector3 lookAt)
    {
        var t = Obj(name, parent, position).transform;
        t.LookAt(lookAt);
        return t;
    }

    public static void BuildHarbour()
    {
        Water();
        Audio();
        EventSystem();

        // A 40 m square terrain: land (3 m) inside, sea bed (-2 m) on its rim.
        var terrain = Obj("Terrain", null, islandCentre - new Vector3(20f, 0f, 20f), typeof(Terrain)).GetComponent<Terrain>();
        terrain.size = new Vector3(40f, 10f, 40f);
        var h = new float[5, 5];
        for (int x = 0; x < 5; x++)
            for (int z = 0; z < 5; z++) h[x, z] = x == 0 || z == 0 || x == 4 || z == 4 ? -2f : 3f;
        terrain.heights = h;

        var track = Obj("Track", null, typeof(STDTrack)).GetComponent<STDTrack>();
        var t = track.transform;
        for (int i = 0; i < gateZ.Length; i++)
        {
            var gate = Obj("Gate" + i, t, new Vector3(0f, 0f, gateZ[i]), typeof(STBTrackElement)).GetComponent<STBTrackElement>();
            gate.leftBuoy = Buoy("LeftBuoy", gate.transform, gateHalfWidth);
            gate.rightBuoy = Buoy("RightBuoy", gate.transform, -gateHalfWidth);
            // UpdateTrack lays the trigger from the left buoy towards the right one (its local z).
            gate.trigger = Obj("Trigger", gate.transform, typeof(BoxCollider));
            var box = gate.trigger.GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.center = new Vector3(0f, 0f, 0.5f);
            gate.trigger.transform.localScale = new Vector3(2f, 10f, 1f);
            gate.indicator = Visual("Indicator", gate.transform, Vector3.zero, new Vector3(2f, 2f, 2f));
            gate.indicatorRenderers = new Renderer[] { gate.indicator.GetComponent<MeshRenderer>() };
        }

        track.spawnPoints = new Transform[laneX.Length];
        for (int i = 0; i < laneX.Length; i++) track.spawnPoints[i] = Obj("Spawn" + i, t, new Vector3(laneX[i], 0.2f, 0f)).transform;
        track.cameraStartPosition = Pose("CameraStart", t, new Vector3(0f, 12f, 25f), new Vector3(0f, 0f, -40f));
        track.preRaceCameraMovements = new List<STDTrack.PreRaceCameraMovement>
        {
            new STDTrack.PreRaceCameraMovement
            {
                startPosition = Pose("FlyOverStart", t, new Vector3(60f, 40f, -260f), new Vector3(0f, 0f, -120f)),
                endPosition = track.cameraStartPosition,
                time = 2f,
            },
        };
        track.trackMeshFilter = Obj("TrackMesh", t, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>();
        track.trackCollidersHolder = Obj("TrackColliders", t).transform;
        track.trackCollisionPrefabMesh = BoxMesh(Vector3.one, Vector3.one * 0.5f);

        // Coins in every lane halfway between the gates.
        for (int g = 0; g < gateZ.Length - 1; g++)
            foreach (var x in laneX)
            {
                var coin = Trigger<Coin>("Coin", null, new Vector3(x, 0.5f, (gateZ[g] + gateZ[g + 1]) / 2f), new Vector3(3f, 2f, 3f)).GetComponent<Coin>();
                coin.rotatingTransform = Visual("Spin", coin.transform, Vector3.zero, new Vector3(1f, 1f, 0.2f)).transform;
            }

        // Power-ups across the course: catamaran pad, speed pad (pushing along -z), a wave.
        Trigger<PowerUpTrigger>("Catamaran", null, new Vector3(0f, 0f, -70f), new Vector3(36f, 4f, 3f)).GetComponent<PowerUpTrigger>().powerUp = BoatPowers.POWER_UP.CATAMARAN;
        var boost = Trigger<PowerUpSpeedBoost>("SpeedPad", null, new Vector3(0f, 0f, -105f), new Vector3(36f, 4f, 3f));
        boost.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        boost.GetComponent<PowerUpSpeedBoost>().boostForce = 1500000f;
        var wave = Trigger<Wave>("Wave", null, new Vector3(-5f, 0f, -190f), Vector3.one).GetComponent<Wave>();
        wave.transform.localScale = new Vector3(20f, 2f, 6f);
        wave.force = new Vector3(0f, 3000f, 0f); // a lift: a push along the course would turn a raft passing off its centre
        wave.timeMultiplier = 1f;
        wave.waveHeight = 0.3f;

        Trigger<LoadLevelOnTrigger>("Exit", null, new Vector3(0f, 0f, 30f), new Vector3(60f, 10f, 6f));
    }

    // STBRaceManager with its count-down and race canvases (Race and Online scenes).
    public static STBRaceManager RaceManager()
    {
        var manager = Obj("RaceManager", null, typeof(STBRaceManager)).GetComponent<STBRaceManager>();
        manager.countDownCanvas = Canvas("CountDown");
        manager.countDownText = Label("Text", manager.countDownCanvas.transform, "");
        manager.raceCanvas = Canvas("RaceCanvas");
        var race = manager.raceCanvas.transform;
        manager.blackBars = Rect("BlackBars", race, Screen.width, Screen.height);
        manager.fourPlayerVerticalScreenDivider = Rect("Divider", race, 4, Screen.height).gameObject;
        manager.timeText = Label("Time", race, "");
        return manager;
    }

    // The boat camera: STBBoatCamera and AudioListener on the root, the Camera on a child.
    public static GameObject PlayerCamera()
    {
        var cam = Obj("PlayerCamera", null, new Vector3(0f, 12f, 25f), typeof(STBBoatCamera), typeof(AudioListener));
        Obj("Camera", cam.transform, typeof(Camera));
        var follow = cam.GetComponent<STBBoatCamera>();
        follow.distance = -12f; // behind: a raft travels along its -z
        follow.height = 7f;
        follow.lerpDampValue = 3f;
        return cam;
    }

    public static void BuildRace()
    {
        RaceManager();

        var players = Obj("LocalMultiplayerManager", null, typeof(LocalMultiplayerManager)).GetComponent<LocalMultiplayerManager>();
        players.menuCanvas = Canvas("PlayerMenu");
        players.twoPlayerButton = UI<Button>("TwoPlayerButton", players.menuCanvas.transform);
        players.fourPlayerButton = UI<Button>("FourPlayerButton", players.menuCanvas.transform);
        var cam = PlayerCamera();
        players.cameraPrefab = cam;

        Obj("WeatherMaker", null, typeof(WeatherMakerScript));
        Obj("StrandingManager", null, typeof(StrandingManager));
        Obj("CoinManager", null, typeof(CoinManager));
        var finish = Canvas("FinishLine");
        finish.transform.position = new Vector3(0f, 10f, gateZ[0]);
        finish.gameObject.AddComponent<FinishLine>().finishLineText = Label("Text", finish.transform, "");
        Obj("SceneLoader", null, typeof(SimpleSceneLoader));
    }

    public static void BuildDragRace() => Obj("DragRaceManager", null, typeof(DragRaceManager));
}
