/*
 * Bobs the object on a sine of time around its start position while its scale swings between half
 * and full size, and pushes any rigidbody inside its trigger with a fixed force at its centre.
 * Start randomises the speed and the height.
 */
using UnityEngine;

public class Wave : MonoBehaviour
{
	public Vector3 force;
	public float timeMultiplier;
	public float waveHeight;
	
	private Vector3 originalPosition;
	private Vector3 originalScale;
	private Vector3 minScale;

	void Start()
	{
		originalPosition = transform.position;
		timeMultiplier += Random.Range(-0.5f, 0.5f);
		waveHeight *= Random.Range(0.75f, 1.25f);
		originalScale = transform.localScale;
		minScale = originalScale * 0.5f;
	}

	void OnTriggerStay(Collider col)
	{
		col.attachedRigidbody.AddForceAtPosition(force, transform.position);
	}
	
	void LateUpdate()
	{
		transform.position = originalPosition + (Vector3.up * Mathf.Sin(Time.time * timeMultiplier) * waveHeight);
		transform.localScale = minScale + (originalScale - minScale) * Mathf.Abs(Mathf.Sin(Time.time * timeMultiplier));
	}
}
