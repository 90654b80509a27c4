/*
 * Moves the object in a straight line from Start to End over Duration seconds of scaled time, then
 * holds it at End because Lerp clamps the fraction at 1.
 */
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerDemoAnimateMoveScript : MonoBehaviour
    {
        public Vector3 Start;
        public Vector3 End;
        public float Duration;

		private float elapsed;

		private void Update()
		{
			elapsed += Time.deltaTime;
			transform.position = Vector3.Lerp(Start, End, elapsed / Duration);
		}
	}
}
