/*
 * Animates a spring booster attached to a crow's nest. Each frame the weights follow the crow's
 * nest at the offset recorded at Start, the spring stretches with the weights' height, and the
 * gear spins with boat speed.
 */
using UnityEngine;

public class SpringBoosterVisuals : MonoBehaviour
{
    public Transform boatBaseTransform;
    public STDBoatController boatController;
    public Transform crowsNest;
    public Transform weightsBaseTransform;
    public Transform springTransform;
    public Transform gearTransform;

    Vector3 localOffset;
    float maxY;

    void Start()
    {
        localOffset = boatBaseTransform.InverseTransformPoint(weightsBaseTransform.position) - boatBaseTransform.InverseTransformPoint(crowsNest.position);
        // The starting height is the reference for spring scale 1; for example, with maxY 2, a
        // height of 1 gives y scale 0.5. A starting height of zero would make the scale divide by
        // zero.
        maxY = weightsBaseTransform.localPosition.y;
    }

    public void LateUpdate()
    {
        weightsBaseTransform.localPosition = crowsNest.localPosition + localOffset - transform.localPosition;

        springTransform.localScale = new Vector3(1.0f, weightsBaseTransform.localPosition.y / maxY, 1.0f);

        // The gear turns 10 degrees per second for each unit of boat speed, in the negative
        // direction about its own Y axis.
        gearTransform.Rotate(0.0f, -boatController.boatRigidbody.velocity.magnitude * Time.deltaTime * 10.0f, 0.0f, Space.Self);

        // Keeps this object's children active only while the crow's nest is; this object stays
        // active so that it keeps checking.
        if(crowsNest.gameObject.activeSelf != springTransform.gameObject.activeSelf)
        {
            foreach (Transform child in transform)
                child.gameObject.SetActive(crowsNest.gameObject.activeSelf);
        }
    }
}
