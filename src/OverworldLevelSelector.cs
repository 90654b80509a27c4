/*
 * Trigger zone for one level on the overworld map: the player's vessel entering it makes it the
 * selection that OverworldManager shows and loads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class OverworldLevelSelector : MonoBehaviour
{
    public GameConfig config;
    public string levelTitle;
    public Sprite levelImage;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("VesselMainCollisionShape"))
            return;
        
        OverworldManager.levelSelected = this;
        AudioDatabase.instance.overworldLevelSelect.PlayUI();
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("VesselMainCollisionShape"))
            return;

        // Clears only its own selection, so leaving an older zone does not wipe out a newer one.
        if (OverworldManager.levelSelected == this)
            OverworldManager.levelSelected = null;
    }
}
