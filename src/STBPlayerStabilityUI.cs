/*
 * Drives one boat's stability HUD: each LateUpdate it sizes the player's screen region for split
 * screen or single player, then places the front and side hull views, centre-of-mass and buoyancy
 * markers and a roll indicator from the boat's transform. OnStabilityDataUpdate redraws the GZ
 * curve from curve and recomputes the centre-of-mass offsets, so curve and centreOfGravity should
 * be filled before it is called. Awake caches original view positions and warning strings that
 * LateUpdate reads every frame, so it must run first. The warning texts blink by swapping between
 * cached string pairs each whole second.
 */
using UnityEngine;

using UnityEngine.UI; 
using UnityEngine.UI.Extensions;
using System;

public class STBPlayerStabilityUI : MonoBehaviour
{
    /// <summary>
    /// LateUpdate multiplies these by Screen.height / 1080, so at 720 rows a four-player HUD ends
    /// up at 0.625 * 0.667 ≈ 0.417.
    /// </summary>
    public static readonly Vector3 FOUR_PLAYER_HUD_SCALE_MULTIPLIER = new Vector3(0.625f, 0.625f, 0.625f);
    public static readonly Vector3 TWO_PLAYER_HUD_SCALE_MULTIPLIER = new Vector3(1f, 1f, 1f);
    public static readonly Vector3 ONE_PLAYER_HUD_SCALE_MULTIPLIER = new Vector3(2f, 2f, 2f);

    [Header("Stability Information To Display")]
    public float[] curve = new float[0];
    /// <summary>
    /// Read in parallel with thetaVector: GetBuoyancyPoint returns the entry whose thetaVector
    /// angle, in radians, is nearest the current roll.
    /// </summary>
    public V3[] buoyancyPunten = new V3[0];
    public float[] thetaVector = new float[0];
    /// <summary>
    /// Converts world units to canvas units; with the default 10, a 0.3 rise above the water moves
    /// both hull images up 3 units.
    /// </summary>
    [SerializeField] public float UIWorldToCanvas = 10;

    public Transform boatTransform;
    public RectTransform uiRootRect;
    public RectTransform headsUpDisplayParentRect;

    [Header("DEPRECATED UI RECTS. NOW AUTO CALCS.")]
    [SerializeField] public Rect[] twoPlayerUIRects;
    [SerializeField] public Rect[] fourPlayerUIRects;

    [Header("Race Info")]
    public Text racePositionText;
    public Text raceLapText;

    [Header("View")]
    public Image UISideViewImage; 
    public Image UIFrontViewImage;
    public Canvas UICanvas;
    /// <summary>
    /// Views are repositioned from these cached positions every frame, so height offsets never
    /// accumulate.
    /// </summary>
    Vector3 sideViewOriginalPosition;
    Vector3 frontViewOriginalPosition;

    [Header("ZwaartePunt")]
    public Image UICentreOfMassFrontView;
    public Image UICentreOfMassSideView;
    /// <summary>
    /// Set by UpdateUI from centreOfGravity, with x (front) or z (side) negated and y kept.
    /// </summary>
    Vector3 centreOfMassFrontViewOffset;
    Vector3 centreOfMassSideViewOffset;

    [Header("Buoyancy Punt")]
    public Image UIBuoyancyPointFrontView;
    public Image UIBuoyancyPointSideView;


    [Header("Powerup UI Things")]
    public GameObject[] catamaranUIGameObjects;

    [Header("GZ Curve")]
    public RectTransform rollIndicator;
    public RectTransform rollIndicatorShip;
    public UILineRenderer uiLineRenderer;

    public UILineRenderer defaultGZCurveUILineRenderer;
    public string databaseVesselName;

    public Vector3 centreOfGravity;

    public RectTransform curveHolderRect;

    public GameObject warningLeavingTrackGameObject;
    Text leavingTrackText;
    string leavingTrackStringVisible;
    string leavingTrackStringHidden;

    public GameObject warningMissedCheckpointGameObject;
    Text missedCheckpointText;
    string missedCheckpointStringVisible;
    string missedCheckpointStringHidden;

