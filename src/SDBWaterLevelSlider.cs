using UnityEngine;
using UnityEngine.UI;

public class SDBWaterLevelSlider : MonoBehaviour
{
	public Slider slider;
	public Rigidbody rigidbody;

	public float minWeight;
	public float maxWeight;

	// Use this for initialization
	void Start ()
	{
		// Maps the slider's 0..1 value linearly onto mass, for example 0.5 gives the midpoint
		// weight.
		slider.onValueChanged.AddListener(delegate(float value)
		{
			rigidbody.mass = Mathf.Lerp(minWeight, maxWeight, value);
		});
	}	
	
	// Update is called once per frame
	void Update () {
		
	}
}
