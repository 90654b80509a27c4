/*
 * On any capsize, resets that boat's next checkpoint to 0 and moves it to its own spawn point.
 */
using UnityEngine;

public class DragRaceManager : MonoBehaviour
{
    STBRaceManager raceManager;
    STDTrack track;
    
    void Start()
    {
        Events.instance.AddListener<CapsizedEvent>(OnCapsized);
        raceManager = STBRaceManager.instance;
        track = FindObjectOfType<STDTrack>();
    }
    void OnDestroy()
    {
        Events.instance.RemoveListener<CapsizedEvent>(OnCapsized);
    }

    void OnCapsized(CapsizedEvent e)
    {
        Debug.Log("Capsized");
        raceManager.SetPlayerNextCheckpoint(e.boatController, 0);

        int playerIndex = raceManager.GetPlayerIndex(e.boatController);

        // Spawn points are indexed by the boat's player index in the race manager.
        e.boatController.transform.position = track.spawnPoints[playerIndex].position;
        e.boatController.transform.rotation = track.spawnPoints[playerIndex].rotation;
    }
    
}
