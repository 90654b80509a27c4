/*
 * On each gizmo draw, feeds the inspector values to StabPhysics.Calculate, stores the parameters
 * and results for viewing, and draws every jerry can as a coloured wire cube, lowered by
 * results.diepgang and tilted by trimhoek and slagzij.
 */
using UnityEngine;

public class Stability : MonoBehaviour
{
	public StabPhysics.StabilityResults lastResults;
	public StabPhysics.StabilityParameters lastParameters;
	public float totaalGewicht = 11.5f;
	public Vector3 zwpt = new Vector3( 10, 0, 5 );

	public StabPhysics.JerryCan[] jerryCans;

	private void OnDrawGizmos()
	{
		var parameters = new StabPhysics.StabilityParameters();
		parameters.totaal_gewicht = totaalGewicht;
		parameters.totaal_zwpt = zwpt;
		parameters.jerryCans = jerryCans;

		var results = StabPhysics.Calculate(parameters);
		
		lastParameters = parameters;

		var colors = new Color[] {
			new Color(1f, 0f, 0f),
			new Color(0f, 1f, 0f),
			new Color(0f, 0f, 1f),
			new Color(1f, 1f, 0f),
			new Color(0f, 1f, 1f)
		};

		Gizmos.matrix = Matrix4x4.TRS(new Vector3(0f, -results.diepgang, 0f), Quaternion.Euler(results.trimhoek, 0f, results.slagzij), Vector3.one );
		
		for (var i = 0; i < parameters.jerryCans.Length; i++) {
			var jerryPos = parameters.jerryCans[i].position;
			// Positions are in can units and are scaled by the can size; colours repeat every five
			// cans.
			jerryPos.Scale(StabPhysics.JerryCan.size);
			Gizmos.color = colors[i % colors.Length];
			Gizmos.DrawWireCube(jerryPos, StabPhysics.JerryCan.size);
		}

		lastResults = results;
	}
}
