/*
 * At start, swaps the cloud profile of the scene's cloud manager for MaskProfile.
 */
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerDemoScriptCloudMask : MonoBehaviour
    {
        public WeatherMakerCloudProfileScript MaskProfile;

		private void Start()
		{
			(WeatherMakerScript.Instance.CloudManager as WeatherMakerCloudManagerScript).CloudScript.CloudProfile = MaskProfile;
		}
    }
}
