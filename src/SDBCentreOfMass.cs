/*
 * Forces the sibling Rigidbody's centre of mass to a fixed local point every physics step, and
 * draws that point as a gizmo.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SDBCentreOfMass : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireSphere(centerOfMass, 0.15f);
    }

    public Vector3 centerOfMass;
    Rigidbody rigidbody;

    void Start()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    void FixedUpdate()
    {
        rigidbody.centerOfMass = centerOfMass;
    }
}
