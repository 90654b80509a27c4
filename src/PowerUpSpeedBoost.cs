/*
 * Gives a one-off push along this object's forward axis to a boat whose main collision shape
 * enters the trigger, and plays the jump-pad sound.
 */
using UnityEngine;

public class PowerUpSpeedBoost : MonoBehaviour
{
    public float boostForce;
    private void OnTriggerEnter(Collider other)
    {
        //check if it actually collided with the boat
        if (other.CompareTag("VesselMainCollisionShape") == false)
            return;

        if (other.GetComponentInParent<STDBoatController>() == null)
            return;

        if(other.attachedRigidbody)
        {
            other.attachedRigidbody.AddForce(transform.forward * boostForce);
            AudioDatabase.instance.jumpPadActivate.PlayUI();
        }
    }
    
}
