/*
 * Chase camera for one boat. It starts at the track's camera pose if there is one, then eases
 * toward a point behind the boat at water level plus a height, looking at where the boat's
 * horizontal velocity leads.
 */
using UnityEngine;

public class STBBoatCamera : MonoBehaviour
{
    /// <summary>
    /// These three are not serialized. boatTransform and boatController must be set by the spawning
    /// code before the race leaves PRE, because LateUpdate uses them from then on.
    /// </summary>
    [System.NonSerialized]
    public Transform boatTransform;
    [System.NonSerialized]
    public STDBoatController boatController;
    [System.NonSerialized]
    public Camera camera;
    public float lerpDampValue;
    public float distance;
    public float height;

    Vector3 target;

    void Start()
    {
        this.camera = GetComponentInChildren<Camera>();
        var track = FindObjectOfType<STDTrack>();

        if(track != null)
        {
            if(track.cameraStartPosition != null)
            {
                this.transform.position = track.cameraStartPosition.position;
                this.transform.rotation = track.cameraStartPosition.rotation;
            }
        }
    }

    private void LateUpdate()
    {
        var raceState = STBRaceManager.instance.GetRaceState();
        if (raceState == STBRaceManager.RACE_STATE.PRE)
            return;

        Vector3 boatPosition = boatTransform.position;
        // Anchors height to the water level rather than the boat, so bobbing does not move the
        // camera.
        boatPosition.y = WaterController.current.waterHeightOffset;

        // Outside the RACE state the easing runs at a third of the speed.
        float scaledLerpDampValue = (raceState == STBRaceManager.RACE_STATE.RACE) ? lerpDampValue : lerpDampValue / 3.0f;
        Vector3 speed = boatController.boatRigidbody.velocity;
        speed.y = 0.0f;

        bool reverse = false;
        // Applies only during RACE above 0.1 m/s horizontal speed. A dot above 0.1 means the
        // velocity points mostly along the boat's forward axis; the offset then becomes +distance
        // instead of −distance.
        if(raceState == STBRaceManager.RACE_STATE.RACE && speed.magnitude > 0.1f)
        {
           var dot = Vector3.Dot(boatController.transform.forward, boatController.boatRigidbody.velocity.normalized);
            if(dot > 0.1f)
            {
                reverse = true;
            }
        }

        Vector3 cameraPosition = boatPosition + Vector3.up * height + boatTransform.rotation * new Vector3(0.0f, 0.0f, (reverse == false) ? -distance : distance);

        // Heights below 6 are mirrored above it; for example, 2 becomes |2 − 6| + 6 = 10.
        if (cameraPosition.y < 6.0f)
            cameraPosition.y = Mathf.Abs(cameraPosition.y - 6.0f) + 6.0f;

        Vector3 resultPosition = Vector3.Lerp(transform.position, cameraPosition, Time.deltaTime * scaledLerpDampValue);
        
		transform.position = resultPosition;

        Vector3 boatSpeed = boatController.boatRigidbody.velocity;
        boatSpeed.y = 0.0f;
        Vector3 speedTarget = boatTransform.position + boatSpeed;

        // The look target eases toward the boat's position plus one second of its horizontal
        // velocity.
        target = Vector3.Lerp(target, speedTarget, Time.deltaTime * scaledLerpDampValue);
        transform.LookAt(target, Vector3.up);
    }
}
