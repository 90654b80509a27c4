/*
 * Drags this object to the first touch's screen position while that touch moves, and shrinks it to
 * 0.75 scale while a second touch is down, restoring full scale on release.
 */
using UnityEngine;

public class SDBInput : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
		if (Input.touchCount > 0) {
			var touch = Input.GetTouch(0);
			if (touch.phase == TouchPhase.Moved) {
				var position = touch.position;
				transform.position = position;
			}

			if (Input.touchCount == 2) {
				touch = Input.GetTouch(1);
				
				if (touch.phase == TouchPhase.Began) {
					transform.localScale = new Vector3( 0.75f, 0.75f, 0.75f );
				}
				
				if (touch.phase == TouchPhase.Ended) {
					transform.localScale = new Vector3( 1f, 1f, 1f );
				}
			}
		}
	}
}
