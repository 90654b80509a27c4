/*
 * Activates this trigger's configured power-up on the BoatPowers component found above the
 * entering boat collider, or below it as a fallback; other colliders are ignored.
 */
using UnityEngine;

public class PowerUpTrigger : MonoBehaviour
{
    public BoatPowers.POWER_UP powerUp;


    private void OnTriggerEnter(Collider other)
    {
        //check if it actually collided with the boat
        if (other.CompareTag("VesselMainCollisionShape") == false)
            return;

        BoatPowers boatPowers = other.GetComponentInParent<BoatPowers>();
        if(boatPowers == null)
        {
            boatPowers = other.GetComponentInChildren<BoatPowers>();
        }

        if (boatPowers == null)
            return;

        boatPowers.Activate(powerUp);
    }
}
