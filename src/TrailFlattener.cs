/*
 * In each late update, moves every point of the listed trails to the water height plus offset, so
 * the trails lie flat on the water.
 */
using UnityEngine;

public class TrailFlattener : MonoBehaviour
{
	public float offset = -0.05f;
	Vector3[] positions = new Vector3[2048];
	public TrailRenderer[] lineRenderers;
	
	public void LateUpdate()
	{
		var heightOffset = WaterController.current.waterHeightOffset + offset;

		for (var i = 0; i < lineRenderers.Length; i++) {
			var posCount = lineRenderers[i].GetPositions(positions);

			for (var ii = 0; ii < posCount; ii++) {
				positions[ii].y = heightOffset;
			}
			
			lineRenderers[i].SetPositions(positions);
		}
	}
}
