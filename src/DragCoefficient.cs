/*
 * Sets the rigidbody's linear and angular drag every physics step. A curve, sampled by how well
 * the hull's heading matches its horizontal velocity, blends between the min and max values.
 */
using UnityEngine;

public class DragCoefficient : MonoBehaviour
{
    public AnimationCurve dragCoefficientCurve;

    public float dragMin;
    public float dragMax;

    public float angularDragMin;
    public float angularDragMax;

    public Rigidbody rigidbody;

    public float debug_Last_T_Value;
    
    void FixedUpdate()
    {
        Vector3 forward = rigidbody.velocity;
        forward.y = 0;

        if (forward.magnitude > .1f)
        {
            forward.Normalize();

            // t is the cosine between the heading and the travel direction. The absolute value
            // makes forward and backward equal, and sideways motion gives 0.
            float t = Vector3.Dot(rigidbody.transform.forward, forward);

            float dragCoefficient = dragCoefficientCurve.Evaluate(Mathf.Abs(t));

            // When this object is more than 0.2 above the water, the coefficient is forced to 1,
            // which means full max drag.
            if (transform.position.y > WaterController.current.waterHeightOffset + .2f)
                dragCoefficient = 1;

            rigidbody.drag = dragMin + dragCoefficient * (dragMax - dragMin);
            rigidbody.angularDrag = angularDragMin + dragCoefficient * (angularDragMax - angularDragMin);
        }
        else
        {
            // Below 0.1 horizontal speed, max drag holds the boat.
            rigidbody.drag = dragMax;
            rigidbody.angularDrag = angularDragMax;
        }
    }
}
