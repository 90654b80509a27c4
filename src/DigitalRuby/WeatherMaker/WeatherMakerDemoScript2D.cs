/*
 * Lets the arrow keys pan the main camera sideways by a tenth of the visible view width per
 * second, whatever the zoom. Left wins when both keys are held.
 */
using UnityEngine;

namespace DigitalRuby.WeatherMaker
{
    public class WeatherMakerDemoScript2D : MonoBehaviour
    {
        private void Start()
        {
            
        }

		private void Update()
		{
            // Camera.main is null when no camera is tagged MainCamera, and the script then does
            // nothing.
            if (Camera.main == null)
            {
                return;
            }

            // move the camera right/left
            Vector3 bl = Camera.main.ViewportToWorldPoint(Vector3.zero);
            // The view width in world units is the x of the top-right viewport corner minus the x
            // of the bottom-left corner.
            float distance = Camera.main.ViewportToWorldPoint(Vector3.one).x - bl.x;

            if (Input.GetKey(KeyCode.LeftArrow))
            {
                Camera.main.transform.Translate(Time.deltaTime *  -(distance * 0.1f), 0.0f, 0.0f);
            }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                Camera.main.transform.Translate(Time.deltaTime * (distance * 0.1f), 0.0f, 0.0f);
            }
		}
	}
}
