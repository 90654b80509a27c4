/*
 * Produces a buoyancy force for one sphere-shaped float on a shared rigidbody each physics step.
 * The submerged fraction comes from this object's height relative to the water level in
 * WaterController.current, and the force is applied at a point that drops as the float rises.
 */
using UnityEngine;

public class BuoyPhysics : MonoBehaviour
{
    public bool divideBuoyancyForceByScale = false;

    public Rigidbody buoyRigidbody;
    public float amountUnderWater;

    private float rhoWater = 1027f;//kg/m^3
    public float sphereSize = 1f;
    public float forceMultiplier = 1f;

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireSphere(transform.position, sphereSize);

        Gizmos.DrawWireSphere(transform.position - Vector3.up *  (1f - amountUnderWater), .05f);
    }

    private void FixedUpdate()
    {
        float sphereSA = 4 * Mathf.PI * sphereSize * sphereSize;

        // The fraction runs from 1 at y <= water - 1.5*sphereSize to 0 at y >= water +
        // 0.5*sphereSize. For example, with size 1, water 0 and y 0, the clamped term is 0.5/2 +
        // 0.5 = 0.75, which gives 0.25 underwater. The force scales with the sphere's surface area
        // 4*pi*r^2.
        amountUnderWater = 1f - Mathf.Clamp01((transform.position.y - WaterController.current.waterHeightOffset + sphereSize / 2f) / (sphereSize * 2f) + 0.5f);

        buoyRigidbody.AddForceAtPosition(Vector3.up * amountUnderWater * sphereSA * rhoWater * forceMultiplier, transform.position - Vector3.up * (1f - amountUnderWater) * sphereSize);
    }
}
