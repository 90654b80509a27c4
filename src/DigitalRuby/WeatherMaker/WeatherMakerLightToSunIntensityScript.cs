/*
 * Keeps a light's intensity no brighter than the sun's current light and no dimmer than
 * LightMinIntensity. Start caches the required Light and, when LightIntensity is zero or less,
 * takes the light's own intensity as the target. Update then applies the limit each frame, but
 * only while a sun light exists.
 */
using System;
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    [RequireComponent(typeof(UnityEngine.Light))]
    public class WeatherMakerLightToSunIntensityScript : MonoBehaviour
	{
        [Range(0.0f, 8.0f)]
        public float LightMinIntensity;

        [Range(0.0f, 8.0f)]
        public float LightIntensity = 0.35f;

        private UnityEngine.Light _light;

        private void Start()
        {
            _light = GetComponent<UnityEngine.Light>();
            if (LightIntensity <= 0.0f)
            {
                LightIntensity = _light.intensity;
            }
        }

        private void Update()
        {
            if (WeatherMakerLightManagerScript.Instance != null && WeatherMakerLightManagerScript.Instance.SunPerspective != null)
            {
                // With LightIntensity 0.35 and min 0.1, a sun of 1.0 gives 0.35, a sun of 0.2
                // gives 0.2, and a sun of 0.05 gives 0.1, because the minimum wins.
                _light.intensity = Mathf.Clamp(LightIntensity, LightMinIntensity,
                    Mathf.Max(LightMinIntensity, Mathf.Min(LightIntensity, WeatherMakerLightManagerScript.Instance.SunPerspective.Light.intensity)));
            }
        }
    }
}
