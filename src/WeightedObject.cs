/*
 * Holds a weight and reports, on each call, whether the object has moved since the previous call.
 */
using UnityEngine;

public class WeightedObject : MonoBehaviour {
	public float weight;
	private Vector3 lastPosition;
	public bool PositionChanged () {
		Vector3 pos = transform.position;
		// lastPosition starts at zero, so the first call returns true unless the object sits at
		// the origin.
		if (pos != lastPosition) {
			lastPosition = pos;
			return true;
		}
		return false;
	}
}
