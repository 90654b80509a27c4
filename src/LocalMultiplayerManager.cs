/*
 * Sets up a split-screen race as soon as the scene starts. It reads the saved player count and
 * runs the matching button handler. That handler clones a vessel and a camera rig for each player
 * at the track's spawn points, links each camera to its vessel and gives each camera its own part
 * of the screen. It then passes one info record per player to the race manager and starts the
 * countdown. The menu canvas is shown first and is hidden again by whichever handler runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class LocalMultiplayerManager : MonoBehaviour {

    public Canvas menuCanvas;
    public Button twoPlayerButton, fourPlayerButton;

    /// <summary>
    /// The in-scene camera object is the template for every clone, and Instantiate copies its
    /// active state, so it is deactivated only after all clones exist; deactivating it earlier
    /// would produce inactive cameras.
    /// </summary>
    [Header("In scene prefab. Do not use actual prefab.")]
    public GameObject cameraPrefab;

    void Start()
    {
        // The scene must contain a track with at least as many spawn points as players (2 or 4),
        // since the handlers index them directly.
        var track = FindObjectOfType<STDTrack>();
        
        menuCanvas.gameObject.SetActive(true);

        // Both handlers follow the same order: spawn a vessel, clone a camera, point the camera's
        // controller and transform at that vessel, then set its viewport.
        twoPlayerButton.onClick.AddListener(() => {
            GameObject vessel1 = Instantiate(GetPlayerVessel(0), track.spawnPoints[0].position, track.spawnPoints[0].rotation);
            GameObject cam1 = Instantiate(cameraPrefab, cameraPrefab.transform.position, cameraPrefab.transform.rotation);
            STBBoatCamera stbCamVessel1 = cam1.GetComponentInChildren<STBBoatCamera>();
            stbCamVessel1.boatController = vessel1.GetComponent<STDBoatController>();
            stbCamVessel1.boatTransform = vessel1.transform;
            // Viewport rects are normalized with the origin at the bottom left, so (0, 0, 0.5, 1)
            // is the left half at full height and player 2 gets the right half.
            cam1.GetComponentInChildren<Camera>().rect = new Rect(0, 0, 0.5f, 1);

            GameObject vessel2 = Instantiate(GetPlayerVessel(1), track.spawnPoints[1].position, track.spawnPoints[1].rotation);
            GameObject cam2 = Instantiate(cameraPrefab, cameraPrefab.transform.position, cameraPrefab.transform.rotation);
            STBBoatCamera stbCamVessel2 = cam2.GetComponentInChildren<STBBoatCamera>();
            stbCamVessel2.boatController = vessel2.GetComponent<STDBoatController>();
            stbCamVessel2.boatTransform = vessel2.transform;
            cam2.GetComponentInChildren<Camera>().rect = new Rect(0.5f, 0, 0.5f, 1);
            // Unity expects only one active AudioListener in a scene, so only the first player's
            // camera keeps listening.
            cam2.GetComponentInChildren<AudioListener>().enabled = false;

            menuCanvas.gameObject.SetActive(false);
            cameraPrefab.SetActive(false);

            // Each info record reuses the controller already assigned to the camera and finds the
            // stability UI and BoatPhysics mesh collider among the vessel's children, so every
            // vessel prefab must contain both.
            STBRaceManager.instance.SetupTwoPlayerRace(
                new STBRaceManager.RacePlayerInfo {
                    ui = vessel1.GetComponentInChildren<STBPlayerStabilityUI>(),
                    boatController = stbCamVessel1.boatController,
                    camera = stbCamVessel1,
                    boatCollider = vessel1.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                    playerIndex = 0,
                },
                new STBRaceManager.RacePlayerInfo {
                    ui = vessel2.GetComponentInChildren<STBPlayerStabilityUI>(),
                    boatController = stbCamVessel2.boatController,
                    camera = stbCamVessel2,
                    boatCollider = vessel2.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                    playerIndex = 1,
                }
            );

            // The countdown state is entered only after the race manager has the player records.
            STBRaceManager.instance.GoToRaceState(STBRaceManager.RACE_STATE.COUNTDOWN);
        });

        // Quadrant layout: y = 0.5 is the top row, so players 1 and 2 are top-left and top-right,
        // and players 3 and 4 are bottom-left and bottom-right.
        fourPlayerButton.onClick.AddListener(() => {
            GameObject vessel1 = Instantiate(GetPlayerVessel(0), track.spawnPoints[0].position, track.spawnPoints[0].rotation);
            GameObject cam1 = Instantiate(cameraPrefab, cameraPrefab.transform.position, cameraPrefab.transform.rotation);
            STBBoatCamera stbCamVessel1 = cam1.GetComponentInChildren<STBBoatCamera>();
            stbCamVessel1.boatController = vessel1.GetComponent<STDBoatController>();
            stbCamVessel1.boatTransform = vessel1.transform;
            cam1.GetComponentInChildren<Camera>().rect = new Rect(0, 0.5f, 0.5f, 0.5f);

            GameObject vessel2 = Instantiate(GetPlayerVessel(1), track.spawnPoints[1].position, track.spawnPoints[1].rotation); 
            GameObject cam2 = Instantiate(cameraPrefab, cameraPrefab.transform.position, cameraPrefab.transform.rotation);
            STBBoatCamera stbCamVessel2 = cam2.GetComponentInChildren<STBBoatCamera>();
            stbCamVessel2.boatController = vessel2.GetComponent<STDBoatController>();
            stbCamVessel2.boatTransform = vessel2.transform;
            cam2.GetComponentInChildren<Camera>().rect = new Rect(0.5f, 0.5f, 0.5f, 0.5f);

            GameObject vessel3 = Instantiate(GetPlayerVessel(2), track.spawnPoints[2].position, track.spawnPoints[2].rotation);
            GameObject cam3 = Instantiate(cameraPrefab, cameraPrefab.transform.position, cameraPrefab.transform.rotation);
            STBBoatCamera stbCamVessel3 = cam3.GetComponentInChildren<STBBoatCamera>();
            stbCamVessel3.boatController = vessel3.GetComponent<STDBoatController>();
            stbCamVessel3.boatTransform = vessel3.transform;
            cam3.GetComponentInChildren<Camera>().rect = new Rect(0, 0, 0.5f, 0.5f);

            GameObject vessel4 = Instantiate(GetPlayerVessel(3), track.spawnPoints[3].position, track.spawnPoints[3].rotation);
            GameObject cam4 = Instantiate(cameraPrefab, cameraPrefab.transform.position, cameraPrefab.transform.rotation);
            STBBoatCamera stbCamVessel4 = cam4.GetComponentInChildren<STBBoatCamera>();
            stbCamVessel4.boatController = vessel4.GetComponent<STDBoatController>();
            stbCamVessel4.boatTransform = vessel4.transform;
            cam4.GetComponentInChildren<Camera>().rect = new Rect(0.5f, 0, 0.5f, 0.5f);

            // Players 2 to 4 are muted so that player 1's listener stays the single active one.
            cam2.GetComponentInChildren<AudioListener>().enabled = false;
            cam3.GetComponentInChildren<AudioListener>().enabled = false;
            cam4.GetComponentInChildren<AudioListener>().enabled = false;

            menuCanvas.gameObject.SetActive(false);
            cameraPrefab.SetActive(false);

            var player1RaceInfo = new STBRaceManager.RacePlayerInfo {
                ui = vessel1.GetComponentInChildren<STBPlayerStabilityUI>(),
                boatController = stbCamVessel1.boatController,
                camera = stbCamVessel1,
                boatCollider = vessel1.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                playerIndex = 0,
            };
            var player2RaceInfo = new STBRaceManager.RacePlayerInfo {
                ui = vessel2.GetComponentInChildren<STBPlayerStabilityUI>(),
                boatController = stbCamVessel2.boatController,
                camera = stbCamVessel2,
                boatCollider = vessel2.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                playerIndex = 1,
            };
            var player3RaceInfo = new STBRaceManager.RacePlayerInfo {
                ui = vessel3.GetComponentInChildren<STBPlayerStabilityUI>(),
                boatController = stbCamVessel3.boatController,
                camera = stbCamVessel3,
                boatCollider = vessel3.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                playerIndex = 2,
            };
            var player4RaceInfo = new STBRaceManager.RacePlayerInfo {
                ui = vessel4.GetComponentInChildren<STBPlayerStabilityUI>(),
                boatController = stbCamVessel4.boatController,
                camera = stbCamVessel4,
                boatCollider = vessel4.GetComponentInChildren<BoatTutorial.BoatPhysics>().meshCollider,
                playerIndex = 3,
            };

            STBRaceManager.instance.SetupFourPlayerRace(player1RaceInfo, player2RaceInfo, player3RaceInfo, player4RaceInfo);
            STBRaceManager.instance.GoToRaceState(STBRaceManager.RACE_STATE.COUNTDOWN);
        });

        // GetInt without a default returns 0 for a missing key, so a first run starts two players
        // and any nonzero stored value starts four.
        if (PlayerPrefs.GetInt("FOUR_PLAYERS") == 0)
        {
            // Invoke runs the listener registered above right away, so the race is built during
            // Start without a button press.
            twoPlayerButton.onClick.Invoke();
        }
        else
        {
            fourPlayerButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// When sameVessels is set, every player gets the vessel at sameVesselIndex. Otherwise the
    /// index wraps around the array: with 3 vessels, player index 3 gives 3 % 3 = 0, so player 4
    /// reuses the first vessel. The array must not be empty, because integer modulo by zero throws.
    /// </summary>
    GameObject GetPlayerVessel(int playerIndex)
    {
        if (GameConfig.instance.raftRace.sameVessels)
            return GameConfig.instance.raftRace.vessels[GameConfig.instance.raftRace.sameVesselIndex];

        return GameConfig.instance.raftRace.vessels[playerIndex % GameConfig.instance.raftRace.vessels.Length];
    }
}
