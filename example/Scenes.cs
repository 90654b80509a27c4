/*
 * Builds the game's configs, prefabs and scenes in code and registers each by name. Register
 * resets Host and selects the "Default" config. It then creates every config, each kept in configs
 * and registered as an asset, and makes the prefabs. Next it hands the raft prefab to every
 * config's race and registers one builder per scene. The builders compose objects through the
 * small helpers Obj, Rect, Label, UI and Canvas. BuildMainMenu reads configs by level name, so it
 * only works after MakeConfigs has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The scenes, prefabs and configs the scripts look up, built in code as plainly as the scripts
// allow. Art is a blank placeholder. Shared by the tests.
public static partial class Scenes
{
    /// <summary>
    /// Keyed by config name. Config writes through the indexer, so calling Register again replaces
    /// entries with the same name rather than adding duplicates.
    /// </summary>
    public static readonly Dictionary<string, GameConfig> configs = new Dictionary<string, GameConfig>();

    // Registers every config, prefab and scene (in build order) with the engine stand-in.
    public static void Register()
    {
        Host.Reset();
        // GameConfig.instance looks its config up by this name, and "Default" is one that
        // MakeConfigs creates.
        GameConfig.selectedConfig = "Default";
        MakeConfigs();
        MakePrefabs();
        // Runs after MakePrefabs so it reads the raft prefab that call leaves behind; each config
        // gets its own one-element vessel array.
        foreach (var c in configs.Values) c.raftRace.vessels = new[] { raftPrefab };
        Host.RegisterScene("Overworld", BuildOverworld);
        Host.RegisterScene("MainMenu", BuildMainMenu);
        Host.RegisterScene("Harbour", BuildHarbour);
        Host.RegisterScene("Race", BuildRace);
        Host.RegisterScene("Cargo", BuildCargo);
        Host.RegisterScene("DragRace", BuildDragRace);
        Host.RegisterScene("Instructor", BuildInstructor);
        Host.RegisterScene("Online", BuildOnline);
        Host.RegisterScene("Sandbox", BuildSandbox);
        Host.RegisterScene("Demo", BuildDemo);
    }

    /// <summary>
    /// Every config races one lap, with coins on only when race is set, and the caller may chain
    /// extra flags on the returned object. The scenes keep the given order, so Config("Race", true,
    /// "Harbour", "Race") has Harbour as scenes[0].
    /// </summary>
    static GameConfig Config(string name, bool race, params string[] scenes)
    {
        var c = ScriptableObject.CreateInstance<GameConfig>();
        c.name = name;
        c.scenes = scenes;
        c.raftRace.raceEnabled = race;
        c.raftRace.numberOfLaps = 1;
        c.raftRace.coinsActive = race;
        c.raftRace.coinRespawnTime = 3f;
        c.raftRace.catamaranTime = 5f;
        configs[name] = c;
        Host.RegisterAsset(name, c);
        return c;
    }

    static void MakeConfigs()
    {
        Config("Default", false, "Overworld");
        Config("Race", true, "Harbour", "Race");
        Config("CargoRace", true, "Harbour", "Race", "Cargo").raftRace.cargoActive = true;
        Config("DragRace", true, "Harbour", "Race", "DragRace");
        Config("Instructor", false, "Instructor").raftRace.instructorModeEnabled = true;
        Config("Online", true, "Harbour", "Online");
    }

    // --- small builders ---
    public static GameObject Obj(string name, Transform parent = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    public static GameObject Obj(string name, Transform parent, Vector3 localPosition, params Type[] components)
    {
        var go = Obj(name, parent, components);
        go.transform.localPosition = localPosition;
        return go;
    }

    public static RectTransform Rect(string name, Transform parent, float width = 100, float height = 100, params Type[] components)
    {
        // RectTransform is appended so the cast on the next line holds; width and height become
        // sizeDelta.
        var list = new List<Type>(components) { typeof(RectTransform) };
        var rt = (RectTransform)Obj(name, parent, list.ToArray()).transform;
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    public static Text Label(string name, Transform parent, string text)
    {
        var t = Rect(name, parent, 200, 40, typeof(Text)).GetComponent<Text>();
        t.text = text;
        return t;
    }

    public static T UI<T>(string name, Transform parent) where T : Component => Rect(name, parent, 100, 100, typeof(T)).GetComponent<T>();

    public static Canvas Canvas(string name, Transform parent = null)
    {
        // Sized from Screen.width and Screen.height as read when the builder runs.
        var rt = Rect(name, parent, Screen.width, Screen.height, typeof(Canvas));
        return rt.GetComponent<Canvas>();
    }

    public static Sprite Sprite(string name) => new Sprite { name = name };

    public static EventSystem EventSystem() => Obj("EventSystem", null, typeof(EventSystem)).GetComponent<EventSystem>();

    // --- scene 1: the main menu ---
    static readonly string[] menuLevels = { "Race", "CargoRace", "DragRace", "Instructor", "Online" };

    public static void BuildMainMenu()
    {
        EventSystem();
        var canvas = Canvas("Canvas").transform;
        var menu = Obj("MainMenu", null, typeof(MainMenu)).GetComponent<MainMenu>();

        var cards = Rect("Cards", canvas);
        // LevelCard is the template handed to levelCardPrefab. It is a button holding Card, with
        // Image, Mask and SubImage nested inside Card in that order, plus a Title label. It stays
        // as a live object under Cards.
        var template = Rect("LevelCard", cards, 300, 400, typeof(Button)).gameObject;
        var card = Rect("Card", template.transform, 300, 400);
        var image = Rect("Image", card, 300, 300, typeof(Image));
        var mask = Rect("Mask", image, 300, 300);
        Rect("SubImage", mask, 300, 300, typeof(Image));
        Label("Title", card, "Level");
        menu.levelCardPrefab = template;

        menu.levels = new List<MainMenu.LevelInfo>();
        // Each name must match a config made in MakeConfigs, or the configs lookup throws
        // KeyNotFoundException. The level sprite is a blank one named after the level.
        foreach (var name in menuLevels)
            menu.levels.Add(new MainMenu.LevelInfo { levelName = name, levelImage = Sprite(name), levelGameConfig = configs[name] });

        menu.loadUI = Rect("LoadUI", canvas);
        menu.fillerCircleImage = UI<Image>("Fill", menu.loadUI);
        menu.fillerCircleImage.fillAmount = 0.01f;
        menu.twoPlayerToggle = UI<Toggle>("TwoPlayers", canvas);
        menu.fourPlayerToggle = UI<Toggle>("FourPlayers", canvas);
        var exit = UI<Button>("Exit", canvas);
        menu.exitFillerCircleImage = UI<Image>("ExitFill", exit.transform);
        menu.exitFillerCircleImage.fillAmount = 0f;
        menu.websiteButton = UI<Button>("Website", canvas);

        var version = Label("Version", canvas, "v%version%");
        var checker = version.gameObject.AddComponent<VersionChecker>();
        checker.versionText = version;
        // versionUrl is read here, so a new value only reaches menus built afterwards.
        checker.versionUrl = versionUrl;
    }

    // The version check asks this machine; nothing listens here unless a test starts a server.
    public static string versionUrl = "http://127.0.0.1:5082/version";
}
