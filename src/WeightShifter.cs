/*
 * Turns the object about its local Y axis with the joystick's horizontal look axis, at up to 90
 * degrees a second, kept between minYaw and maxYaw.
 */
using UnityEngine;

public class WeightShifter : MonoBehaviour
{
	public FixedJoint joint;

	public float minYaw;
	public float maxYaw;
	public float wantedAngle;

	// Update is called once per frame
	void Update()
	{
		wantedAngle = Mathf.Clamp(wantedAngle - Input.GetAxis("Joystick Look X") * 90 * Time.smoothDeltaTime, minYaw, maxYaw);
		transform.localEulerAngles = new Vector3(0, wantedAngle, 0);
	}
}
