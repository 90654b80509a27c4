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

        // The countdown's fly-over camera is cloned from the LocalMultiplayerManager's camera; a
        // disabled one spawns no local players.
        var players = Obj("LocalMultiplayerManager", null, typeof(LocalMultiplayerManager)).GetComponent<LocalMultiplayerManager>();
        players.cameraPrefab = PlayerCamera();
        players.enabled = false;
        Obj("WeatherMaker", null, typeof(WeatherMakerScript));
        Obj("StrandingManager", null, typeof(StrandingManager));
        Obj("CoinManager", null, typeof(CoinManager));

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
