/*
 * Turns a voxel grid into axis-aligned boxes and runs an external calculation on them.
 * UpdateVoxels reads the point grid of a MeshStabilityCalculator and makes a 0.25-unit cube around
 * every inside point. It then merges runs of neighbouring cubes along z into longer boxes, rotates
 * them half a turn about y and stores them in boxes. Calculate, run as a coroutine, writes the
 * boxes plus gewichtInKilos, breedtezwaartepunt, hoogtezwaartepunt and lengtezwaartepunt as text
 * and sends it through StabilityEngineRequestManager. It parses the reply into lastResult and
 * lastGZResult, or sets lastCalculationFailed. UpdateVoxels must run first for the request to
 * describe the current grid.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Debug = UnityEngine.Debug;

public class PIASEngine {
    public class Box {
        public Vector3 min;
        public Vector3 max;
        /// <summary>
        /// Grid indices of the cell the box came from; Expand uses them to walk along z.
        /// </summary>
        public int x, y, z;
    }
    /// <summary>
    /// Replaced whole by UpdateVoxels and read by Calculate; it starts empty, so a Calculate before
    /// any UpdateVoxels sends a count of 0.
    /// </summary>
    public Box[] boxes = new Box[]{};
    public float gewichtInKilos = 500000f;
	public float breedtezwaartepunt = 0.02f;
	public float hoogtezwaartepunt = 2.8f;
	public float lengtezwaartepunt = 9f;

    const bool mergeBoxes = true;

	public Result lastResult;
	public GZResult lastGZResult;
	public bool lastCalculationFailed = false;

    enum PIAS_ERROR {
	    no_error = 0,		/*!< No error.								*/
	    error_reading_nr_of_boxes = 100,		/*!< Error reading nr of boxes.	*/
	    error_reading_box = 200,				/*!< Error reading boxes.		*/
	    error_nr_of_boxes_exceeded = 300,		/*!< Too many boxes.			*/
	    error_in_calculation = 400,			/*!< Error in calculation.		*/
	    error_reading_weight_and_cog = 500,	/*!< Error reading weight and cog.	*/
	    error_evenwicht_niet_gevonden = 600	/*!< Error evenwicht niet gevonden.	*/
    }

    public void UpdateVoxels(MeshStabilityCalculator ms)
    {
        const float boxSize = 0.25f;

        Vector3 jerryCanSize= new Vector3(boxSize, boxSize, boxSize);
        Vector3 halfJerryCanSize = jerryCanSize / 2.0f;
        List<Box> newBoxes = new List<Box>();
        Dictionary<Vector3, Box> boxLookup = new Dictionary<Vector3, Box>();
        Vector3 maxBoundary = Vector3.one * float.NegativeInfinity;
        Vector3 minBoundary = Vector3.one * float.PositiveInfinity;

        // When the stored sizes disagree with the real array, they are clamped to the smaller
        // value so that the loops below stay in range.
        if (ms.pointDataSizeX != ms.pointData.GetLength(0) || ms.pointDataSizeY != ms.pointData.GetLength(1) || ms.pointDataSizeZ != ms.pointData.GetLength(2))
        {
            ms.pointDataSizeX = Mathf.Min(ms.pointDataSizeX, ms.pointData.GetLength(0));
            ms.pointDataSizeY = Mathf.Min(ms.pointDataSizeY, ms.pointData.GetLength(1));
            ms.pointDataSizeZ = Mathf.Min(ms.pointDataSizeZ, ms.pointData.GetLength(2));
            Debug.LogError("PANIC!"); 
        }

        for (int x = 0; x < ms.pointDataSizeX; x++)
        {
            for (int y = 0; y < ms.pointDataSizeY; y++)
            {
                for (int z = 0; z < ms.pointDataSizeZ; z++)
                {
                    if (ms.pointData.GetLength(0) > x
                        && ms.pointData.GetLength(1) > y
                        && ms.pointData.GetLength(2) > z)
                    {
                        Vector3 point;

                        try
                        {
                            point = ms.pointData[x, y, z];

                        } catch (Exception)
                        {
                            point = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                            Debug.LogError("PANIC!");
                        }

                        // A cell whose x is positive infinity is outside the object and gets no
                        // box.
                        if (point.x != float.PositiveInfinity /*inside object*/)
                        {
                            Box newBox = new Box();
                            newBox.min = point - halfJerryCanSize;
                            newBox.max = point + halfJerryCanSize;
                            newBox.x = x;
                            newBox.y = y;
                            newBox.z = z;

                            minBoundary = Vector3.Min(minBoundary, newBox.min);
                            maxBoundary = Vector3.Max(maxBoundary, newBox.max);
                            newBoxes.Add(newBox);
                            // Keyed by the point so that Expand can find a neighbour cell's box;
                            // Add throws if two inside cells hold the same point.
                            boxLookup.Add(point, newBox);
                        }
                    }
                }
            }
        }
                
        // Each pass merges the run that begins at start, then moves to the next remaining box. The
        // removed boxes share x and y and have a larger z, so they sit later in the list and
        // indices before start do not shift.
        int start = 0;
        while (start < newBoxes.Count)
        {
            start = Expand(newBoxes, start, ms, jerryCanSize, boxLookup) + 1;
        }
                
        // A half turn about y negates x and z of each corner, so after this step min holds the
        // larger x and z values and max the smaller ones.
        Quaternion m90Deg = Quaternion.Euler(0, 180f, 0);
        Vector3 offset = Vector3.zero;

        for (int i = 0; i < newBoxes.Count; i++)
        {
            newBoxes[i].min = (m90Deg * newBoxes[i].min) + offset;
            newBoxes[i].max = (m90Deg * newBoxes[i].max) + offset;
        }

        this.boxes = newBoxes.ToArray();
    }

    /// <summary>
    /// Extends the box at target along +z over every consecutive inside cell and removes those
    /// cells' boxes. For example, inside cells at z 3, 4 and 5 with the same x and y become one box
    /// whose max.z grows by 2 × 0.25 = 0.5. Returns target unchanged.
    /// </summary>
    private static int Expand(List<Box> newBoxes, int target, MeshStabilityCalculator ms, Vector3 jerryCanSize, Dictionary<Vector3, Box> lookup)
    {
        int x = newBoxes[target].x;
        int y = newBoxes[target].y;
        int z = newBoxes[target].z + 1;

        while (z < ms.pointDataSizeZ && ms.pointData[x, y, z].x != float.PositiveInfinity)
        {
            newBoxes[target].max.z += jerryCanSize.z;
            Box otherBox = lookup[ms.pointData[x, y, z]];
            newBoxes.Remove(otherBox);
            z++;
        }

        return target;
    }

    public IEnumerator Calculate() {
		// Sets the invariant culture once, so float ToString and Parse use '.' as the decimal mark
		// whatever the system locale; both the request text and the reply parsing depend on this.
		if (!hasSetupCulture)
		{
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			hasSetupCulture = true;
		}

		lastCalculationFailed = false;

        int noBoxes = boxes.Length;

        StringBuilder sb = new StringBuilder();

        // Request format: the box count; then one line per box with min.x, max.x, min.y, max.y,
        // min.z and max.z separated by four spaces; then one line with the four float fields.
        sb.AppendLine(noBoxes.ToString());

        for(int i = 0; i < noBoxes; i++)
        {
            sb.AppendLine (boxes[i].min.x.ToString() + "    " + 
                           boxes[i].max.x.ToString() + "    " + 
                           boxes[i].min.y.ToString() + "    " + 
                           boxes[i].max.y.ToString() + "    " + 
                           boxes[i].min.z.ToString() + "    " + 
                           boxes[i].max.z.ToString());
        }

        sb.AppendLine (gewichtInKilos.ToString() + 
                              "     " + breedtezwaartepunt.ToString() + 
                              "     " + hoogtezwaartepunt.ToString() + 
                              "     " + lengtezwaartepunt.ToString());
      
		// Waits on the request coroutine, then reads the reply from the static
		// StabilityEngineRequestManager.result; an empty reply counts as failure.
		yield return StabilityEngineRequestManager.Request(sb.ToString(), "");

		if(StabilityEngineRequestManager.result == "")
		{
			lastCalculationFailed = true;
		}
		else
		{
			try
			{
				string[] producedSomething = StabilityEngineRequestManager.result.Split(new char[]{'\n'});
				string[] t_error_code = producedSomething[0].Substring(0,producedSomething[0].IndexOf("#")).Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
				
				// Any code other than "0" (no_error) stops the coroutine here, and the previous
				// lastResult and lastGZResult are kept.
				if(t_error_code[0] != "" + (int)PIAS_ERROR.no_error)
				{
					lastCalculationFailed = true;
					yield break;
				}

				string[] t_mass_and_cog = producedSomething[1].Substring(0,producedSomething[1].IndexOf("#")).Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
				string[] t_gz_length = producedSomething[3].Substring(0,producedSomething[3].IndexOf("#")).Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
			
				Result result = new Result();
				result.totaal_gewicht = float.Parse(t_mass_and_cog[0]);
				result.zwaartepunt = new V3(float.Parse(t_mass_and_cog[1]), float.Parse(t_mass_and_cog[2]), float.Parse(t_mass_and_cog[3]));

				GZResult gzResult = new GZResult();
				int gz_length = int.Parse(t_gz_length[0]);
				gzResult.theta_vector = new float[gz_length];
				gzResult.GZ_curve = new float[gz_length];
				for(int i = 0; i < gz_length; i++)
				{
					string[] t_gz = producedSomething[4+i].Substring(0,producedSomething[4+i].IndexOf("#")).Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
					gzResult.theta_vector[i] = float.Parse(t_gz[0]);
					gzResult.GZ_curve[i] = float.Parse(t_gz[1]);
				}

				string[] t_trim_and_heel = producedSomething[4+(gz_length+0)].Substring(0,producedSomething[4+(gz_length+0)].IndexOf("#")).Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);

				result.roll = float.Parse(t_trim_and_heel[0]);
				result.trim = float.Parse(t_trim_and_heel[1]);
				// diepgang is not in the reply and is always set to 0.
				result.diepgang = 0.0f;

				lastGZResult = gzResult;
				lastResult = result;
				lastCalculationFailed = false;
			}
			catch
			{
				// A missing '#', a short line or an unparsable number lands here, and the earlier
				// results stay in place.
				lastCalculationFailed = true;
			}
		}
    }
    static string path;
    static string file;
    static string arguments;

    static bool hasSetupCulture = false;
}
