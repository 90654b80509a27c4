using DigitalRuby.WeatherMaker;
using UnityEngine;
using UnityEngine.UI;

// Scene 7: the online two-player mode (on top of the Harbour). Host plays the first raft, Join the
// second; each side mirrors the other's raft through the relay (stubs/Relay, port 100).
public static partial class Scenes
{
    public static void BuildOnline()
    {
        // Started on its own (not through its config), the scene plays as the Online config.
        if (Object.FindObjectOfType<STDTrack>() == null)
        {
            GameConfig.selectedConfig = "Online";
            BuildHarbour();
        }

        RaceManager();

        PlayerCamera();
        Obj("WeatherMaker", null, typeof(WeatherMakerScript));

        // Two copies of the Raft named after their slot, so each process's rafts tell apart: in the
        // host's game "RaftGuest(Clone)" is the mirrored one, in the guest's "RaftHost(Clone)".
        var online = Obj("MultiplayerManager", null, typeof(MultiplayerManager)).GetComponent<MultiplayerManager>();
        online.availableBoats = new GameObject[2];
        online.spawnPoints = new Transform[2];
        foreach (var (i, slot, x) in new[] { (0, "Host", -2.5f), (1, "Guest", 2.5f) })
        {
            online.availableBoats[i] = Host.BuildAsset(() => Object.Instantiate(raftPrefab));
            online.availableBoats[i].name = "Raft" + slot;
            online.spawnPoints[i] = Obj("Spawn" + slot, online.transform, new Vector3(x, 0.2f, 0f)).transform;
        }
        online.menuCanvas = Canvas("OnlineMenu");
        var menu = online.menuCanvas.transform;
        online.inputField = UI<InputField>("Address", menu);
        online.hostButton = UI<Button>("Host", menu);
        online.joinButton = UI<Button>("Join", menu);
    }
}
