/*
 * Gives a rough stability estimate for jerry cans laid out on a grid. Calculate scales each can's
 * grid position by the fixed can size to find the bounding box of the whole group. It then works
 * out the filled share of that box and a capacity per unit of depth, and compares these with the
 * total weight and its centre of gravity. Only diepgang, slagzij, trimhoek and the sunk flag are
 * computed; the other result fields keep their defaults, and the curve array comes back empty.
 */
using System;
using UnityEngine;

public class StabPhysics {
	private const int MAX_JERRY_CANS = 100;
	private const int MAX_STAB_CURVE_SAMPLES = 20;

	[NonSerialized]
	private JerryCan[] jerryCans = new JerryCan[MAX_JERRY_CANS];
	[NonSerialized]
	private StabilityCurve[] stabilityCurves = new StabilityCurve[MAX_STAB_CURVE_SAMPLES];

	[System.Serializable]
	public class JerryCan {
		public Vector3 position;
		public readonly static Vector3 size = new Vector3(2, 1, 1);
		public float fillPercentage;
		public bool punctured;
	}

	public class StabilityCurve {
		public float hellingsHoek;
		public float oprichtende_stabiliteits_arm;
		public float kenterende_arm_tgv_wind;
		public float kenterende_arm_tgv_zeegang;
		public float trimhoek;
	}

	public class StabilityParameters {
		public float totaal_gewicht;
		public Vector3 totaal_zwpt;
		public float zeil_oppervlak;
		public float zeil_zwphoogte;
		public float windkracht_beaufort;
		public float golfHoogte;
		public float golfLengte;
		public float golfRichting;
		public JerryCan[] jerryCans;
	}

	public class StabilityResults {
		public float cA;
		public float cB;
		public float cC;
		public float cD;
		public StabilityParameters parameters;
		public float diepgang;
		public float slagzij;
		public float trimhoek;
		public bool sunkByWeight = false;
		public bool capsized = false;
		public Vector3 M;
		public Vector3 G;
		public Vector3 Z;
		public StabilityCurve[] stabilityCurves;
		public float metacenterhoogte;
		public float oppervlak_tot_30;
		public float oppervlak_tot_40;
		public float oppervlak_tussen_30en40;
		public float hoek_vd_top;
		public float maximale_stabiliteitsarm;
		public float rol_amplitude;
		public float stamp_amplitude;
		public float domp_amplitude;
		public float rol_fase;
		public float stamp_fase;
		public float domp_fase;
		public float minuten_tot_omslaan;
	};

	public static StabilityResults Calculate(StabilityParameters parameters) {
		StabilityResults results = new StabilityResults();

		Vector3 bottomLeft = Vector3.one * Mathf.Infinity;
		Vector3 topRight = Vector3.one * -Mathf.Infinity;
		float w;
		Vector3 n;
		float e;
		float t;

		w = parameters.totaal_gewicht;
		results.sunkByWeight = false;
		results.capsized = false;

		// With an empty can array the bounds stay infinite, and the values derived from them
		// become NaN.
		for (int i = 0; i < parameters.jerryCans.Length; i++) {
			JerryCan jc = parameters.jerryCans[i];
			// Grid positions are turned into world units, so cell (3,0,1) becomes (6,0,1) with the
			// 2×1×1 can size.
			Vector3 jcPosition = new Vector3(jc.position.x * JerryCan.size.x, jc.position.y * JerryCan.size.y, jc.position.z * JerryCan.size.z);
			bottomLeft = Vector3.Min(bottomLeft, jcPosition);
			topRight = Vector3.Max(topRight, jcPosition);
		}

		// One can size is added so the extent covers the last can as well; cans at x 0 and 6 give
		// n.x = 8.
		n = new Vector3(
			topRight.x - bottomLeft.x + JerryCan.size.x,
			topRight.y - bottomLeft.y + JerryCan.size.y,
			topRight.z - bottomLeft.z + JerryCan.size.z); //dimenties van het hele geheel

		// rho is the share of the box volume filled by cans, 1 for a solid block. For example,
		// four cans of volume 2 in a 4×1×2 box give 8 / 8 = 1, so e = 4 × 2 × 1 = 8.
		float rho = (parameters.jerryCans.Length * JerryCan.size.x * JerryCan.size.y * JerryCan.size.z) / (n.x * n.y * n.z); //"gemiddelde"
		e = (n.x * n.z * rho); //overal 'evenredig' met de hoeveelheid blik
		t = (n.x / 2.0f);
		Debug.Log(rho + ", " + e + ", " + w);

		// The sunk flag is set when the weight exceeds e times the full height n.y.
		if (e * n.y < parameters.totaal_gewicht) {
			results.sunkByWeight = true;
		}

		// With e = 8 and a weight of 4, diepgang is 0.5.
		results.diepgang = (w / e);
		results.slagzij = parameters.totaal_zwpt.z * 10.0f;
		// t is half of n.x, measured from zero and not from bottomLeft.
		results.trimhoek = parameters.totaal_zwpt.x - t;
		results.stabilityCurves = new StabilityCurve[0];

		return results;
	}
}
