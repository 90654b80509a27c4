/*
 * A spinning coin that refuels a boat when its main collision shape touches it. It needs a
 * BoatPowers on that boat and a tank that is not full. The coroutine flies the coin up and then
 * onto the crow visuals, hides it, and restores it at its start position after the configured
 * respawn time.
 */
using Prime31.ZestKit;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Coin : MonoBehaviour
{
    public Transform rotatingTransform;
    public float rotateSpeed = 360;

    float rotationOffset;

    Vector3 originalPosition;

    void Start()
    {
        // A random phase keeps coins from spinning in step.
        rotationOffset = Random.Range(0f, 1f);
        originalPosition = transform.position;
    }

    void LateUpdate()
    {
        rotatingTransform.localEulerAngles = new Vector3(0, (Time.time + rotationOffset) * rotateSpeed, 0);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("VesselMainCollisionShape"))
            return;

        BoatPowers bp = other.GetComponentInParent<BoatPowers>();

        if (bp == null)
            bp = other.GetComponentInChildren<BoatPowers>();

        if (bp == null)
            return;

        STDBoatController boatController = bp.GetComponentInParent<STDBoatController>();

        // Only a tank at exactly 1 skips pickup.
        if (boatController.availableFuel == 1)
            return;

        AudioManager.instance.PlaySoundUI(AudioDatabase.instance.coinPickup);

        boatController.ApplyFuel(0.1f);

        StartCoroutine(RemoveCoin(bp.crowVisuals));
    }
    
    IEnumerator RemoveCoin(GameObject bpCrowVisuals)
    {
        // Turning the collider off first prevents a second pickup while the coroutine runs.
        GetComponent<Collider>().enabled = false;

        float lerpTime = .15f;
        transform.ZKpositionTo(transform.position + Vector3.up * 3, lerpTime).setEaseType(Prime31.ZestKit.EaseType.SineOut).start();
        yield return new WaitForSeconds(lerpTime);
        transform.ZKpositionTo(bpCrowVisuals.transform.position, lerpTime).setEaseType(Prime31.ZestKit.EaseType.SineOut).start();
        yield return new WaitForSeconds(lerpTime);

        // Only the visual child is hidden; the root stays active, so the coroutine keeps running
        // until respawn.
        rotatingTransform.gameObject.SetActive(false);

        yield return new WaitForSeconds(GameConfig.instance.raftRace.coinRespawnTime);

        rotatingTransform.gameObject.SetActive(true);
        transform.position = originalPosition;
        GetComponent<Collider>().enabled = true;
    }
}
