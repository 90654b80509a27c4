/*
 * Test component for physics contacts. While another body keeps touching this object's collider,
 * it draws each contact normal in the scene view and logs one line per contact. A static helper
 * checks whether a point lies inside or on a collider. Each physics step, FixedUpdate looks up
 * every rigidbody in the scene and its box collider.
 */
using UnityEngine;

public class STest : MonoBehaviour {
	public float waterTrans = 0.5f;

    public Vector3 minForce = Vector3.zero;
    public Vector3 maxForce = new Vector3(0, 9.81f, 0);
    public float aboveWaterDrag = 0.05f;
    public float belowWaterDrag = 5f;
    public float aboveWaterAngularDrag = 0.05f;
    public float belowWaterAngularDrag = 0.05f;
    public float resolution = 0.1f;
    public float deflect = 1f;
    public float reduce = 1f;
    // Start is called before the first frame update
    void Start() {
    }

	public ForceMode forceMode;
	void OnCollisionStay(Collision other) {
		for (int i = 0; i < other.contactCount; i++) {
			Debug.DrawRay(other.GetContact(i).point, other.GetContact(i).normal);
			Debug.Log("Hoi");
		}
	}

	public static bool IsPointWithinCollider(Collider collider, Vector3 point) {
		// ClosestPoint returns the point itself when it lies inside or on the collider, so a
		// distance near zero means the point is contained.
		return (collider.ClosestPoint(point) - point).sqrMagnitude < Mathf.Epsilon;
	}

    private void FixedUpdate() {
		Rigidbody[] boats = GameObject.FindObjectsOfType<Rigidbody>();
		foreach (Rigidbody boat in boats) {
			BoxCollider bc = boat.GetComponent<BoxCollider>();
		}
    }
}
