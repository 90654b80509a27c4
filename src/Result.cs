// Reply of the stability engine: weight, centre of gravity and equilibrium (degrees).
[System.Serializable]
public class Result
{
    public float totaal_gewicht;
    public V3 zwaartepunt;
    public float roll, trim, diepgang;
}

// GZ curve of the stability engine: heel angles (radians) and righting arms.
[System.Serializable]
public class GZResult
{
    public float[] theta_vector;
    public float[] GZ_curve;
    public V3[] buoyancyPunten;
}
