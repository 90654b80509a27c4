/*
 * Builds the sea pieces every scene shares, and the overworld map itself. Water, Audio and
 * MainCamera are small builders. BuildOverworld calls all three, then places a raft. It wires the
 * OverworldManager to that raft's controller and to a popup and a loading panel on one canvas.
 * Last it lays out two trigger markers, each tied by one name to a config, a title and a sprite.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

// Scene 0, the overworld map, and the parts every sea scene shares (water, audio, camera).
public static partial class Scenes
{
    public static void Water() => Obj("Water", null, typeof(WaterController)).GetComponent<WaterController>().waterHeightOffset = 0f;

    // The audio: AudioManager with its mixer groups and AudioDatabase with a silent clip per cue.
    public static void Audio()
    {
        var go = Obj("Audio", null);
        var mixer = new AudioMixer { name = "Mixer" };
        foreach (var group in new[] { "Music", "UI", "Boat" }) mixer.groups.Add(new AudioMixerGroup(group));
        go.AddComponent<AudioManager>().audioMixer = mixer;
        var db = go.AddComponent<AudioDatabase>();
        // Reflection fills every public AudioCue field with one clip named after the field, so a
        // field called Splash gets a clip named Splash; fields of other types are left alone.
        foreach (var f in typeof(AudioDatabase).GetFields())
            if (f.FieldType == typeof(AudioDatabase.AudioCue))
                f.SetValue(db, new AudioDatabase.AudioCue { audioClips = new[] { new AudioClip { name = f.Name } } });
    }

    public static Camera MainCamera(Vector3 position, Vector3 lookAt)
    {
        var go = Obj("Main Camera", null, position, typeof(Camera), typeof(AudioListener));
        // The MainCamera tag is what Camera.main looks up.
        go.tag = "MainCamera";
        go.transform.LookAt(lookAt);
        return go.GetComponent<Camera>();
    }

    static OverworldLevelSelector LevelMarker(string config, Vector3 position, Vector3 size)
    {
        var go = Obj("Marker " + config, null, position, typeof(BoxCollider), typeof(OverworldLevelSelector));
        var box = go.GetComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        var marker = go.GetComponent<OverworldLevelSelector>();
        // One config name drives three lookups: the configs entry, the shown title and the sprite.
        marker.config = configs[config];
        marker.levelTitle = config;
        marker.levelImage = Sprite(config);
        return marker;
    }

    public static void BuildOverworld()
    {
        Water();
        Audio();
        MainCamera(new Vector3(0, 30, 30), Vector3.zero);
        EventSystem();
        // The raft floats 0.2 m up, the same height the race course's spawn points use.
        var raft = Object.Instantiate(raftPrefab, new Vector3(0, 0.2f, 0), Quaternion.identity);
        raft.name = "Raft";

        var canvas = Canvas("Canvas");
        var manager = Obj("OverworldManager", null, typeof(OverworldManager)).GetComponent<OverworldManager>();
        manager.boatController = raft.GetComponent<STDBoatController>();
        manager.popupUI = Rect("Popup", canvas.transform, 300, 200);
        manager.popupLevelImage = UI<Image>("LevelImage", manager.popupUI);
        manager.popupLevelTitle = Label("LevelTitle", manager.popupUI, "");
        manager.loadUI = Rect("LoadUI", canvas.transform);
        manager.slider = UI<Slider>("LoadSlider", manager.loadUI);
        manager.fourPlayerSlider = UI<Slider>("FourPlayerSlider", canvas.transform);
        manager.fourPlayerButton = UI<Button>("FourPlayerButton", canvas.transform);

        // The Race marker sits 70 m down -z and the CargoRace marker 40 m along +x; each is a 10 m
        // tall trigger box.
        LevelMarker("Race", new Vector3(0, 0, -70), new Vector3(20, 10, 40));
        LevelMarker("CargoRace", new Vector3(40, 0, 0), new Vector3(20, 10, 20));
        Obj("SceneLoader", null, typeof(SimpleSceneLoader));
    }
}
