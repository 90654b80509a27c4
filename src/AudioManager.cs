/*
 * Plays sounds through one scene-wide AudioManager, which is found lazily on first use of
 * instance. Awake adds three pools of eight non-spatial AudioSources to this GameObject and routes
 * them to the "Music", "UI" and "Boat" mixer groups. UI and boat sounds rotate through their pool,
 * while music plays on a single looping source. The public cue overloads pick a random clip and
 * pitch, then pass them to the private clip overloads.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour 
{
	private static AudioManager _instance = null;
	public static AudioManager instance
	{
		get
		{
			if(_instance == null)
			{
				// The search runs only while _instance is null; after that, the cached reference
				// is returned.
				_instance = GameObject.FindObjectOfType<AudioManager>();
			}
			
			return _instance;
		}
	}

	public UnityEngine.Audio.AudioMixer audioMixer;

	private AudioSource[] musicSource;
	private int musicSourceIndex;
	
	private AudioSource[] uiSource;
	private int uiSourceIndex;

	private AudioSource[] boatSource;
	private int boatSourceIndex;
	
	private const int MAX_SOUND_CHANNELS = 8;

	private AudioSource[] Add2DAudioSource(string mixerGroupName)
	{
		AudioSource[] sources = new AudioSource[MAX_SOUND_CHANNELS];
		//add sources
		for(int i = 0; i < MAX_SOUND_CHANNELS; i++)
		{			
			AudioSource audioSource = gameObject.AddComponent<AudioSource>();		
			//make sure we can't hear it from far away
			audioSource.spatialBlend = 0.0F;
			
			// Takes the first group whose path matches the name; if the mixer has no such group,
			// indexing the empty result throws.
			audioSource.outputAudioMixerGroup = audioMixer.FindMatchingGroups(mixerGroupName)[0];

			sources[i] = audioSource;
		}

		return sources;
	}

	void Awake()
	{
		musicSource = Add2DAudioSource("Music");
		// Only this source loops, and every music call uses it, so a new track replaces the old
		// one instead of overlapping it.
		musicSource[musicSourceIndex].loop = true;

		uiSource = Add2DAudioSource("UI");

		boatSource = Add2DAudioSource("Boat");
	}

	public void PlaySoundUI(AudioDatabase.AudioCue cue)
	{
		// The int Random.Range excludes its upper bound, so any index from 0 to Length-1 can be
		// chosen; pitch stays 1 unless randomizedPitch is set.
		PlaySoundUI(cue.audioClips[Random.Range(0, cue.audioClips.Length)], cue.volumeScale, cue.randomizedPitch ? Random.Range(cue.minPitch, cue.maxPitch) : 1.0f);
	}

	public void PlaySoundBoat(AudioDatabase.AudioCue cue)
	{
		PlaySoundBoat(cue.audioClips[Random.Range(0, cue.audioClips.Length)], cue.volumeScale, cue.randomizedPitch ? Random.Range(cue.minPitch, cue.maxPitch) : 1.0f);
	}

	void PlaySoundUI(AudioClip ac, float volumeScale = 1, float pitch = 1)
	{
		if(ac == null)
		{
			return;
		}
		
		uiSource[uiSourceIndex].pitch = pitch;
		uiSource[uiSourceIndex].PlayOneShot(ac, volumeScale);
		
		// Round robin: with 8 channels, the ninth sound goes back to source 0, where PlayOneShot
		// layers it over anything still playing.
		uiSourceIndex = (uiSourceIndex + 1) % MAX_SOUND_CHANNELS;
	}
	
	void PlaySoundBoat(AudioClip ac, float volumeScale = 1, float pitch = 1)
	{
		if(ac == null)
		{
			return;
		}
		
		boatSource[boatSourceIndex].pitch = pitch;
		boatSource[boatSourceIndex].PlayOneShot(ac, volumeScale);
		
		boatSourceIndex = (boatSourceIndex + 1) % MAX_SOUND_CHANNELS;
	}
	
	public void PlayMusic(AudioDatabase.AudioCue cue)
	{
		PlayMusic(cue.audioClips[Random.Range(0, cue.audioClips.Length)]);
	}

	void PlayMusic(AudioClip musicClip)
	{
		musicSource[musicSourceIndex].Stop();
		musicSource[musicSourceIndex].clip = musicClip;
		musicSource[musicSourceIndex].Play();
	}

	public void StopMusic()
	{
		musicSource[musicSourceIndex].Stop();
	}
}