    /// <summary>
    /// Both are written in LateUpdate before GetBuoyancyPoint reads absoluteRoll.
    /// </summary>
    private float absolutePitch;
    private float absoluteRoll;
    /// <summary>
    /// Stays true until an update arrives with a non-empty curve.
    /// </summary>
    private bool awaitingFirstStabilityUpdate = true;

    public void SetRacePosition(int position, int lap, int nextCheckpointIndex, int totalCheckpoints)
    {
        // Single-lap cargo races show 1-based checkpoint progress instead of laps, leaving the
        // position text unchanged; nextCheckpointIndex 2 of 5 shows "3 / 5".
        if (GameConfig.instance.raftRace.numberOfLaps == 1 && GameConfig.instance.raftRace.cargoActive)
        {
            raceLapText.text = (nextCheckpointIndex + 1).ToString() + " / " + totalCheckpoints.ToString();
            return;
        }

        if (position == 1)
        {
            racePositionText.text = "1st";
        }
        else if (position == 2)
        {
            racePositionText.text = "2nd";
        }
        else if (position == 3)
        {
            racePositionText.text = "3rd";
        }
        else if (position == 4)
        {
            racePositionText.text = "4th";
        }
        else
        {
            // Any position outside 1 to 4 falls through to this placeholder.
            racePositionText.text = "?st";
        }

        raceLapText.text = lap.ToString() + " / " + GameConfig.instance.raftRace.numberOfLaps.ToString();
    }


    void Awake()
    {
        sideViewOriginalPosition = UISideViewImage.transform.localPosition;
        frontViewOriginalPosition = UIFrontViewImage.transform.localPosition;

        leavingTrackText = warningLeavingTrackGameObject.GetComponent<Text>();
        missedCheckpointText = warningMissedCheckpointGameObject.GetComponent<Text>();

        leavingTrackStringVisible = leavingTrackText.text;
        // The hidden variant is the same text with every "F>" replaced by "0>"; LateUpdate
        // alternates the two to make the warning blink.
        leavingTrackStringHidden = leavingTrackStringVisible.Replace("F>", "0>");

        missedCheckpointStringVisible = missedCheckpointText.text;
        missedCheckpointStringHidden = missedCheckpointStringVisible.Replace("F>", "0>");
        // Nothing in this class activates the missed-checkpoint warning; only its text is
        // alternated.
        warningMissedCheckpointGameObject.SetActive(false);
    }

    public void OnPowerUpChangeCatamaran(bool catamaranActive)
    {
        foreach (var gameObject in catamaranUIGameObjects)
        {
            gameObject.SetActive(catamaranActive);
        }
    }

    public void OnStabilityDataUpdate()
    {
        UpdateUI(uiLineRenderer);

        // Copies only the first non-empty curve into the default renderer, so later updates change
        // uiLineRenderer alone.
        if (awaitingFirstStabilityUpdate && curve.Length > 0)
        {
            defaultGZCurveUILineRenderer.gameObject.SetActive(false);
            defaultGZCurveUILineRenderer.Points = uiLineRenderer.Points;
            defaultGZCurveUILineRenderer.gameObject.SetActive(true);
            awaitingFirstStabilityUpdate = false;
        }
    }

    void UpdateUI(UILineRenderer lineRenderer)
    {
        // With no curve data the renderer and the centre-of-mass offsets keep their previous
        // values.
        if (curve.Length == 0)
        {
            return;
        }

        lineRenderer.gameObject.SetActive(false);

        float curveScalarMax = 0.5f;
        float curveScalarMin = -0.5f;

        var uiCurveVector = new Vector2[curve.Length];
        for (int i = 0; i < curve.Length; i++)
        {
            // x spreads indices evenly over 0..1 and y maps GZ values from -0.5..0.5 onto 0..1
            // without clamping; with 5 samples, curve[2] = 0.1 becomes (0.5, 0.6).
            uiCurveVector[i] = new Vector2(i / ((float)curve.Length - 1), (curve[i] - curveScalarMin) / (curveScalarMax - curveScalarMin));
        }
        lineRenderer.Points = uiCurveVector;

        lineRenderer.gameObject.SetActive(true);

        centreOfMassFrontViewOffset = new Vector3(-centreOfGravity.x, centreOfGravity.y, 0f);
        centreOfMassSideViewOffset = new Vector3(-centreOfGravity.z, centreOfGravity.y, 0f);
    }

