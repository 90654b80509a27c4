/*
 * Holds one AudioCue per game sound, set on a single scene object. The instance property finds
 * that object on first use and caches it. A cue's PlayUI passes itself to AudioManager.instance
 * for playback.
 */
using UnityEngine;

public class AudioDatabase : MonoBehaviour
{
    private static AudioDatabase _instance = null;
    public static AudioDatabase instance
    {
        get
        {
            // Unity's null check is also true for a destroyed object, so the search repeats then.
            // With no AudioDatabase in the scene the property returns null.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<AudioDatabase>();
            }

            return _instance;
        }
    }

    // One sound: a random clip from the list, optionally at a random pitch.
    [System.Serializable]
    public class AudioCue
    {
        public AudioClip[] audioClips;
        public float volumeScale = 1;
        public bool randomizedPitch;
        public float minPitch = 1, maxPitch = 1;

        public void PlayUI()
        {
            AudioManager.instance.PlaySoundUI(this);
        }
    }

    public AudioCue jumpPadActivate;
    public AudioCue overworldLevelSelect;
    public AudioCue overworldMusic;
    public AudioCue coinPickup;
    public AudioCue powerUpCatamaranActivate;
    public AudioCue powerUpCatamaranDeactivate;
    public AudioCue powerUpBoostUse;
    public AudioCue capsized;
    public AudioCue cargoPlace;
    public AudioCue cargoChangeSlot;
    public AudioCue boatEngine;
    public AudioCue boatHorn;
    public AudioCue boatHornAlt;
    public AudioCue preRaceMusic;
    public AudioCue raceCountDown;
    public AudioCue raceMusic;
}
