/*
 * Finds which points of a regular 0.25-unit grid lie inside the mesh colliders under this object,
 * building a voxel point cloud of the hull. GenerateHullData runs as a coroutine: it takes the
 * combined bounds of the child MeshColliders, pads them, tests each grid point with IsInsideMesh,
 * and stores hits in pointData along with its three size fields. Results are looked up in and
 * written to StabilityCache, keyed by the meshes and their local transforms, so a cache hit skips
 * the raycasting. pointData is assigned only when the coroutine finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class MeshStabilityCalculator : MonoBehaviour
{
    public bool doneCalculating = false;
    [System.NonSerialized]
    public Result lastResult;
    [System.NonSerialized]
    public GZResult lastGZResult;
    JerryCanData jcd;
    [System.NonSerialized]
    public Vector3[,,] pointData;
    [System.NonSerialized]
    public int pointDataSizeX;
    [System.NonSerialized]
    public int pointDataSizeY;
    [System.NonSerialized]
    public int pointDataSizeZ;

    /// <summary>
    /// Grid step in world units, so each voxel is 0.25 on a side.
    /// </summary>
    public const float VOXEL_SIZE            = 0.25f;
    public const float VOXEL_WEIGHT          = 125.85f;
    public enum RESULT_DISPLAY_MODE{ ABOVE, BELOW, WATER_LINE, ABOVE_AND_BELOW, ALL }
    public RESULT_DISPLAY_MODE resultDisplayMode;
    public enum HULL_WEIGHT_CALCULATION_TYPE { VOXEL_WEIGHT, FIXED_VALUE }
    public float fixedWeightValue = 8000f;
    [SerializeField]
    public Transform weightsHolder;
    [SerializeField]
    public HULL_WEIGHT_CALCULATION_TYPE hullWeightCalculationType;
    [FormerlySerializedAs("skipSteps")]
    [Range(1,200)]
    public int pointCloudDisplaySkipSteps = 10;
    [SerializeField]
    public bool overrideCentreOfGravity = false;
    [SerializeField]
    public Vector3 centreOfGravity;
    private const int GZ_CURVE_STEPS = 120;
    public string stabilityDatabaseVesselName;
    static void ThreadProc(string bla, bool what)
    {
        System.Threading.Thread.Sleep(5000);
    }

    public void GenerateLoadData()
    {
    }

    /// <summary>
    /// Reused hit buffers for IsInsideMesh. RaycastNonAlloc returns at most 256 hits per ray, so
    /// any hits past that are not seen.
    /// </summary>
    RaycastHit[] _hitsUp = new RaycastHit[256];
    RaycastHit[] _hitsDown = new RaycastHit[256];

    /// <summary>
    /// Each point test casts two rays, and the coroutine yields a frame after a batch of tests so
    /// large hulls spread over many frames.
    /// </summary>
    public IEnumerator GenerateHullData(int maxRaysPerFrame = 1000)
    {
        int layerMask = LayerMask.GetMask("StabilityCalculator");
        jcd = new JerryCanData();
        jcd.height =VOXEL_SIZE;
        jcd.width = VOXEL_SIZE;
        jcd.length = VOXEL_SIZE;
        if (hullWeightCalculationType == HULL_WEIGHT_CALCULATION_TYPE.VOXEL_WEIGHT)
        {
            // Weight scales by voxel volume: 125.85 × 0.25³ = 1.96640625 per voxel. With
            // FIXED_VALUE the weight is set after the scan instead, once the voxel count is known.
            jcd.weight = VOXEL_WEIGHT * (jcd.width * jcd.height * jcd.length);
        }
        jcd.zwrtpnt_height = -jcd.height * VOXEL_SIZE;
        jcd.zwrtpnt_width = 0;
        jcd.zwrtpnt_length = 0;

        Vector3 min = Vector3.one * float.PositiveInfinity;
        Vector3 max = Vector3.one * float.NegativeInfinity;
        var meshColliders = GetComponentsInChildren<MeshCollider>();
        Mesh[] meshes = new Mesh[meshColliders.Length];
        Vector3[] positions = new Vector3[meshColliders.Length];
        Vector3[] scales = new Vector3[meshColliders.Length];
        Quaternion[] rotations = new Quaternion[meshColliders.Length];
        for (int i = 0; i < meshColliders.Length; i++)
        {
            var item = meshColliders[i];
            min = Vector3.Min(min, item.bounds.min);
            max = Vector3.Max(max, item.bounds.max);
            meshes[i] = item.sharedMesh;
            positions[i] = item.transform.localPosition;
            scales[i] = item.transform.localScale;
            rotations[i] = item.transform.localRotation;
        }
        // The key holds each collider's shared mesh and local transform, in the order
        // GetComponentsInChildren returned them.
        StabilityCache.Key cacheKey = new StabilityCache.Key() { meshes = meshes, positions = positions, scales = scales, rotations = rotations };
        StabilityCache.CacheEntry cachedEntry = StabilityCache.GetCachedEntry(cacheKey);

        // Snaps the bounds outward to the quarter-unit grid, so min.x 1.13 floors to 1.0 and max.x
        // 2.31 ceils to 2.5.
        float round = 4;
        min.x = Mathf.Floor(min.x * round) / round;
        min.y = Mathf.Floor(min.y * round) / round;
        min.z = Mathf.Floor(min.z * round) / round;

        max.x = Mathf.Ceil(max.x * round) / round;
        max.y = Mathf.Ceil(max.y * round) / round;
        max.z = Mathf.Ceil(max.z * round) / round;

        int xInd = 0;
        int yInd = 0;
        int zInd = 0;

        // Pads by one and a half voxels on each side, so the outermost samples lie outside the
        // collider bounds. Continuing the example, x runs from 0.625 to 2.875, giving ceil(2.25 /
        // 0.25) = 9 cells.
        max += Vector3.one * VOXEL_SIZE / 2f;
        min -= Vector3.one * VOXEL_SIZE / 2f;

        max += Vector3.one * VOXEL_SIZE;
        min -= Vector3.one * VOXEL_SIZE;


        List<Vector3> pointsInMesh = new List<Vector3>();
        // Position and rotation only, so stored points keep world-size spacing even if this object
        // is scaled.
        Matrix4x4 nonScaledGameObjectMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        int maxXInd = Mathf.CeilToInt((max.x - min.x) / jcd.width);
        int maxYInd = Mathf.CeilToInt((max.y - min.y) / jcd.height);
        int maxZInd = Mathf.CeilToInt((max.z - min.z) / jcd.length);
        Vector3[,,] xyz = new Vector3[maxXInd, maxYInd, maxZInd];
        // Positive infinity marks empty cells, telling them apart from a real point at the origin.
        ClearArray(ref xyz, maxXInd, maxYInd, maxZInd);

        if (cachedEntry != null)
        {
            // On a cache hit the cached array is used as is and the voxel weight is set to 1.
            xyz = cachedEntry.pointData;
            jcd.weight = 1f;

            maxXInd = xyz.GetLength(0);
            maxYInd = xyz.GetLength(1);
            maxZInd = xyz.GetLength(2);
        }
        else
        {
            int framesPassedForCalculation = 0;
            int c0 = 0;
            int totalRays = 0;
            // xInd, yInd and zInd advance with the float coordinates, and yInd and zInd reset at
            // the start of each new row.
            for (float x = min.x; x < max.x; x += jcd.width)
            {
                yInd = 0;
                for (float y = min.y; y < max.y; y += jcd.height)
                {
                    zInd = 0;
                    for (float z = min.z; z < max.z; z += jcd.length)
                    {
                        if (IsInsideMesh(new Vector3(x, y, z), layerMask))
                        {
                            Vector3 localPoint = nonScaledGameObjectMatrix.inverse.MultiplyPoint(new Vector3(x, y, z));
                            pointsInMesh.Add(localPoint);
                            xyz[xInd, yInd, zInd] = localPoint;
                        }
                        totalRays++;
                        // c0 is compared before it is incremented, so a yield comes after
                        // maxRaysPerFrame + 2 tests, which is every 1002 tests with the default of
                        // 1000.
                        if (c0++ > maxRaysPerFrame)
                        {
                            yield return null;
                            c0 = 0;
                            framesPassedForCalculation++;
                        }
                        zInd++;
                    }
                    yInd++;
                }
                xInd++;
            }


            Debug.Log(totalRays.ToString() + " hittests done over " + framesPassedForCalculation.ToString() + " frames.");
            if (hullWeightCalculationType == HULL_WEIGHT_CALCULATION_TYPE.FIXED_VALUE)
            {
                // Spreads the fixed total over the voxels found, so 8000 over 4000 voxels gives 2
                // per voxel.
                jcd.weight = fixedWeightValue / pointsInMesh.Count;
            }
            StabilityCache.CreateCacheEntry(new StabilityCache.CacheEntry() { pointData = xyz, key = cacheKey });
        }

        // Assigned only at the end, so code reading these fields while the coroutine runs sees the
        // previous grid.
        pointData = xyz;
        pointDataSizeX = maxXInd;
        pointDataSizeY = maxYInd;
        pointDataSizeZ = maxZInd;
    }

    // Method to clear all element values in a Vector3 3D array
    static void ClearArray(ref Vector3[,,] target, int xSize, int ySize, int zSize)
    {
        Vector3 infinityVal = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        for (int x = 0; x < xSize; x++)
        {
            for (int y = 0; y < ySize; y++)
            {
                for (int z = 0; z < zSize; z++)
                {
                    target[x, y, z] = infinityVal; 
                }
            }
        }
    }

    /// <summary>
    /// A point counts as inside when an upward ray hits a face whose normal points up and a
    /// downward ray hits a face of that same collider whose normal points down.
    /// </summary>
    private bool IsInsideMesh(Vector3 point, int layerMask)
    {
        // Back-face hits are needed because rays cast from inside a closed mesh reach its faces
        // from behind. The global flag is turned off again right after both casts.
        Physics.queriesHitBackfaces = true;
        int upHitCount = Physics.RaycastNonAlloc(point, Vector3.up, _hitsUp, float.MaxValue, layerMask);
        int downHitCount = Physics.RaycastNonAlloc(point, Vector3.down, _hitsDown, float.MaxValue, layerMask);
        Physics.queriesHitBackfaces = false;
        for (int i = 0; i < upHitCount; i++) {
            if (_hitsUp[i].normal.y > 0f) { // we the hit side is up
                for (int j = 0; j < downHitCount; j++) {
                    if (_hitsDown[j].normal.y < 0f && _hitsDown[j].collider == _hitsUp[i].collider) { // the hit side is down
                        return true; // all good, point is inside the mesh
                    }
                }
            }
        }
        return false; // one or more rays hit the wrong side
    }
}
