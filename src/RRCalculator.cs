/*
 * Recomputes the boat's stability again and again in a coroutine and pushes each result to the
 * stability UI, the rigidbody and the boat physics. The static activeCalculator acts as a lock so
 * that one instance computes at a time, with a two-second fallback when another holds it. Each
 * pass copies the visual hulls and weights into a MeshStabilityCalculator and builds hull and load
 * data from them. It then turns these into boxes for a PIASEngine, merges the hull and extra
 * weights into one centre of gravity, and runs the engine. A failed run only releases the lock; a
 * successful one applies the results and waits 0.1 s before the next pass.
 */
using BoatTutorial;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RRCalculator : MonoBehaviour
{
    /// <summary>
    /// Only used when smoothCurve is true; it is passed to NoiseReductionCopy as its step.
    /// </summary>
    public int smoothCurveStep = 6;
    public float hullWeight = 10000;
    public STBPlayerStabilityUI playerStabilityUI;
    public STDBoatController boatController;

    public Transform visualsHullsHolder;
    public Transform weightsHolder;

    public bool smoothCurve;
    public bool overrideCentreOfGravity;
    public Vector3 centreOfGravity;

    [Multiline]
    public string resultTextField;

    /// <summary>
    /// Read once per pass. When true, the result's centre of gravity is rotated back 180° about Y
    /// before use.
    /// </summary>
    static bool PIAS_MODE = true;

    Result lastResult;
    GZResult lastGZResult;
    float[] uiGZCurve;

    // Set to true if you need to pause this script
    public static bool pauseRequests = false;

    /// <summary>
    /// Shared by all instances; null means no calculation is in progress.
    /// </summary>
    static RRCalculator activeCalculator;
    public static bool anyCalculatorRunning => activeCalculator != null;

    PIASEngine.Box[] lastPIASBoxes;

    /// <summary>
    /// Converts 0–255 channels into Unity's 0–1 range; for example, alpha 128 becomes about 0.5.
    /// </summary>
    static Color From255(float r, float g, float b, float a = 255.0f) => new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);

    static Color[] colors = new Color[]
    {
        From255(255f, 100f, 100f, 128f),
        From255(255f, 200f, 70f, 128f),
        From255(97f, 179f, 226f, 128f),
        From255(201f, 120f, 235f, 128f),
        From255(60f, 225f, 100f, 128f)
    };

    private void OnDrawGizmos()
    {
        if (lastPIASBoxes == null)
            return;

        for (int i = 0; i < lastPIASBoxes.Length; i++)
        {
            var box = lastPIASBoxes[i];

            // Colours cycle through the five entries, so box 5 reuses the first colour.
            Gizmos.color = colors[i % colors.Length];
            // DrawCube takes a centre and a size. The centre is min plus half the extent.
            Gizmos.DrawCube(box.min + (box.max - box.min) / 2.0f, box.max - box.min);
        }
    }

    private void OnDestroy()
    {
        // Frees the lock so other instances do not have to wait out their fail-safe.
        if(activeCalculator == this)
        {
            Debug.LogError("I'm the active calculator but I'm getting destroyed: ");
            activeCalculator = null;
        }
    }

    IEnumerator Start()
    {
        // The first pass begins one frame after Start.
        yield return null;

        // The calculator object and its Hulls/Weights children are created once and reused by
        // every pass.
        GameObject meshStabilityCalculatorGameObject = new GameObject("MeshStabilityCalculator", typeof(MeshStabilityCalculator));
        MeshStabilityCalculator stabCalc = meshStabilityCalculatorGameObject.GetComponent<MeshStabilityCalculator>();

        GameObject stabilityCalculatorHullsHoldergo = new GameObject("Hulls");
        stabilityCalculatorHullsHoldergo.transform.parent = meshStabilityCalculatorGameObject.transform;
        stabilityCalculatorHullsHoldergo.transform.localPosition = Vector3.zero;
        stabilityCalculatorHullsHoldergo.transform.localRotation = Quaternion.identity;
        Transform stabilityCalculatorHullsHolder = stabilityCalculatorHullsHoldergo.transform;

        GameObject weightsHoldergo = new GameObject("Weights");
        weightsHoldergo.transform.parent = meshStabilityCalculatorGameObject.transform;
        weightsHoldergo.transform.localPosition = Vector3.zero;
        weightsHoldergo.transform.localRotation = Quaternion.identity;
        stabCalc.weightsHolder = weightsHoldergo.transform;

        while (true)
        {
            // Waiting on another calculator gives up after two seconds. While pauseRequests is
            // true the wait has no limit, because the break also requires pauseRequests to be
            // false.
            var failSafeTimeLeft = 2.0f;

            while (anyCalculatorRunning || pauseRequests == true)
            {
                failSafeTimeLeft -= Time.deltaTime;

                if(failSafeTimeLeft < 0.0f && pauseRequests == false)
                {
                    Debug.Log("RRCalculator fail-safe activated. Time-out reached");
                    break;
                }

                yield return null;
            }

            // The lock is taken even after a fail-safe break, replacing whichever instance held
            // it.
            activeCalculator = this;
            var activeTime = Time.time;

            meshStabilityCalculatorGameObject.SetActive(true);

            StabilityUtility.CopyVisualRaftToStabilityCalculator(stabCalc, stabilityCalculatorHullsHolder, visualsHullsHolder, weightsHolder);

            yield return null;

            if(gameObject == null)
                Debug.LogError("GameObject was destroyed!");

            stabCalc.hullWeightCalculationType = MeshStabilityCalculator.HULL_WEIGHT_CALCULATION_TYPE.FIXED_VALUE;
            stabCalc.fixedWeightValue = hullWeight;
            stabCalc.overrideCentreOfGravity = overrideCentreOfGravity;
            stabCalc.centreOfGravity = centreOfGravity;

            // Yielding the returned routine makes this coroutine wait until hull data generation
            // is done.
            yield return stabCalc.GenerateHullData(1000);

            stabCalc.GenerateLoadData();

            bool resultIsInvalid = true;

            activeTime = Time.time;

            PIASEngine pe = new PIASEngine();
            bool currentCalculationInPIASMode = PIAS_MODE;

            var piasWeightsTotal = 0.0f;

            yield return null;

            activeTime = Time.time;
            pe.UpdateVoxels(stabCalc);

            // Draw the boxes that were created from this
            lastPIASBoxes = pe.boxes;

            var weightObjects = weightsHolder.GetComponentsInChildren<WeightedObject>();
            Vector3 piasCentreOfGravity;

            // https://math.stackexchange.com/questions/1015622/calculating-the-center-of-mass-of-concentrated-sets/1016161#1016161

            var piasWeightRunningWeight = 0.0f;
            var piasWeightRunningPosWeight = Vector3.zero;
            // A 180° turn about Y negates x and z, so (1, 2, 3) becomes (−1, 2, −3). Both the
            // weights and the hull centre of gravity are mapped this way.
            var piasReversalMatrix = Quaternion.Euler(0, 180.0f, 0);
            foreach (var weight in weightObjects)
            {
                var totalTransformMatrix = Vector3.zero;
                // Sums only the local positions of the parents up to weightsHolder, so their
                // rotation and scale are ignored. Each weight must sit under weightsHolder, or the
                // walk runs past the root.
                for (var transform = weight.transform.parent; transform != weightsHolder; transform = transform.parent)
                {
                    totalTransformMatrix += transform.localPosition;
                }

                var weightPositionWithReverse = piasReversalMatrix * (weight.transform.localPosition + totalTransformMatrix) * weight.weight;
                
                piasWeightRunningWeight += weight.weight;
                piasWeightRunningPosWeight += weightPositionWithReverse;
            }

            piasWeightsTotal = piasWeightRunningWeight;
            // Weighted mean of hull and weights. For example, hull 10000 kg at (0, 1, 0) plus 1000
            // kg at local (2, 0, 0), mapped to (−2, 0, 0), gives ((0, 10000, 0) + (−2000, 0, 0)) /
            // 11000 ≈ (−0.18, 0.91, 0).
            piasCentreOfGravity = (piasReversalMatrix * centreOfGravity * hullWeight + piasWeightRunningPosWeight) / (hullWeight + piasWeightRunningWeight);

            // The engine gets only the hull weight; the extra weights are added to the result's
            // total after the run.
            pe.gewichtInKilos = stabCalc.fixedWeightValue;
            // The combined centre's x, y and z go to these three engine fields in that order.
            pe.breedtezwaartepunt = piasCentreOfGravity.x;
            pe.hoogtezwaartepunt = piasCentreOfGravity.y;
            pe.lengtezwaartepunt = piasCentreOfGravity.z;

            yield return pe.Calculate();
            resultIsInvalid = pe.lastCalculationFailed;

            if(!resultIsInvalid)
            {
                // After a successful run the buoyancy points are replaced by an empty array, so
                // the UI receives none.
                pe.lastGZResult.buoyancyPunten = new V3[] { };
            }

           
            if (resultIsInvalid)
            {
                // Ignore this calculation since we failed for some reason
                // This now gives a direct pause to prevent jitter on lowend devices
                yield return null;
            }

            yield return null;

            if(resultIsInvalid)
            {
                yield return null;
                // On failure the lock is released and the loop starts a new pass right away.
                activeCalculator = null;
            }
            else
            {
                lastResult = pe.lastResult;
                lastGZResult = pe.lastGZResult;

                // Add additional weights
                lastResult.totaal_gewicht += piasWeightsTotal;

                // New GZ curve style, uses noise reduction calculator
                uiGZCurve = smoothCurve ? StabilityUtility.NoiseReductionCopy(lastGZResult.GZ_curve, smoothCurveStep) : lastGZResult.GZ_curve;

                // Hidden between passes; the next pass re-activates it before copying.
                meshStabilityCalculatorGameObject.SetActive(false);
                playerStabilityUI.curve = uiGZCurve;
                var cog = V3ToVector3Helpers.Vector3(lastResult.zwaartepunt);
                // Undoes the 180° mapping applied before the run.
                if(currentCalculationInPIASMode)
                    cog = Quaternion.Euler(0, -180.0f, 0) * cog;
                playerStabilityUI.centreOfGravity = cog;
                playerStabilityUI.buoyancyPunten = lastGZResult.buoyancyPunten;
                playerStabilityUI.thetaVector = lastGZResult.theta_vector;
                playerStabilityUI.OnStabilityDataUpdate();

                // This object must carry a Rigidbody. Its centre of mass and mass are overwritten
                // on every successful pass.
                var rb = GetComponent<Rigidbody>();
                rb.centerOfMass = cog;
                rb.mass = lastResult.totaal_gewicht;
                GetComponentInChildren<BoatPhysics>().gzCurve = lastGZResult.GZ_curve;

                resultTextField = StabilityUtility.ResultsToString(lastResult, lastGZResult);

                activeCalculator = null;

                // Short rest before the outer loop queues for the lock again.
                yield return new WaitForSeconds(0.1f);
            }
        }
    }
}
