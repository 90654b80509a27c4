/*
 * Runs a local split-screen boat race. Setup methods fill a list of per-player records. A camera
 * montage and a 3-2-1 countdown lead into the race. Each LateUpdate in the RACE state re-sorts the
 * players into race order, handles capsized boats, and writes gamepad and keyboard input into each
 * boat controller. Progress arrives as CheckpointTriggeredEvent messages from track elements,
 * which PlayerHitTrackElement turns into checkpoint and lap counts. Once every player has a finish
 * position, the state moves to FINISHED and scene index 0 is loaded.
 */
using DigitalRuby.WeatherMaker;
using Prime31.ZestKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#region UnityCore.RaceManager

public class STBRaceManager : MonoBehaviour
{
    /// <summary>
    /// Length of each player's lapTimes array.
    /// </summary>
    private const int MAX_LAPS = 32;

    /// <summary>
    /// Assigned in Awake only when racing is enabled in GameConfig; otherwise the object
    /// deactivates itself without setting it.
    /// </summary>
    private static STBRaceManager _instance;

    /// <summary>
    /// Written only by GoToRaceState; LateUpdate does its per-frame race work only while this is
    /// RACE.
    /// </summary>
    private RACE_STATE raceState;

    [Header("Count Down")]
    public Canvas countDownCanvas;
    public Text countDownText;

    [Header("Race")]
    public Canvas raceCanvas;
    public RectTransform blackBars;
    public GameObject fourPlayerVerticalScreenDivider;

    [Header("Player Timing")]
    public Text timeText;
    /// <summary>
    /// One timer shared by all players. It is reset to zero on entering RACE and increased by
    /// Time.deltaTime in LateUpdate, so it counts seconds.
    /// </summary>
    public float lapTime;
    /// <summary>
    /// Sized in Awake to the number of STBTrackElement objects found in the scene.
    /// </summary>
    public float[] segmentsTimes;

    [Header("Player Reset")]
    public const float RESET_TIME = 2.0f;
    public float timeToReset;

    private STDTrack track;

    /// <summary>
    /// Per-player race record. nextGoal is the index of the checkpoint to hit next and reaches the
    /// element count after the last one, so readers take it modulo the count. finishedPosition
    /// stays -1 while the player is still racing.
    /// </summary>
    public class RacePlayerInfo
    {
        public STBBoatCamera camera;
        public STDBoatController boatController;
        public Collider boatCollider;
        public STBPlayerStabilityUI ui;
        public int playerIndex;
        public const float capsizedTimeToReset = 2f;
        /// <summary>
        /// Starts at the full value so LateUpdate can detect the first capsized frame by equality
        /// with capsizedTimeToReset.
        /// </summary>
        public float capsizedTimer = capsizedTimeToReset;
        public int nextGoal = 0;
        public int lap = 0;
        public float[] lapTimes = new float[MAX_LAPS];
        public int finishedPosition = -1;
    }

    /// <summary>
    /// LateUpdate re-sorts this every race frame, so index 0 is the current leader and an index
    /// does not stay tied to one player.
    /// </summary>
    List<RacePlayerInfo> playerInfo = new List<RacePlayerInfo>(4);

    STDBoatController playerBoat;

    public static STBRaceManager instance
    {
        get { return _instance; }
    }

    public int GetPlayerCount()
    {
        return playerInfo.Count;
    }

    public List<STDBoatController> GetAllBoatControllers()
    {
        List<STDBoatController> boatController = new List<STDBoatController>(4);
        foreach (var player in playerInfo)
            boatController.Add(player.boatController);
        return boatController;
    }

    public List<Vector3> GetPlayerPositions()
    {
        List<Vector3> positions = new List<Vector3>(4);
        foreach (var player in playerInfo)
            positions.Add(player.boatController.transform.position);
        return positions;
    }

