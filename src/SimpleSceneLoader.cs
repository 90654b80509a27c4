/// <summary>
/// Switches scenes from a debug menu and from keyboard shortcuts. LateUpdate toggles the menu with
/// F12 and starts ExitToOverworld on F5 in the editor or Escape in builds. ExitToOverworld pauses
/// RRCalculator requests, waits until none is running, then loads scene 0.
/// </summary>
public class SimpleSceneLoader : UnityEngine.MonoBehaviour {
    private bool guiEnabled;

    private void Awake() {
        var isEditor = UnityEngine.Application.isEditor;
    }

    System.Collections.IEnumerator ExitToOverworld() {
        RRCalculator.pauseRequests = true;
        // Checks again once per frame, so the scene change waits for every running calculator to
        // finish.
        while (RRCalculator.anyCalculatorRunning) {
            UnityEngine.Debug.Log("Exit to map - waiting for rrcalc...");
            yield return null;
        }
        // The load only takes effect after this frame, so the flag is cleared once it completes;
        // clearing it earlier would let new requests start against the old scene.
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0).completed += operation => RRCalculator.pauseRequests = false;
    }

    void LateUpdate() {
        if (UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.F12))
            guiEnabled = !guiEnabled;

        if ((UnityEngine.Application.isEditor && UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.F5))
           || (!UnityEngine.Application.isEditor && UnityEngine.Input.GetKeyUp(UnityEngine.KeyCode.Escape))) {
            StartCoroutine(ExitToOverworld());
        }
    }

    private void OnGUI() {
        if (!guiEnabled) return;

        if (UnityEngine.GUILayout.Button("Overworld")) UnityEngine.SceneManagement.SceneManager.LoadScene(0);
        // Runs on every OnGUI call and lists each GameConfig found under any Resources folder.
        var configs = UnityEngine.Resources.LoadAll<GameConfig>("");

        foreach (var c in configs) {
            if (UnityEngine.GUILayout.Button(c.name)) {
                // The selected name is stored before GameConfig.instance is read below.
                GameConfig.selectedConfig = c.name;
                for (var i = 0; i < GameConfig.instance.scenes.Length; i++) {
                    var scene = GameConfig.instance.scenes[i];
                    // For scenes A, B and C, A replaces all open scenes and B and C are added
                    // alongside it; an empty list loads nothing.
                    UnityEngine.SceneManagement.SceneManager.LoadScene(scene, i == 0 ? UnityEngine.SceneManagement.LoadSceneMode.Single : UnityEngine.SceneManagement.LoadSceneMode.Additive);
                }
            }
        }
    }
}
