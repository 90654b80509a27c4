using System.Collections.Generic;
using UnityEngine;

// Scene 4, the cargo rules on top of the race: crates handed out at gates 1 and 2, and crates
// dropped into each lane for the rafts to sail into. Also the Crate prefab.
public static partial class Scenes
{
    static GameObject crate;

    // One hold cell (0.8 x 0.6 x 0.8 m). The trigger comes first: CargoManager's display crates
    // switch off the first collider; the solid one stays. Kinematic: the pooper and hold move it.
    public static GameObject cratePrefab => crate ??= Host.BuildAsset(() =>
    {
        var go = Obj("Crate", null, typeof(BoxCollider), typeof(BoxCollider), typeof(Rigidbody), typeof(MeshFilter), typeof(MeshRenderer), typeof(CargoPickup));
        var size = new Vector3(0.8f, 0.6f, 0.8f);
        var boxes = go.GetComponents<BoxCollider>();
        boxes[0].isTrigger = true;
        boxes[0].size = size * 1.5f;
        boxes[1].size = size;
        go.GetComponent<MeshFilter>().sharedMesh = BoxMesh(size);
        go.GetComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null) { name = "Crate" } };
        var rb = go.GetComponent<Rigidbody>();
        rb.mass = 50f;
        rb.isKinematic = true;
        var pickup = go.GetComponent<CargoPickup>();
        pickup.triggerCollider = boxes[0];
        pickup.physicsCollider = boxes[1];
        pickup.rigidbody = rb;
        return go;
    });

    public static void BuildCargo()
    {
        var manager = Obj("CargoManager", null, typeof(CargoManager)).GetComponent<CargoManager>();
        manager.cargoDatas.Add(new CargoManager.CargoData { cargoPrefab = cratePrefab, addToCheckpoints = new List<int> { 1, 2 } });

        // A pooper above every lane, 15 m past gate 2: its crate falls from 3 m to below the
        // water, over and over, until a raft sails into it.
        foreach (var x in laneX)
        {
            var pooper = Obj("CargoPooper", null, new Vector3(x, 3f, gateZ[2] - 15f), typeof(CargoPooper)).GetComponent<CargoPooper>();
            pooper.objectToPoop = cratePrefab;
        }
    }
}