    /// <summary>
    /// A player with lap 0 and nextGoal 0 has not yet triggered checkpoint 0, so one such player
    /// makes this false; outside RACE it is always false.
    /// </summary>
    public bool AllPlayersPastStartLine()
    {
        if (GetRaceState() == RACE_STATE.RACE) {
            foreach (var player in playerInfo) {
                if (player.lap == 0 && player.nextGoal == 0)
                    return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Searches the race list first. If the boat is not there, it falls back to its position in the
    /// FindObjectsOfType result, and returns -1 only when neither search finds it.
    /// </summary>
    public int GetPlayerIndex(STDBoatController boatController)
    {
        for (int i = 0; i < playerInfo.Count; i++) {
            if (playerInfo[i].boatController == boatController)
                return playerInfo[i].playerIndex;
        }

        var boatControllers = FindObjectsOfType<STDBoatController>();
        for (int i = 0; i < boatControllers.Length; i++) {
            if (boatControllers[i] == boatController)
                return i;
        }

        return -1;
    }

    public RACE_STATE GetRaceState()
    {
        return raceState;
    }

    public STDTrack GetTrack()
    {
        return track;
    }

    /// <summary>
    /// Both setup methods reset only nextGoal and lap; finishedPosition, capsizedTimer and lapTimes
    /// keep whatever the passed records already hold.
    /// </summary>
    public void SetupTwoPlayerRace(RacePlayerInfo player1, RacePlayerInfo player2)
    {
        playerInfo.Clear();

        player1.nextGoal = 0;
        player1.lap = 0;
        player2.nextGoal = 0;
        player2.lap = 0;

        playerInfo.Add(player1);
        playerInfo.Add(player2);

        fourPlayerVerticalScreenDivider.SetActive(false);
    }

    public void SetupFourPlayerRace(RacePlayerInfo player1, RacePlayerInfo player2, RacePlayerInfo player3, RacePlayerInfo player4)
    {
        playerInfo.Clear();

        player1.nextGoal = 0;
        player1.lap = 0;
        player2.nextGoal = 0;
        player2.lap = 0;
        player3.nextGoal = 0;
        player3.lap = 0;
        player4.nextGoal = 0;
        player4.lap = 0;

        playerInfo.Add(player1);
        playerInfo.Add(player2);
        playerInfo.Add(player3);
        playerInfo.Add(player4);

        fourPlayerVerticalScreenDivider.SetActive(true);
    }

    void Awake()
    {
        // With racing disabled, the object deactivates before any camera hook or event listener is
        // registered.
        if (!GameConfig.instance.raftRace.raceEnabled) {
            gameObject.SetActive(false);
            return;
        }

        _instance = this;

        countDownCanvas.gameObject.SetActive(false);

        track = FindObjectOfType<STDTrack>();

        var trackElements = FindObjectsOfType<STBTrackElement>();
        segmentsTimes = new float[trackElements.Length];

        // Added beside any other onPreCull handler; OnDestroy removes only this one.
        Camera.onPreCull += OnPreCulling;

        // Checkpoint progress and stranding both arrive as events; OnDestroy removes both
        // listeners.
        Events.instance.AddListener<CheckpointTriggeredEvent>(PlayerHitTrackElement);
        Events.instance.AddListener<StrandingManager.PlayerStrandedEvent>(OnPlayerStrandedEvent);

        // HACK to activate weather maker after the player camera has been created by MultiplayerManager
        FindObjectOfType<WeatherMakerScript>(true).gameObject.SetActive(false);
        FindObjectOfType<WeatherMakerScript>(true).gameObject.SetActive(true);
    }

    void OnDestroy()
    {
        Camera.onPreCull -= OnPreCulling;
        Events.instance.RemoveListener<CheckpointTriggeredEvent>(PlayerHitTrackElement);
        Events.instance.RemoveListener<StrandingManager.PlayerStrandedEvent>(OnPlayerStrandedEvent);
    }

    /// <summary>
    /// Runs before each camera culls, which lets split screen show different indicators per camera:
    /// hide all, then show only the next checkpoint of the player whose camera is about to render.
    /// Cameras that belong to no player return early and see whatever the last player camera left
    /// visible.
    /// </summary>
    void OnPreCulling(Camera cam)
    {
        if (!Application.isPlaying)
            return;

        int showTrack = -1;
        for (int i = 0; i < playerInfo.Count; i++) {
            if (playerInfo[i].camera.camera != cam)
                continue;

            showTrack = playerInfo[i].nextGoal;
            break;
        }

        if (showTrack == -1)
            return;

        track.HideAllIndicators();
        // The modulo wraps past the last checkpoint. For example, with 6 elements and nextGoal 6,
        // element 0 is shown.
        track.GetElement(showTrack % track.GetTrackElementCount()).SetIndicatorsVisibility(true);
    }

    /// <summary>
    /// CountDown re-enters this method with RACE, which resets lapTime before the state changes.
    /// </summary>
    public void GoToRaceState(RACE_STATE what)
    {
        if (what == RACE_STATE.COUNTDOWN) {
            StartCoroutine(CountDown());
        } else if (what == RACE_STATE.RACE) {
            lapTime = 0;
        } else if (what == RACE_STATE.FINISHED) {
            StartCoroutine(FinishRace());
        }

        raceState = what;
    }

    public void OnEnterSegmentTrigger(STBTrackElement trackElement)
    {
    }

    void DisplayCountDownText(string t)
    {
        countDownText.text = t;
        // Each new text pops in from zero scale over half a second with a bounce ease.
        countDownText.rectTransform.ZKlocalScaleFrom(new Vector3(0, 0, 0), 0.5f).setEaseType(EaseType.BounceInOut).start();
    }

    /// <summary>
    /// track.preRaceCameraMovements needs at least one entry, because the camera is placed at entry
    /// 0 before the loop runs.
    /// </summary>
    IEnumerator CountDown()
    {
        // fade all screen components
        var allCanvases = FindObjectsOfType<CanvasGroup>();
        foreach (var canvas in allCanvases)
            canvas.alpha = 0;
        raceCanvas.gameObject.SetActive(false);

        //montage
        AudioManager.instance.StopMusic();
        AudioDatabase.instance.preRaceMusic.PlayUI();

        // The montage camera is a new instance of the multiplayer camera prefab with its
        // STBBoatCamera component and AudioListener disabled, so it can be moved here directly
        // while the player cameras keep their listeners.
        var cameraPrefab = FindObjectOfType<LocalMultiplayerManager>().cameraPrefab;
        var preRaceCameraGameObject = Instantiate(cameraPrefab);
        preRaceCameraGameObject.GetComponent<STBBoatCamera>().enabled = false;
        preRaceCameraGameObject.GetComponentInChildren<AudioListener>().enabled = false;
        preRaceCameraGameObject.SetActive(true);

        preRaceCameraGameObject.transform.position = track.preRaceCameraMovements[0].startPosition.position;
        preRaceCameraGameObject.transform.rotation = track.preRaceCameraMovements[0].startPosition.rotation;
        yield return null;

        foreach (var p in playerInfo)
            p.camera.camera.enabled = false;
        for (int i = 0; i < track.preRaceCameraMovements.Count; i++) {
            var pcm = track.preRaceCameraMovements[i];

            // f advances by deltaTime / time per frame, so a movement with time 3 lasts about 3
            // seconds. The last frame uses an f just under 1, not the exact end pose.
            float f = 0.0f;
            while (f < 1) {
                preRaceCameraGameObject.transform.position = Vector3.Lerp(pcm.startPosition.position, pcm.endPosition.position, f);
                preRaceCameraGameObject.transform.rotation = Quaternion.Lerp(pcm.startPosition.rotation, pcm.endPosition.rotation, f);
                f += Time.deltaTime / track.preRaceCameraMovements[i].time;
                yield return null;
            }
        }
        foreach (var p in playerInfo)
            p.camera.camera.enabled = true;

        // end montage
        raceCanvas.gameObject.SetActive(true);
        preRaceCameraGameObject.SetActive(false);
        blackBars.localScale = Vector3.one;
        countDownCanvas.gameObject.SetActive(true);
        // Holding Escape when the montage ends skips the 3-2-1 and goes straight to the race.
        if (!Input.GetKey(KeyCode.Escape)) {
            AudioManager.instance.PlaySoundUI(AudioDatabase.instance.raceCountDown);

            // countdown
            DisplayCountDownText("3");
            yield return new WaitForSeconds(1.0f);
            DisplayCountDownText("2");
            yield return new WaitForSeconds(1.0f);
            DisplayCountDownText("1");
            yield return new WaitForSeconds(1.0f);
        }

        AudioManager.instance.PlayMusic(AudioDatabase.instance.raceMusic);
        // The race starts before "GO!" appears. In the same frame, the black bars begin widening
        // to 1.75 scale and every faded CanvasGroup returns to full alpha.
        GoToRaceState(RACE_STATE.RACE);
        blackBars.ZKlocalScaleTo(1.75f, 1.75f, 1.75f, 1.5f).setEaseType(EaseType.SineOut).start();
        foreach (var canvas in allCanvases)
            canvas.alpha = 1;
        DisplayCountDownText("GO!");
        yield return new WaitForSeconds(2.0f);
        countDownCanvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// Started by GoToRaceState(FINISHED). It shows an empty count-down text, shrinks the black
    /// bars back to scale 1, and after 12 seconds of waits starts loading scene index 0.
    /// </summary>
    IEnumerator FinishRace()
    {
        countDownCanvas.gameObject.SetActive(true);

        DisplayCountDownText("");
        yield return new WaitForSeconds(2);

        blackBars.ZKlocalScaleTo(new Vector3(1, 1, 1), 1.5f)
            .setEaseType(EaseType.SineOut)
            .start();

        yield return new WaitForSeconds(10);

        // Block rrcalc so it's not executing while we load the next scene
        RRCalculator.pauseRequests = true;
        while (RRCalculator.anyCalculatorRunning) {
            // wait for rrcalc to finish
            Debug.Log("Post race - waiting for rrcalc to finish...");
            yield return null;
        }
        // RRCalculator requests stay paused for the whole load and are re-enabled only in the load
        // operation's completed callback.
        SceneManager.LoadSceneAsync(0).completed += operation => RRCalculator.pauseRequests = false;
    }

    /// <summary>
    /// Reads time as milliseconds. For example, 83456 gives 1 minute, 83 - 60 = 23 seconds and
    /// 83456 - 60000 - 23000 = 456 ms, shown as "01:23:456". The int cast drops fractions.
    /// </summary>
    public string FormatTime(float time)
    {
        int minutes = (int)time / 60000;
        int seconds = (int)time / 1000 - 60 * minutes;
        int milliseconds = (int)time - minutes * 60000 - 1000 * seconds;
        return $"{minutes:00}:{seconds:00}:{milliseconds:000}";
    }

    void LateUpdate()
    {
        if (raceState == RACE_STATE.RACE) {
            lapTime += Time.deltaTime;

            // Race order puts more laps first, then a higher nextGoal. On a tie, the boat nearer
            // the closest point of the next checkpoint's trigger collider goes first. For example,
            // of two boats heading for checkpoint 4 on the same lap, one 12 units away sorts ahead
            // of one 30 units away.
            playerInfo.Sort((RacePlayerInfo a, RacePlayerInfo b) =>
            {
                if (a.lap == b.lap) {
                    if (a.nextGoal == b.nextGoal) {
                        var collider = track.GetElement(a.nextGoal % track.GetTrackElementCount()).trigger.GetComponent<Collider>();
                        var aPosition = a.boatController.transform.position;
                        var bPosition = b.boatController.transform.position;
                        var aPoint = collider.ClosestPoint(aPosition);
                        var bPoint = collider.ClosestPoint(bPosition);
                        return Vector3.Distance(aPoint, aPosition).CompareTo(Vector3.Distance(bPoint, bPosition));
                    } else
                        return b.nextGoal.CompareTo(a.nextGoal);
                } else
                    return b.lap.CompareTo(a.lap);
            });

            for (var i = 0; i < playerInfo.Count; i++) {
                // Finished players keep the last position their UI was given.
                if (playerInfo[i].finishedPosition == -1)
                    playerInfo[i].ui.SetRacePosition(i + 1, playerInfo[i].lap + 1, playerInfo[i].nextGoal, track.GetTrackElementCount());

                // Catch-up: the leader gets 1.0 and every other boat 1.25, and either is halved
                // when IsBoatInsideTrack is false, so a trailing boat off track gets 0.625.
                playerInfo[i].boatController.forceMultiplier = i == 0 ? 1.0f : 1.25f;
                playerInfo[i].boatController.forceMultiplier *= (track.IsBoatInsideTrack(playerInfo[i].boatController) ? 1.0f : 0.5f);

                // Progression checks
                if (playerInfo[i].boatController.transform.up.y < 0.0f) {
                    // A negative up.y means the boat is upside down. The sound plays only on the
                    // first such frame, and the boat is righted after capsizedTimeToReset seconds
                    // of staying over.
                    if (playerInfo[i].capsizedTimer == RacePlayerInfo.capsizedTimeToReset)
                        AudioManager.instance.PlaySoundUI(AudioDatabase.instance.capsized);

                    playerInfo[i].capsizedTimer -= Time.deltaTime;
                    if (playerInfo[i].capsizedTimer <= 0) {
                        playerInfo[i].capsizedTimer = RacePlayerInfo.capsizedTimeToReset;

                        // Clearing pitch and roll keeps the heading. LookAt then aims at the
                        // midpoint between the next checkpoint's buoys, and the 180-degree turn
                        // swings the boat around from that point.
                        var l = playerInfo[i].boatController.transform.localEulerAngles;
                        l.x = 0;
                        l.z = 0;
                        playerInfo[i].boatController.transform.localEulerAngles = l;

                        // Find a track element
                        var element = track.GetElement(playerInfo[i].nextGoal % track.GetTrackElementCount());
                        Vector3 lookPoint = Vector3.Lerp(element.leftBuoy.transform.position, element.rightBuoy.transform.position, 0.5f);
                        playerInfo[i].boatController.transform.LookAt(lookPoint);
                        playerInfo[i].boatController.transform.Rotate(0, 180, 0);

                        // You pay for this
                        playerInfo[i].boatController.ApplyFuel(0.2f);

                        Events.instance.Raise(new CapsizedEvent() { boatController = playerInfo[i].boatController });
                    }
                } else {
                    // Any upright frame restarts the full two-second count.
                    playerInfo[i].capsizedTimer = RacePlayerInfo.capsizedTimeToReset;
                }
            }

            for (int i = 0; i < playerInfo.Count; i++) {
                // Finished boats get a constant (0, -1) axis every frame and skip all player
                // input.
                if (playerInfo[i].finishedPosition != -1) {
                    // back off!
                    playerInfo[i].boatController.input.axis = new Vector2(0, -1);
                    continue;
                } else {
                    // The axis is rebuilt from zero each frame. Boost and horn are only ever set
                    // to true here, on button release, and are left alone when already set.
                    playerInfo[i].boatController.input.axis = Vector2.zero;
                }

                // Controller input
                if (playerInfo[i].playerIndex < Gamepad.all.Count) {
                    // Gamepads are matched by position in Gamepad.all. Steering x comes from the
                    // right stick, and y from the negated left stick, so pushing the stick up
                    // gives -1.
                    var gamepad = Gamepad.all[playerInfo[i].playerIndex];

                    playerInfo[i].boatController.input.axis = new Vector2(gamepad.rightStick.x.ReadValue(), -gamepad.leftStick.y.ReadValue());

                    if (!playerInfo[i].boatController.input.boost)
                        playerInfo[i].boatController.input.boost = gamepad.rightShoulder.wasReleasedThisFrame;
                    if (!playerInfo[i].boatController.input.horn)
                        playerInfo[i].boatController.input.horn = gamepad.leftShoulder.wasReleasedThisFrame;
                }

                // Keyboard input (also added to controller input for local multiplayer)
                playerInfo[i].boatController.input.playerIndex = playerInfo[i].playerIndex;

                // Only player indexes 0 and 1 have keyboard bindings. Keys add to any gamepad
                // axis, so a component can reach 2 in size when both are used. W and Up give -1 to
                // match the negated stick.
                if (playerInfo[i].playerIndex == 0) {
                    playerInfo[i].boatController.input.axis += new Vector2
                    (
                        Input.GetKey(KeyCode.D) ? 1 : Input.GetKey(KeyCode.A) ? -1 : 0,
                        Input.GetKey(KeyCode.W) ? -1 : Input.GetKey(KeyCode.S) ? 1 : 0
                    );
                    if (!playerInfo[i].boatController.input.boost && Input.GetKeyUp(KeyCode.E))
                        playerInfo[i].boatController.input.boost = true;
                    if (!playerInfo[i].boatController.input.horn && Input.GetKeyUp(KeyCode.Q))
                        playerInfo[i].boatController.input.horn = true;
                } else if (playerInfo[i].playerIndex == 1) {
                    playerInfo[i].boatController.input.axis += new Vector2
                    (
                        Input.GetKey(KeyCode.RightArrow) ? 1 : Input.GetKey(KeyCode.LeftArrow) ? -1 : 0,
                        Input.GetKey(KeyCode.UpArrow) ? -1 : Input.GetKey(KeyCode.DownArrow) ? 1 : 0
                    );
                    if (!playerInfo[i].boatController.input.boost && Input.GetKeyUp(KeyCode.Return))
                        playerInfo[i].boatController.input.boost = true;
                    if (!playerInfo[i].boatController.input.horn && Input.GetKeyUp(KeyCode.RightShift))
                        playerInfo[i].boatController.input.horn = true;
                }
            }
        }
    }

    /// <summary>
    /// Trace with 3 elements and 2 laps: hitting 0, 1 and 2 moves nextGoal to 3. Hitting 0 again
    /// sets lap 1 and nextGoal 1, because element 0 was just crossed. After 1 and 2, another 0
    /// makes lap 2, equal to the lap count, so the player finishes. Hitting an element below
    /// nextGoal changes nothing.
    /// </summary>
    public void PlayerHitTrackElement(CheckpointTriggeredEvent e)
    {
        for (int i = 0; i < playerInfo.Count; i++) {
            if (playerInfo[i].boatController != e.boatController)
                continue;

            int elementIndex = track.GetTrackElementIndex(e.trackElement);
            int elementCount = track.GetTrackElementCount();
            if (elementIndex == playerInfo[i].nextGoal) {
                playerInfo[i].nextGoal++;
                // With a single lap, the player finishes at the last checkpoint without crossing
                // element 0 again.
                if (GameConfig.instance.raftRace.numberOfLaps == 1 && playerInfo[i].nextGoal >= elementCount) {
                    PlayerFinishedTrack(i);
                }
                playerInfo[i].ui.warningMissedCheckpointGameObject.SetActive(false);
            } else if (playerInfo[i].nextGoal >= elementCount && elementIndex == 0 && playerInfo[i].finishedPosition == -1) {
                playerInfo[i].lap++;
                playerInfo[i].nextGoal = 1;
                if (playerInfo[i].lap == GameConfig.instance.raftRace.numberOfLaps)
                    PlayerFinishedTrack(i);
                playerInfo[i].ui.warningMissedCheckpointGameObject.SetActive(false);
            } else if (playerInfo[i].nextGoal < elementIndex) {
                // missed checkpoints
                playerInfo[i].ui.warningMissedCheckpointGameObject.SetActive(true);
            }
        }
    }

    void OnPlayerStrandedEvent(StrandingManager.PlayerStrandedEvent e)
    {
        ResetPlayerBoat(e.boatController);
    }

    /// <summary>
    /// Example with 5 elements: nextGoal 0 uses element 0 and wraps to element 4 as the previous
    /// one; nextGoal 5 also uses element 0 and element 4.
    /// </summary>
    public void ResetPlayerBoat(STDBoatController playerBoatController)
    {
        foreach (var player in playerInfo) {
            if (player.boatController != playerBoatController)
                continue;

            var element = track.GetElement(player.nextGoal % track.GetTrackElementCount());
            var prevElement = track.GetElement((player.nextGoal - 1) < 0 ? (track.GetTrackElementCount() - 1) : (player.nextGoal - 1));
            Vector3 buoy = Vector3.Lerp(element.leftBuoy.transform.position, element.rightBuoy.transform.position, 0.5f);
            Vector3 prevBuoy = Vector3.Lerp(prevElement.leftBuoy.transform.position, prevElement.rightBuoy.transform.position, 0.5f);

            // Put the boat slightly backward
            player.boatController.transform.position = buoy - (buoy - prevBuoy).normalized * 10.0f;
            // The boat was placed 10 units from the next checkpoint's midpoint toward the previous
            // one. It is now set upright and turned to face the previous midpoint.
            player.boatController.transform.up = Vector3.up;
            player.boatController.transform.LookAt(prevBuoy);
        }
    }

    /// <summary>
    /// Overwrites nextGoal directly, without touching lap or the missed-checkpoint warning.
    /// </summary>
    public void SetPlayerNextCheckpoint(STDBoatController controller, int checkPointIndex)
    {
        foreach (var player in playerInfo) {
            if (player.boatController == controller)
                player.nextGoal = checkPointIndex;
        }
    }

    /// <summary>
    /// i is the player's index in the list as LateUpdate last sorted it, so finishedPosition
    /// records the 0-based race position at that moment.
    /// </summary>
    void PlayerFinishedTrack(int i)
    {
        playerInfo[i].finishedPosition = i;

        // send back other cameras
        foreach (var cam in FindObjectsOfType<STBBoatCamera>()) {
            if (cam.boatController == playerInfo[i].boatController) {
                // Flips the sign and triples the size, so a distance of 8 becomes -24.
                cam.distance *= -3;
            }
        }

        // stop the game
        for (int j = 0; j < playerInfo.Count; j++) {
            // The loop reaches the last index only if no player still has finishedPosition -1, so
            // FINISHED is entered once everyone is done.
            if (playerInfo[j].finishedPosition == -1)
                break;

            if (j == playerInfo.Count - 1) {
                GoToRaceState(RACE_STATE.FINISHED);
            }
        }
    }

    /// <summary>
    /// Returns false for a boat that is not in the race list.
    /// </summary>
    public bool PlayerHasFinishedRace(STDBoatController boatController)
    {
        for (int i = 0; i < playerInfo.Count; i++) {
            if (playerInfo[i].boatController == boatController)
                return playerInfo[i].finishedPosition != -1;
        }
        return false;
    }

    /// <summary>
    /// PRE and PRE_TRACK_PREVIEW get no special handling in GoToRaceState.
    /// </summary>
    public enum RACE_STATE
    {
        PRE,
        PRE_TRACK_PREVIEW,
        COUNTDOWN,
        RACE,
        FINISHED
    }
}
#endregion
