/*
 * Each checkpoint reports boats entering its trigger as a CheckpointTriggeredEvent, sent through a
 * TriggerRelay. Its indicator keeps pulsing and bobbing, while the race manager switches its
 * renderers on and off.
 */
using System.Collections;
using UnityEngine;

#region UnityCore.TrackElement

public class STBTrackElement : MonoBehaviour
{
    public GameObject leftBuoy;
    public GameObject rightBuoy;
    public GameObject trigger;
    public GameObject indicator;
    public int order;
    public Renderer[] indicatorRenderers;

    public const float indicatorHeight = 8;

    /// <summary>
    /// Starts hidden, then loops forever: scale to 2.5 over 0.5 s, back to 2 over a sixth of a
    /// second, then rest, for a 2-second cycle.
    /// </summary>
    private IEnumerator Start()
    {
        trigger.AddComponent<TriggerRelay>().onTriggerEnterActions.Add(TriggerEntered);
        SetIndicatorsVisibility(false);
        while (true) {
            float duration = 0.5f;
            indicator.transform.ZKlocalScaleTo(Vector3.one * 2 * 1.25f, duration).setEaseType(Prime31.ZestKit.EaseType.BounceIn).start();
            yield return new WaitForSeconds(duration);
            indicator.transform.ZKlocalScaleTo(Vector3.one * 2, duration / 3).setEaseType(Prime31.ZestKit.EaseType.BounceOut).start();
            yield return new WaitForSeconds(1.5f);
        }
    }

    private void LateUpdate()
    {
        var p = indicator.transform.localPosition;
        // Bobs between 6.5 and 9.5 with a period of about 3.14 seconds.
        p.y = indicatorHeight + (Mathf.Sin(Time.time * 2) * 1.5f);
        indicator.transform.localPosition = p;
    }

    void TriggerEntered(Collider other)
    {
        // Only the tagged main collision shape counts; the controller is looked up in parents
        // first, then in children.
        if (!other.CompareTag("VesselMainCollisionShape"))
            return;

        var playerController = other.GetComponentInParent<STDBoatController>();
        if (playerController == null)
            playerController = other.GetComponentInChildren<STDBoatController>();

        if (playerController != null) {
            Events.instance.Raise(new CheckpointTriggeredEvent() { boatController = playerController, trackElement = this });
        }
    }

    public void SetIndicatorsVisibility(bool show)
    {
        // Only the renderers change, so the pulse and bob keep running while hidden.
        foreach (var r in indicatorRenderers)
            r.enabled = show;
    }
}
#endregion
