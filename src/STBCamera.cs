/*
 * Orbits the camera around watchTargetBase: dragging with the left mouse button changes the two
 * angles, the scroll wheel changes the distance, and the orbit centre and camera position both
 * ease toward their targets each frame.
 */
using UnityEngine;

public class STBCamera: MonoBehaviour {
	public Transform watchTargetBase;
	public float rotationX = 0;
	public float rotationY = 0;
	public float distanceTo = 5;
	
	Vector3 oldCenter;
	
	// Use this for initialization
	void Start () {
		oldCenter = watchTargetBase.position;
		
		// rotationY is the pitch about x and rotationX the yaw about y; the offset lies along the
		// rotated forward axis and is distanceTo units long.
		transform.position = oldCenter + Quaternion.Euler(rotationY, rotationX, 0) * (Vector3.forward * distanceTo);
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetMouseButton(0))
		{
			rotationX += Input.GetAxis("Mouse X");
			rotationY += Input.GetAxis("Mouse Y");
		}
		
		// Each scroll unit changes the distance by 10; a negative distance places the camera on
		// the opposite side of the centre.
		distanceTo += Input.GetAxis("Mouse ScrollWheel")*10;
		
		Vector3 center = watchTargetBase.position;
		int amount = 0;
		if(amount > 0)
		{
			center /= amount;			
		}
		
		Debug.DrawRay(oldCenter, Vector3.up, Color.gray);
		
		// Covers a Time.deltaTime fraction of the remaining gap each frame, for example 1/60 at 60
		// fps, so the centre lags behind a moving target.
		oldCenter = Vector3.Lerp(oldCenter, center, Time.deltaTime); 
		
		Debug.DrawRay(oldCenter, Vector3.up, Color.green);
		
		Vector3 newPosition = oldCenter + Quaternion.Euler(rotationY, rotationX, 0) * (Vector3.forward * distanceTo);
		// Keeps the camera at least 1 unit up in world space.
		newPosition.y = newPosition.y < 1 ? 1 : newPosition.y;
		transform.position = Vector3.Lerp(transform.position, newPosition, Time.deltaTime);
		transform.LookAt(oldCenter);
	}
}
