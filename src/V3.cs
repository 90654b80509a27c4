// Plain serializable vector used by the stability results.
[System.Serializable]
public class V3
{
    public float x, y, z;

    public V3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }
}

public static class V3ToVector3Helpers
{
    public static UnityEngine.Vector3 Vector3(this V3 v)
    {
        return new UnityEngine.Vector3(v.x, v.y, v.z);
    }
}
