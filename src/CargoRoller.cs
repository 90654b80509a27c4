/*
 * Slides rollingTransform along its local X according to how far this object's right axis tilts,
 * keeping it within min..max. It then moves a child FixedJoint's connected anchor to the same
 * point.
 */
using UnityEngine;

public class CargoRoller : MonoBehaviour
{
    public float rollSpeed = .2f;
    public float min, max;

    public Transform rollingTransform;
  
    void OnDrawGizmosSelected()
    {
        if (rollingTransform == null)
            return;

        Gizmos.DrawLine(rollingTransform.TransformPoint(new Vector3(min, 0, 0)), rollingTransform.TransformPoint(new Vector3(max, 0, 0)));
    }

    void Start()
    {

    }

    void FixedUpdate()
    {
        Vector3 newPosition = rollingTransform.localPosition;

        // With rollSpeed 0.2, right.y 0.5 and a 0.02 step, this gives 0.002 per step. A positive
        // right.y slides the transform toward min.
        float yRotation = transform.right.y * rollSpeed * Time.fixedDeltaTime;
        // Dead zone: tilts under 0.25 in right.y are ignored so a level boat does not creep.
        if (Mathf.Abs(yRotation) < 0.25f * rollSpeed * Time.fixedDeltaTime)
            return;
        newPosition.x -= yRotation;

        newPosition.x = Mathf.Clamp(newPosition.x, min, max);
        // Only X is kept, so the roller stays on its line.
        newPosition.z = 0;
        newPosition.y = 0;

        rollingTransform.localPosition = newPosition;

        // A joint is looked up every step; without one, only the transform moves.
        FixedJoint joint = GetComponentInChildren<FixedJoint>();
        if (joint != null)
        {
            joint.connectedAnchor = newPosition;
        }
    }
}
