/*
 * Drives one boat from gamepads and the keyboard each frame, and narrows the camera's viewport
 * whenever the screen size changes. A timer rights the boat after it has been upside down for a
 * while. It also exposes itself as a static instance.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InstructorBoatController : MonoBehaviour
{
    public STDBoatController boatController;
    public STBCamera cameraController;

    public int controllerIndex = -1; //Separate controller for this script as we want to kee the current inputs from ai-gamepad (index = 1) on INSTRUCTORVERSIONENABLED

    /// <summary>
    /// The cached size limits viewport recalculation to frames where the resolution changed.
    /// </summary>
    private int lastScreenWidth, lastScreenHeight;

    /// <summary>
    /// The timer starts equal to the reset time, and that equality marks the first capsized frame,
    /// so the sound plays once.
    /// </summary>
    float capsizedTimer = 3;
    float capsizedTimeToReset = 3;

    private static InstructorBoatController _instance;
    public static InstructorBoatController instance { get { return _instance; } }

    void Start()
    {
        // The instance is set in Start and cleared in OnDestroy.
        _instance = this;

        Events.instance.AddListener<StrandingManager.PlayerStrandedEvent>(OnPlayerStrandedEvent);
        Events.instance.AddListener<CapsizedEvent>(OnPlayerCapsized);
    }

    void OnDestroy()
    {
        _instance = null;

        Events.instance.RemoveListener<StrandingManager.PlayerStrandedEvent>(OnPlayerStrandedEvent);
        Events.instance.RemoveListener<CapsizedEvent>(OnPlayerCapsized);
    }

    void OnPlayerStrandedEvent(StrandingManager.PlayerStrandedEvent e)
    {
    }
    
    void OnPlayerCapsized(CapsizedEvent e)
    {
    }

    void LateUpdate()
    {
        if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
        {
            // In landscape, it subtracts 35% of a 16:9 width at screen height; 1920x1080 gives
            // 1920 - 1080/9*16*0.35 = 1248. Otherwise it subtracts 480.
            float resolutionW = Screen.width > Screen.height ? Screen.width - ((float)Screen.height) / 9f * 16 * .35f : Screen.width - 480;
            cameraController.GetComponentInChildren<Camera>().pixelRect = new Rect(0, 0, resolutionW, Screen.height);

            lastScreenHeight = Screen.height;
            lastScreenWidth = Screen.width;
        }

        // The axis is zeroed and then summed over every matching device, so inputs add up and can
        // exceed 1.
        boatController.input.axis = Vector2.zero;

        boatController.input.playerIndex = controllerIndex;

        Vector2 lookAxis = new Vector2();

        // An index of -1 reads every gamepad plus the keyboard; otherwise it reads only that
        // gamepad.
        for (int index = 0; index < Gamepad.all.Count; index++)
        {
            if(controllerIndex == -1 || index == controllerIndex)
            {
                Gamepad gamepad = Gamepad.all[index];

                // Steering comes from the right stick's X, and throttle from the left stick's Y,
                // inverted.
                boatController.input.axis += new Vector2(gamepad.rightStick.x.ReadValue(), -gamepad.leftStick.y.ReadValue());

                // Boost and horn are only ever set here, on button release. They stay true until a
                // consumer clears them, as CargoHold does for boost.
                if (!boatController.input.boost)
                    boatController.input.boost = gamepad.rightShoulder.wasReleasedThisFrame;
                
                if (!boatController.input.horn)
                    boatController.input.horn = gamepad.leftShoulder.wasReleasedThisFrame;
            }
        }

        if (controllerIndex == -1)
        {
            // W gives -1 and S gives +1, matching the inverted stick; D wins over A.
            boatController.input.axis += new Vector2((Input.GetKey(KeyCode.D) ? 1 : Input.GetKey(KeyCode.A) ? -1 : 0), (Input.GetKey(KeyCode.W) ? -1 : Input.GetKey(KeyCode.S) ? 1 : 0));

            if (!boatController.input.boost)
                boatController.input.boost = Input.GetKeyUp(KeyCode.E);
            
            if (!boatController.input.horn)
                boatController.input.horn = Input.GetKeyUp(KeyCode.Q);
            
            lookAxis += new Vector2((Input.GetKey(KeyCode.RightArrow) ? 1 : Input.GetKey(KeyCode.LeftArrow) ? -1 : 0), (Input.GetKey(KeyCode.UpArrow) ? -1 : Input.GetKey(KeyCode.DownArrow) ? 1 : 0)); //Keyboard camera
        }

        // The camera turns at 45 degrees per second, with pitch held between -70 and -7.5.
        cameraController.rotationX = (cameraController.rotationX + lookAxis.x * -45 * Time.deltaTime) % 360;
        cameraController.rotationY = Mathf.Clamp(cameraController.rotationY + lookAxis.y * 45 * Time.deltaTime, -70, -7.5f);

        // A negative up.y means the hull is upside down.
        if (boatController.transform.up.y < 0)
        {
            if(capsizedTimer == capsizedTimeToReset)
            {
                AudioManager.instance.PlaySoundUI(AudioDatabase.instance.capsized);
            }

            capsizedTimer -= Time.deltaTime;
            if (capsizedTimer <= 0)
            {
                // The reset restores the timer, as does righting itself early.
                capsizedTimer = capsizedTimeToReset;
                Vector3 localEulerAngles = boatController.transform.localEulerAngles;
                localEulerAngles.x = 0f;
                localEulerAngles.z = 0f;

                // Only pitch and roll are zeroed, so the boat keeps its heading.
                boatController.transform.localEulerAngles = localEulerAngles;
                boatController.ApplyFuel(.2f);

                // Subscribers such as CargoHold and DragRaceManager react to this event; this
                // class's own handler is empty.
                Events.instance.Raise(new CapsizedEvent() { boatController = boatController });
            }
        }
        else
        {
            capsizedTimer = capsizedTimeToReset;
        }
    }
}
