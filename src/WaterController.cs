using UnityEngine;

// The sea: a flat surface at waterHeightOffset.
public class WaterController : MonoBehaviour
{
    public static WaterController current;

    public float waterHeightOffset;

    void OnEnable()
    {
        current = this;
    }

    void OnDisable()
    {
        if (current == this)
        {
            current = null;
        }
    }

    // Height of the point above the surface; negative under water.
    public float DistanceToWater(Vector3 position, float time)
    {
        return position.y - waterHeightOffset;
    }
}
