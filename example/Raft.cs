/*
 * Builds the meshes and prefabs that the sea scenes reuse. MakePrefabs creates the shared
 * raftMaterial first, because every Visual hands it to its renderer. The coin prefab comes next,
 * since the raft's controller takes it, and the raft comes last. BuildRaft lays out the raft's
 * children and wires its components to them and to each other. It gets the seasick face back from
 * BuildHud, which fills a canvas under the raft with the stability, coin and cargo readouts.
 * BoxMesh makes every box mesh here, from the small visuals to the hull and its collider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

// The Raft prefab every mode spawns, and the disposed Coin prefab.
public static partial class Scenes
{
    /// <summary>
    /// MakePrefabs fills these. raftMaterial is the one material instance every Visual shares, so a
    /// change to it shows on every box built that way.
    /// </summary>
    public static GameObject raftPrefab, coinPrefab;
    public static Material raftMaterial;

    // A closed box mesh whose faces wind outward (normal = Cross(b - a, c - a)), each face cut into
    // cells of at most `cell` metres so buoyancy acts close to where the pressure is.
    public static Mesh BoxMesh(Vector3 size, Vector3 center = default, float cell = 100f)
    {
        // Each face cell gets its own four vertices, with none shared across edges.
        // RecalculateNormals therefore gives each cell flat normals instead of averaging them at
        // the box's corners.
        var verts = new List<Vector3>();
        var tris = new List<int>();
        for (int axis = 0; axis < 3; axis++)
            for (int sign = -1; sign <= 1; sign += 2)
            {
                // A face's two in-plane axes follow cyclically (x face: y and z; y face: z and x;
                // z face: x and y). Cross(u, v) then points along +axis, so only the minus faces
                // need their winding flipped to face outward.
                int ua = (axis + 1) % 3, va = (axis + 2) % 3;
                // Cell counts round up. The 3 x 1 x 5 hull at 0.5 m gives 2 x 10 cells on each x
                // face, 10 x 6 on each y face and 6 x 2 on each z face, 184 quads in all. The
                // default 100 m cell gives one quad per face, and a zero size along an in-plane
                // axis gives that face no quads.
                int nu = Mathf.CeilToInt(size[ua] / cell), nv = Mathf.CeilToInt(size[va] / cell);
                var n = Vector3.zero; n[axis] = sign * size[axis] / 2;
                var u = Vector3.zero; u[ua] = size[ua];
                var v = Vector3.zero; v[va] = size[va];
                bool flip = Vector3.Dot(Vector3.Cross(u, v), n) < 0;
                for (int i = 0; i < nu; i++)
                    for (int j = 0; j < nv; j++)
                    {
                        int b = verts.Count;
                        foreach (var (di, dj) in new[] { (0, 0), (1, 0), (1, 1), (0, 1) })
                            verts.Add(center + n + u * ((i + di) / (float)nu - 0.5f) + v * ((j + dj) / (float)nv - 0.5f));
                        // The corners (0,0), (1,0), (1,1) wind as Cross(u, u + v) = Cross(u, v);
                        // flip reverses both triangles of the cell.
                        tris.AddRange(flip ? new[] { b, b + 2, b + 1, b, b + 3, b + 2 } : new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
                    }
            }
        var mesh = new Mesh { name = "Box" };
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    static GameObject Visual(string name, Transform parent, Vector3 position, Vector3 size)
    {
        var go = Obj(name, parent, position, typeof(MeshFilter), typeof(MeshRenderer));
        go.GetComponent<MeshFilter>().sharedMesh = BoxMesh(size);
        go.GetComponent<MeshRenderer>().sharedMaterials = new[] { raftMaterial };
        return go;
    }

    /// <summary>
    /// A constant curve: two keys at the same value over [from, to].
    /// </summary>
    static AnimationCurve Flat(float from, float to, float value) => new AnimationCurve(new Keyframe(from, value), new Keyframe(to, value));

    static void MakePrefabs()
    {
        raftMaterial = new Material((Shader)null) { name = "Raft" };
        coinPrefab = Host.BuildAsset(() =>
        {
            var coin = Obj("Coin", null, typeof(Rigidbody), typeof(BoxCollider));
            coin.GetComponent<Rigidbody>().mass = 1f;
            return coin;
        });
        // The raft is built last, because its controller takes coinPrefab and its Visuals take
        // raftMaterial.
        raftPrefab = Host.BuildAsset(BuildRaft);
    }

    static GameObject BuildRaft()
    {
        var raft = Obj("Raft", null, typeof(Rigidbody), typeof(STDBoatController), typeof(BoatPowers), typeof(BoatTutorial.BoatPhysics),
            typeof(STBPlayerStabilityUI), typeof(RRCalculator), typeof(SeasickMeter), typeof(MaterialColorByIndex), typeof(SetTextureByPlayerIndex),
            typeof(DragCoefficient), typeof(TrailFlattener));
        var t = raft.transform;
        var rb = raft.GetComponent<Rigidbody>();
        rb.mass = 10500f;
        rb.drag = 1f;
        rb.angularDrag = 2f;

        // The hull: 3 m wide, 1 m high, 5 m long; also the one visual hull the calculator copies.
        var hulls = Obj("Hulls", t);
        // Visual's unit box is swapped for the 3 x 1 x 5 hull cut into 0.5 m cells. The
        // MeshCollider gets that same mesh object, and BoatPhysics is later handed this collider.
        var hull = Visual("Hull", hulls.transform, Vector3.zero, Vector3.one);
        hull.GetComponent<MeshFilter>().sharedMesh = BoxMesh(new Vector3(3f, 1f, 5f), Vector3.zero, 0.5f);
        hull.tag = "VesselMainCollisionShape";
        hull.AddComponent<MeshCollider>().sharedMesh = hull.GetComponent<MeshFilter>().sharedMesh;

        var weights = Obj("Weights", t);
        // Crew amidships and engine toward the +z end, 250 each, both above the hull's top face at
        // 0.5. The calculator reaches them through weightsHolder.
        foreach (var (name, pos) in new[] { ("Crew", new Vector3(0, 0.7f, 0.5f)), ("Engine", new Vector3(0, 0.6f, 2f)) })
            Obj(name, weights.transform, pos, typeof(WeightedObject)).GetComponent<WeightedObject>().weight = 250f;

        // The hull ends at z 2.5, so the rudder at 2.6 and the propeller at 2.7 sit just past its
        // +z end, below its centre.
        var rudder = Visual("Rudder", t, new Vector3(0, -0.3f, 2.6f), new Vector3(0.1f, 0.6f, 0.4f));
        var propeller = Obj("Propeller", t, new Vector3(0, -0.4f, 2.7f));
        var shaft = Visual("PropellerShaft", t, new Vector3(0, -0.4f, 2.5f), new Vector3(0.1f, 0.1f, 0.4f));

        var crow = Visual("CrowsNest", t, new Vector3(0, 4.5f, 0), new Vector3(0.8f, 0.6f, 0.8f));
        Obj("Joint", crow.transform, typeof(FixedJoint));
        var booster = Obj("Booster", t, new Vector3(0, 0.5f, 0), typeof(SpringBoosterVisuals));
        var spring = Visual("Spring", booster.transform, Vector3.zero, new Vector3(0.2f, 1f, 0.2f));
        var gear = Visual("Gear", booster.transform, Vector3.zero, new Vector3(0.5f, 0.1f, 0.5f));
        // The booster's 0.5 plus 3.5 puts the weights base 4 m above the raft origin, just under
        // the crow's nest at 4.5.
        var boosterWeights = Obj("BoosterWeights", booster.transform, new Vector3(0, 3.5f, 0));
        var sbv = booster.GetComponent<SpringBoosterVisuals>();
        sbv.boatBaseTransform = t; sbv.boatController = raft.GetComponent<STDBoatController>(); sbv.crowsNest = crow.transform;
        sbv.weightsBaseTransform = boosterWeights.transform; sbv.springTransform = spring.transform; sbv.gearTransform = gear.transform;

        var catamaran = Visual("Catamaran", t, new Vector3(0, -0.2f, 0), new Vector3(5f, 0.6f, 5f));
        var widen = Visual("Widen", t, Vector3.zero, new Vector3(4f, 0.5f, 5f));
        widen.SetActive(false);

        var engine = Obj("Engine", t, new Vector3(0, 0.5f, 2.4f), typeof(AudioSource));
        engine.GetComponent<AudioSource>().loop = true;
        var trail = Obj("Trail", t, new Vector3(0, 0, 2.5f), typeof(TrailRenderer)).GetComponent<TrailRenderer>();

        var hold = Obj("CargoHold", t, new Vector3(0, 0.5f, 0), typeof(CargoHold)).GetComponent<CargoHold>();
        // 2.4 x 1.8 x 2.4 split into 3 slots per axis gives 0.8 x 0.6 x 0.8 cells, the size of one
        // crate. The offset of 0.9 is half the 1.8 m height.
        hold.cargoSpace = new Vector3(2.4f, 1.8f, 2.4f);
        hold.cargoSpaceOffset = new Vector3(0, 0.9f, 0);
        hold.slotsX = hold.slotsY = hold.slotsZ = 3;
        hold.cargoHolderTransform = Obj("Cargo", hold.transform).transform;
        hold.nextSlotIndicator = Visual("SlotIndicator", hold.transform, Vector3.zero, new Vector3(0.7f, 0.05f, 0.7f)).transform;
        hold.nextSlotIndicatorArrow = Visual("Arrow", hold.nextSlotIndicator, Vector3.zero, new Vector3(0.2f, 0.2f, 0.4f)).transform;

        var boat = raft.GetComponent<STDBoatController>();
        boat.boatRigidbody = rb;
        boat.force = 4000000f;
        boat.boostForce = 10000f;
        boat.coastingRudderAmount = 5f;
        boat.fullAheadSpeed = 10f;
        // Both curves are constant: rudder response 1 over 0 to 100, roll multiplier 1 over -180
        // to 180.
        boat.rudderResponse = Flat(0, 100, 1);
        boat.forceRollMultiplier = Flat(-180, 180, 1);
        boat.rudderTransform = rudder.transform;
        boat.propellerLocation = propeller.transform;
        boat.propellerShaftVisual = shaft.transform;
        boat.propellerMinYaw = -20f;
        boat.propellerMaxYaw = 20f;
        boat.trailRenderers = new[] { trail };
        // The coin prefab must already exist at this point, hence its place in MakePrefabs.
        boat.disposeCoinPrefab = coinPrefab;

        // BuildHud returns the face image that the seasick meter needs below.
        var hud = BuildHud(raft, hold);
        var powers = raft.GetComponent<BoatPowers>();
        powers.curveDisplay = raft.GetComponent<STBPlayerStabilityUI>();
        powers.boatRigidbody = rb;
        powers.widenVisuals = widen;
        powers.crowVisuals = crow;
        powers.catamaranVisuals = catamaran;

        var physics = raft.GetComponent<BoatTutorial.BoatPhysics>();
        physics.boatRB = rb;
        physics.meshCollider = hull.GetComponent<MeshCollider>();

        var calc = raft.GetComponent<RRCalculator>();
        calc.playerStabilityUI = raft.GetComponent<STBPlayerStabilityUI>();
        calc.boatController = boat;
        calc.visualsHullsHolder = hulls.transform;
        calc.weightsHolder = weights.transform;
        calc.smoothCurve = true;

        var seasick = raft.GetComponent<SeasickMeter>();
        seasick.boatRigidbody = rb;
        seasick.indicatorImage = hud.face;
        seasick.indicators = new List<SeasickMeter.Indicator>();
        // The bands are given by ascending upper bounds, 30 and 90; float.MaxValue leaves no
        // finite reading past the last band.
        foreach (var (face, to) in new[] { ("Happy", 30f), ("Queasy", 90f), ("Sick", float.MaxValue) })
            seasick.indicators.Add(new SeasickMeter.Indicator { sprite = new[] { Sprite(face) }, toValue = to });

        var colors = raft.GetComponent<MaterialColorByIndex>();
        // Four colours and four replacement sail textures, as many as the race course has lanes
        // and spawn points.
        colors.colors = new[] { Color.red, Color.blue, Color.green, Color.yellow };
        colors.applyToMaterial = raftMaterial;
        raft.GetComponent<SetTextureByPlayerIndex>().textureSwitchInfos.Add(new SetTextureByPlayerIndex.TextureSwitchInfo
        {
            targetTexture = new Texture2D(1, 1) { name = "Sail" },
            replacementTextures = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) },
        });

        var drag = raft.GetComponent<DragCoefficient>();
        drag.rigidbody = rb;
        // The drag curve falls linearly from 1 at 0 to 0 at 1.
        drag.dragCoefficientCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
        drag.dragMin = 1f; drag.dragMax = 2f;
        drag.angularDragMin = 1.5f; drag.angularDragMax = 3f;
        // The one trail serves both the controller and TrailFlattener.
        raft.GetComponent<TrailFlattener>().lineRenderers = new[] { trail };
        return raft;
    }

    /// <summary>
    /// Carries the face image back to BuildRaft, which hands it to the SeasickMeter.
    /// </summary>
    public class Hud { public Image face; }

    // The HUD canvas: every Text, Image and rect the stability UI, coin UI, cargo UI and seasick
    // meter read.
    static Hud BuildHud(GameObject raft, CargoHold hold)
    {
        // Each part is created under the one before: the canvas on the raft, a screen-sized root,
        // then the display rect that holds every readout.
        var ui = raft.GetComponent<STBPlayerStabilityUI>();
        var canvas = Canvas("HUD", raft.transform);
        ui.UICanvas = canvas;
        ui.boatTransform = raft.transform;
        ui.uiRootRect = Rect("Root", canvas.transform, Screen.width, Screen.height);
        ui.headsUpDisplayParentRect = Rect("Display", ui.uiRootRect);
        var d = ui.headsUpDisplayParentRect;
        ui.racePositionText = Label("Position", d, "");
        ui.raceLapText = Label("Lap", d, "");
        ui.UISideViewImage = UI<Image>("SideView", d);
        ui.UIFrontViewImage = UI<Image>("FrontView", d);
        ui.UICentreOfMassFrontView = UI<Image>("CentreOfMassFront", d);
        ui.UICentreOfMassSideView = UI<Image>("CentreOfMassSide", d);
        ui.UIBuoyancyPointFrontView = UI<Image>("BuoyancyFront", d);
        ui.UIBuoyancyPointSideView = UI<Image>("BuoyancySide", d);
        ui.catamaranUIGameObjects = new[] { Label("CatamaranActive", d, "Catamaran!").gameObject };
        ui.curveHolderRect = Rect("Curve", d, 300, 150);
        ui.rollIndicator = Rect("RollIndicator", ui.curveHolderRect, 4, 150);
        ui.rollIndicatorShip = Rect("RollShip", d, 60, 30);
        ui.uiLineRenderer = UI<UILineRenderer>("GZCurve", ui.curveHolderRect);
        ui.defaultGZCurveUILineRenderer = UI<UILineRenderer>("FirstGZCurve", ui.curveHolderRect);
        ui.warningLeavingTrackGameObject = Label("LeavingTrack", d, "<color=#FFFFFFFF>Back to the track!</color>").gameObject;
        ui.warningLeavingTrackGameObject.SetActive(false);
        ui.warningMissedCheckpointGameObject = Label("MissedGate", d, "<color=#FFFFFFFF>Missed a gate!</color>").gameObject;
        ui.databaseVesselName = "Raft";

        var coins = Rect("Coins", d, 40, 400);
        var coinUI = coins.gameObject.AddComponent<CoinUI>();
        coinUI.coinPrefabRect = UI<Image>("Coin", coins).rectTransform;
        // The coin template's rect gets the same 40 x 400 size as its container.
        coinUI.coinPrefabRect.sizeDelta = new Vector2(40, 400);

        // A side view and a front view, each with three rows of three crate images, matching the
        // hold's three slots per axis.
        foreach (var front in new[] { false, true })
        {
            var view = Rect(front ? "CargoFront" : "CargoSide", d, 90, 90);
            var cargoUI = view.gameObject.AddComponent<CargoUI>();
            cargoUI.cargoHold = hold;
            cargoUI.frontView = front;
            cargoUI.cargoRows = new Transform[3];
            for (int row = 0; row < 3; row++)
            {
                cargoUI.cargoRows[row] = Rect("Row" + row, view, 30, 90);
                for (int i = 0; i < 3; i++) UI<Image>("Crate" + i, cargoUI.cargoRows[row]);
            }
        }
        // The face is made last and only returned; it is not stored on the stability UI.
        return new Hud { face = UI<Image>("Face", d) };
    }
}
