using UnityEngine;

/// <summary>
/// Basically only exists to be able to color some shaders.
/// Clone the original material that the target mesh uses as per `applyToMaterial` and replace it with the new clone when 
/// this component loads.
/// This might break baking!
/// </summary>
public class MaterialColorByIndex : MonoBehaviour
{
    public Color[] colors = new Color[4];

    public Material applyToMaterial;

    void Start()
    {
        // Without a race manager the first color is used; colors needs an entry for every player
        // index returned.
        int index = STBRaceManager.instance ? STBRaceManager.instance.GetPlayerIndex(GetComponent<STDBoatController>()) : 0;

        // Coloring a clone leaves the shared material asset untouched, and only renderers using
        // applyToMaterial get the tinted copy.
        Material cloneMaterial = new Material(applyToMaterial);
        cloneMaterial.color = colors[index];

        foreach (var r in GetComponentsInChildren<MeshRenderer>())
        {
            Material[] mats = r.sharedMaterials;

            for (int i = 0; i < mats.Length; i++)
            {
                if (mats[i] == applyToMaterial)
                    mats[i] = cloneMaterial;
            }

            // sharedMaterials returns a copy of the array, so the edited array must be assigned
            // back.
            r.sharedMaterials = mats;
        }
    }
}
