/*
 * Spins the object about its own up axis at RotationSpeed degrees per second.
 */
using System;
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerDemoScriptRotateYScript : MonoBehaviour
    {
        [Tooltip("Rotation speed")]
        [Range(0.0f, 1000.0f)]
        public float RotationSpeed = 10.0f;

		private void Update()
		{
			transform.Rotate(Vector3.up, Time.deltaTime * RotationSpeed, Space.Self);
		}
	}
}
