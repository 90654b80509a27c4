/*
 * Keeps one falling pickup in play at a time. It spawns a copy at this transform, moves it down at
 * a constant 9.81 units per second, and wraps it back to the start once it falls below
 * disappearYPosition. It spawns a new one after the current copy's trigger goes off, which happens
 * when a hold loads it.
 */
using UnityEngine;

public class CargoPooper : MonoBehaviour
{
    GameObject dropping;

    public GameObject objectToPoop;
    public float disappearYPosition = -1;

    CargoPickup pickup;

    void FixedUpdate()
    {
        if(dropping == null)
        {
            dropping = Instantiate(objectToPoop, transform.position, transform.rotation);

            pickup = dropping.GetComponent<CargoPickup>();

            return;
        }

        // Loaded cargo belongs to the hold now, so it is released and a fresh one spawns next
        // step.
        if(!pickup.triggerCollider.enabled)
        {
            dropping = null;

            return;
        }

        dropping.transform.Translate(Vector3.down * 9.81f * Time.fixedDeltaTime);

        if(dropping.transform.position.y < disappearYPosition)
        {
            dropping.transform.position = transform.position;
        }
    }
}
