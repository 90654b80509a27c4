/*
 * Re-renders the assigned reflection probe about thirty times a second, in edit mode as well,
 * using unscaled time so that pausing or slowing the game does not stop the refresh.
 */
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    [ExecuteInEditMode]
    public class WeatherMakerDemoReflectionProbeScript : MonoBehaviour
	{
		public ReflectionProbe ReflectionProbe;
        
		private float seconds;

        private void Update()
        {
            seconds += Time.unscaledDeltaTime;
            if (seconds >= 0.03333333333333333333333333333333f)
            {
                // Resetting to zero drops any leftover fraction of a frame, so the real interval
                // can run a little over a thirtieth of a second.
                seconds = 0.0f;
                ReflectionProbe.RenderProbe();
            }
        }
    }
}
