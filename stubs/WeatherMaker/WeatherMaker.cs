// Stand-in for the Weather Maker weather/renderer asset: only the types and fields the game's scripts use.
// No weather is rendered; public fields are there for a scene builder to fill in.
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
	public class WeatherMakerScript : MonoBehaviour
	{
		public static WeatherMakerScript Instance { get; private set; }

		/// <summary>The active cloud manager, normally a WeatherMakerCloudManagerScript.</summary>
		public MonoBehaviour CloudManager;

		void OnEnable() { Instance = this; }
		void OnDestroy() { if( Instance == this ) Instance = null; }
	}

	public class WeatherMakerCloudManagerScript : MonoBehaviour
	{
		public WeatherMakerCloudScript CloudScript = new WeatherMakerCloudScript();
	}

	[System.Serializable]
	public class WeatherMakerCloudScript
	{
		public WeatherMakerCloudProfileScript CloudProfile;
	}

	public class WeatherMakerCloudProfileScript : ScriptableObject
	{
	}

	public class WeatherMakerLightManagerScript : MonoBehaviour
	{
		public static WeatherMakerLightManagerScript Instance { get; private set; }

		/// <summary>The sun as seen by the perspective camera; null until a scene builder sets it.</summary>
		public WeatherMakerCelestialObject SunPerspective;

		void OnEnable() { Instance = this; }
		void OnDestroy() { if( Instance == this ) Instance = null; }
	}

	[System.Serializable]
	public class WeatherMakerCelestialObject
	{
		public UnityEngine.Light Light;
	}
}