    void LateUpdate()
    {
        if (STBRaceManager.instance != null)
        {
            // GetPlayerIndex returning -1 skips the layout but still updates the leaving-track
            // warning.
            var boat = GetComponent<STDBoatController>();
            var playerIndex = STBRaceManager.instance.GetPlayerIndex(boat);

            if (playerIndex != -1)
            {
                if (STBRaceManager.instance.GetPlayerCount() == 2)
                {
                    // Two players split the screen into left and right halves; index 0 takes the
                    // left one.
                    var uiRootRectSize = new Vector2(Screen.width / 2, Screen.height);
                    var uiRootRectPosition = new Vector2(playerIndex == 0 ? 0 : (Screen.width / 2), 0);
                    uiRootRect.sizeDelta = uiRootRectSize;
                    uiRootRect.anchoredPosition = uiRootRectPosition;
                    headsUpDisplayParentRect.localScale = TWO_PLAYER_HUD_SCALE_MULTIPLIER * (Screen.height / 1080f);
                }
                else
                {
                    // Any other count uses quarters: even indices on the left, indices above 1 on
                    // the lower row, so index 3 sits at (W/2, -H/2).
                    var uiRootRectSize = new Vector2(Screen.width / 2, Screen.height / 2);
                    var uiRootRectPosition = new Vector2(playerIndex % 2 == 0 ? 0 : (Screen.width / 2), playerIndex > 1 ? (-Screen.height / 2) : 0);
                    uiRootRect.sizeDelta = uiRootRectSize;
                    uiRootRect.anchoredPosition = uiRootRectPosition;
                    headsUpDisplayParentRect.localScale = FOUR_PLAYER_HUD_SCALE_MULTIPLIER * (Screen.height / 1080f);
                }
            }

            // Shown only while the boat is outside the track and has not finished.
            warningLeavingTrackGameObject.SetActive(!STBRaceManager.instance.GetTrack().IsBoatInsideTrack(boat) && !STBRaceManager.instance.PlayerHasFinishedRace(boat));
        }
        else if (InstructorBoatController.instance != null)
        {
            // The instructor boat gets the full screen and never shows the leaving-track warning.
            var uiRootRectSize = new Vector2(Screen.width, Screen.height);
            var uiRootRectPosition = new Vector2(0, 0);
            headsUpDisplayParentRect.localScale = ONE_PLAYER_HUD_SCALE_MULTIPLIER * (Screen.height / 1080f);
            uiRootRect.sizeDelta = uiRootRectSize;
            uiRootRect.anchoredPosition = uiRootRectPosition;
            warningLeavingTrackGameObject.SetActive(false);
        }

        // eulerAngles.z lies in 0..360; folding it to -180..180 turns 350 into -10.
        var roll = boatTransform.eulerAngles.z;

        if (roll > 180)
        {
            roll -= 360;
        }

        // ±75 degrees spans the full half-width: -10 gives -0.133, placing the indicator 13.3% of
        // a half-width left of centre.
        var uiRoll = Mathf.Clamp(roll / 75f, -1f, 1f);

        rollIndicator.anchoredPosition = new Vector2((curveHolderRect.rect.width / 2) + (uiRoll * curveHolderRect.rect.width / 2), 0);
        rollIndicatorShip.localRotation = Quaternion.Euler(0f, 0f, -roll);

        var waterHeight = transform.position.y - WaterController.current.waterHeightOffset;
        UIFrontViewImage.transform.localPosition = frontViewOriginalPosition + (Vector3.up * UIWorldToCanvas * waterHeight);
        UISideViewImage.transform.localPosition = sideViewOriginalPosition + (Vector3.up * UIWorldToCanvas * waterHeight);

        // Uses the view's rotation as last assigned, which is set further down, so the marker
        // follows the previous frame's tilt; the extra 1.5 applies to centre-of-mass markers only.
        UICentreOfMassFrontView.transform.localPosition = UIFrontViewImage.transform.localPosition + (UIFrontViewImage.transform.localRotation * (centreOfMassFrontViewOffset * UIWorldToCanvas)) * 1.5f;
        UICentreOfMassSideView.transform.localPosition = UISideViewImage.transform.localPosition + (UISideViewImage.transform.localRotation * (centreOfMassSideViewOffset * UIWorldToCanvas)) * 1.5f;

        // Pitch magnitude is the angle between forward and its horizontal projection; the sign
        // flip below makes nose-up positive and nose-down negative.
        var orientation = -Quaternion.Angle(Quaternion.LookRotation(transform.forward), Quaternion.LookRotation(new Vector3(transform.forward.x, 0f, transform.forward.z)));

        if (transform.forward.y > 0f)
        {
            orientation *= -1;
        }

        absolutePitch = orientation;

        // The extra 180 degrees about z is removed again when the front view rotation adds 180
        // back.
        var finalRotation = transform.rotation * Quaternion.Euler(absolutePitch, 0, 180);
        absoluteRoll = finalRotation.eulerAngles.z;

        UIFrontViewImage.transform.localRotation = Quaternion.Euler(0f, 0f, -(absoluteRoll + 180));
        // The side view is flipped about x when the boat's up vector points below the horizon.
        UISideViewImage.transform.localRotation = Quaternion.Euler(transform.up.y < 0 ? 180 : 0, 0, -absolutePitch);

        // Must come after absoluteRoll is updated, since the lookup depends on it.
        var buoyancyPoint = GetBuoyancyPoint();

        var buoyancyPointFrontPos = new Vector3(-buoyancyPoint.x, buoyancyPoint.y, 0f);
        var buoyancyPointSidePos = new Vector3(-buoyancyPoint.z, buoyancyPoint.y, 0f);

        UIBuoyancyPointFrontView.transform.localPosition = UIFrontViewImage.transform.localPosition + (UIFrontViewImage.transform.localRotation * (buoyancyPointFrontPos * UIWorldToCanvas));
        UIBuoyancyPointSideView.transform.localPosition = UISideViewImage.transform.localPosition + (UISideViewImage.transform.localRotation * (buoyancyPointSidePos * UIWorldToCanvas));

        // Even whole seconds hide the leaving-track text and show the missed-checkpoint text; odd
        // seconds swap both, so they blink out of phase.
        if ((int)Time.time % 2 == 0)
        {
            leavingTrackText.text = leavingTrackStringHidden;
            missedCheckpointText.text = missedCheckpointStringVisible;
        }
        else
        {
            leavingTrackText.text = leavingTrackStringVisible;
            missedCheckpointText.text = missedCheckpointStringHidden;
        }
    }

    private Vector3 GetBuoyancyPoint()
    {
        if (buoyancyPunten.Length > 0)
        {
            var theIndexToUse = 0;

            // Starting at 10^12 guarantees the first theta becomes the initial best match.
            var bestDifference = (float)Math.Pow(10, 12);

            // Undoes the 180 offset and sign of absoluteRoll: an absoluteRoll of 170 gives 10
            // degrees.
            var currentRollInDegrees = ((absoluteRoll - 180f) * -1);

            for (int i = 0; i < thetaVector.Length; i++)
            {
                var theta = thetaVector[i] * Mathf.Rad2Deg;
                var absoluteDifferenceInDegrees = theta - currentRollInDegrees;

                if (Mathf.Abs(absoluteDifferenceInDegrees) < bestDifference)
                {
                    bestDifference = Mathf.Abs(absoluteDifferenceInDegrees);
                    theIndexToUse = i;
                }
            }

            return buoyancyPunten[theIndexToUse].Vector3();
        }

        // Without stored points the physics component's last averaged buoyancy force position is
        // used instead.
        return boatTransform.GetComponentInChildren<BoatTutorial.BoatPhysics>().lastAverageBuoyancyForcePosition;
    }
}
