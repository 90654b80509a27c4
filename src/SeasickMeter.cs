/*
 * Drives a face image from how much the boat has rotated. Each physics step adds the angle turned
 * since the previous step to a running total, which then decays by 20 degrees per second and never
 * drops below zero. The face sprite is re-picked at random intervals of 1–5 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SeasickMeter : MonoBehaviour
{
    [System.Serializable]
    public class Indicator
    {
        public Sprite[] sprite;
        public float toValue;
    }

    public Rigidbody boatRigidbody;
    public List<Indicator> indicators;
    public Image indicatorImage;

    float timeLeftFaceUpdate;
    const float minFaceTime = 1.0f;
    const float maxFaceTime = 5.0f;

    Quaternion lastRotation;
    public float accumulatedAngleDifference;
    public const float accumulatedAngleDifferenceDecay = 20.0f;

    Sprite GetFace()
    {
        // Picks a random sprite from the first indicator whose toValue is at least the total, so
        // indicators should be in ascending order. With thresholds 10 and 30, a total of 15 picks
        // from the second; above 30 the result is null.
        for(int i = 0; i < indicators.Count; i++)
        {
            if (accumulatedAngleDifference > indicators[i].toValue)
                continue;

            return indicators[i].sprite[Random.Range(0, indicators[i].sprite.Length)];
        }
        return null;
    }

    void Start()
    {
        lastRotation = boatRigidbody.transform.rotation;
    }

    void FixedUpdate()
    {
        var difference = Quaternion.Angle(lastRotation, boatRigidbody.transform.rotation);
        lastRotation = boatRigidbody.transform.rotation;

        accumulatedAngleDifference += difference;
        accumulatedAngleDifference -= Time.fixedDeltaTime * accumulatedAngleDifferenceDecay;

        if (accumulatedAngleDifference < 0.0f)
            accumulatedAngleDifference = 0.0f;

        // timeLeftFaceUpdate starts at 0, so a face is chosen on the first step.
        if (timeLeftFaceUpdate <= 0.0f)
        {
            indicatorImage.sprite = GetFace();
            timeLeftFaceUpdate = Random.Range(minFaceTime, maxFaceTime);
        }

        timeLeftFaceUpdate -= Time.fixedDeltaTime;
    }

    

}
