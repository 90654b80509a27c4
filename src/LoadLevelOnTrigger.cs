using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

public class LoadLevelOnTrigger : MonoBehaviour
{
    public GameConfig gameConfig;
    
    private IEnumerator ExitToOverworld()
    {
        // Blocks new calculator requests first so the running ones can drain; the loop then yields
        // one frame at a time until none remain.
        RRCalculator.pauseRequests = true;
        while (RRCalculator.anyCalculatorRunning)
        {
            Debug.Log($"Exit to map - waiting for rrcalc...");
            yield return null;
        }
        
        // The load only takes effect at the end of the frame, so the flag is cleared once the map
        // scene has replaced this one.
        SceneManager.LoadSceneAsync(0, LoadSceneMode.Single).completed += operation => RRCalculator.pauseRequests = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the vessel's main collision shape counts, so other colliders on the boat or debris
        // do not trigger the exit.
        if (!other.CompareTag("VesselMainCollisionShape"))
            return;
        
        StartCoroutine(ExitToOverworld());
    }
}
