/*
 * Loads this cargo into a boat's hold when the boat's main collision shape enters its trigger. On
 * success, it disables the trigger and eases the cargo down onto its slot from 0.3 above.
 */
using Prime31.ZestKit;
using System.Collections.Generic;
using UnityEngine;

public class CargoPickup : MonoBehaviour
{
    public List<Vector3Int> adjacentSlots = new List<Vector3Int>();
    public Collider triggerCollider;
    public Collider physicsCollider;
    public Rigidbody rigidbody;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("VesselMainCollisionShape"))
            return;

        CargoHold thisCargoHold = other.GetComponentInParent<STDBoatController>().GetComponentInChildren<CargoHold>();

        // LoadCargo reparents the object. On failure it stays where it was with the trigger on, so
        // a later entry retries.
        if (thisCargoHold.LoadCargo(gameObject, adjacentSlots))
        {
            triggerCollider.enabled = false;

            Vector3 desiredLocalPosition = transform.localPosition;
            transform.localPosition += Vector3.up * .3f;

            transform.ZKlocalPositionTo(desiredLocalPosition, .1f).setEaseType(EaseType.SineOut).start();
        }
    }
}
