/*
 * Helpers for the stability calculator. CopyVisualRaftToStabilityCalculator deletes the
 * calculator's previous hull and weight copies. It then rebuilds one MeshCollider hull per visual
 * MeshFilter and one WeightedObject per visual weight, posed relative to their source roots.
 * NoiseReductionCopy smooths a curve with a moving average into a new array. ResultsToString
 * formats stability and GZ results as text with invariant number formatting.
 */
using System.Globalization;
using System.Text;
using UnityEngine;

public static class StabilityUtility
{
    // Rebuilds the calculator's collider hulls and weights from the visual raft.
    public static void CopyVisualRaftToStabilityCalculator(MeshStabilityCalculator calc, Transform hullsHolder, Transform visualHulls, Transform weights)
    {
        // Clearing first keeps repeated calls from stacking copies.
        DestroyChildren(hullsHolder);

        int layer = LayerMask.NameToLayer("StabilityCalculator");
        Vector3 holderScale = visualHulls.lossyScale;

        foreach (MeshFilter mf in visualHulls.GetComponentsInChildren<MeshFilter>())
        {
            Transform source = mf.transform;
            Vector3 scale = source.lossyScale;

            GameObject hull = new GameObject(mf.name);
            hull.transform.SetParent(hullsHolder);
            // Same pose relative to hullsHolder as the visual hull has relative to visualHulls.
            hull.transform.localPosition = visualHulls.InverseTransformPoint(source.position);
            hull.transform.localRotation = Quaternion.Inverse(visualHulls.rotation) * source.rotation;
            // Scale is relative to visualHulls: a hull with lossyScale (2, 4, 1) under visualHulls
            // at (2, 2, 1) gets (1, 2, 1).
            hull.transform.localScale = new Vector3(scale.x / holderScale.x, scale.y / holderScale.y, scale.z / holderScale.z);
            hull.layer = layer;

            MeshCollider meshCollider = hull.AddComponent<MeshCollider>();
            // The collider uses the same mesh object as the visual hull, not a copy.
            meshCollider.sharedMesh = mf.sharedMesh;
        }

        DestroyChildren(calc.weightsHolder);

        foreach (WeightedObject w in weights.GetComponentsInChildren<WeightedObject>())
        {
            GameObject copy = new GameObject(w.name);
            copy.transform.SetParent(calc.weightsHolder);
            // Only position and weight are copied; the copy keeps default rotation and scale.
            copy.transform.localPosition = weights.InverseTransformPoint(w.transform.position);

            WeightedObject weight = copy.AddComponent<WeightedObject>();
            weight.weight = w.weight;
        }
    }

    private static void DestroyChildren(Transform parent)
    {
        // Walks backwards because DestroyImmediate removes each child at once, shifting the later
        // indices.
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            Object.DestroyImmediate(parent.GetChild(i).gameObject);
        }
    }

    // Moving average over a window of `step` samples around each one, shorter at the ends.
    public static float[] NoiseReductionCopy(float[] curve, int step)
    {
        if (curve == null)
        {
            return null;
        }

        float[] copy = new float[curve.Length];

        if (step <= 1)
        {
            System.Array.Copy(curve, copy, curve.Length);
            return copy;
        }

        // Step 3 gives one sample on each side. An even step leans forward, so step 4 takes one
        // before and two after.
        int before = (step - 1) / 2;
        int after = step / 2;

        for (int i = 0; i < curve.Length; i++)
        {
            // Near the ends the window is clipped, and the average divides by the samples actually
            // summed. For example, [0, 3, 6, 3] with step 3 becomes [1.5, 3, 4, 4.5].
            int from = Mathf.Max(0, i - before);
            int to = Mathf.Min(curve.Length - 1, i + after);

            float sum = 0f;
            for (int j = from; j <= to; j++)
            {
                sum += curve[j];
            }

            copy[i] = sum / (to - from + 1);
        }

        return copy;
    }

    public static string ResultsToString(Result result, GZResult gz)
    {
        // Invariant culture keeps the decimal point a dot whatever the machine's locale.
        CultureInfo c = CultureInfo.InvariantCulture;
        StringBuilder sb = new StringBuilder();

        if (result != null)
        {
            sb.Append("Weight: ").Append(result.totaal_gewicht.ToString("0.0", c)).Append(" kg\n");

            if (result.zwaartepunt != null)
            {
                V3 cog = result.zwaartepunt;
                sb.Append(string.Format(c, "Centre of gravity: ({0:0.00}, {1:0.00}, {2:0.00})\n", cog.x, cog.y, cog.z));
            }

            sb.Append("Heel: ").Append(result.roll.ToString("0.0", c)).Append("°\n");
            sb.Append("Trim: ").Append(result.trim.ToString("0.0", c)).Append("°\n");
        }

        if (gz != null && gz.theta_vector != null && gz.GZ_curve != null)
        {
            sb.Append("GZ:\n");

            // Only pairs present in both arrays are printed.
            int count = Mathf.Min(gz.theta_vector.Length, gz.GZ_curve.Length);
            for (int i = 0; i < count; i++)
            {
                // theta_vector is in radians; + 0f turns a rounded -0 into 0.
                float degrees = Mathf.Round(gz.theta_vector[i] * Mathf.Rad2Deg) + 0f;
                // Degrees are right-aligned in four characters, so 30° with arm 0.123 prints as "
                // 30°: 0.123".
                sb.Append(string.Format(c, "{0,4:0}°: {1:0.000}\n", degrees, gz.GZ_curve[i]));
            }
        }

        return sb.ToString();
    }
}
