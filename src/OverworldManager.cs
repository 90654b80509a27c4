/*
 * Runs the overworld map. Each LateUpdate merges gamepad and keyboard steering into one clamped
 * axis for the boat. While a level selector holds the selection, it places a popup over that level
 * and fills a hold-to-load slider. A full slider records the level's config name and position,
 * then loads that config's scenes. The static position is applied on the next Start, so the boat
 * reappears near the level it left from.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class OverworldManager : MonoBehaviour
{
    public STDBoatController boatController;
    public static OverworldLevelSelector levelSelected;
    static Vector3 lastPosition;
    
    Canvas baseCanvas;
    RectTransform baseCanvasRectTransform;

    public RectTransform popupUI;
    public Image popupLevelImage;
    public Text popupLevelTitle;

    public RectTransform loadUI;
    public Slider slider, fourPlayerSlider;

    public Button fourPlayerButton;
    
    void Start()
    {
        //Move boat to last position
        if (lastPosition != Vector3.zero)
        {
            Vector3 updated = lastPosition;
            updated.y = 6;
            boatController.transform.position = updated;
        }
        
        //Cache frequent getcomponent
        baseCanvas = popupUI.GetComponentInParent<Canvas>();
        baseCanvasRectTransform = baseCanvas.GetComponent<RectTransform>();

        //4 Player Button
        fourPlayerSlider.value = PlayerPrefs.GetInt("FOUR_PLAYERS", 0);
        fourPlayerButton.onClick.AddListener(() =>
        {
            //Update UI
            fourPlayerSlider.value = (fourPlayerSlider.value == 0) ? 1 : 0;

            //Save Prefs
            PlayerPrefs.SetInt("FOUR_PLAYERS", (int)fourPlayerSlider.value);
            PlayerPrefs.Save();
        });
        
        AudioManager.instance.PlayMusic(AudioDatabase.instance.overworldMusic);
    }

    void LateUpdate()
    {
        var axis = Vector2.zero;
        bool pressed = false;

        for (int i = 0; i < Gamepad.all.Count; i++)
        {
            // x comes from the right stick and y from the inverted left stick. Keyboard forward (W
            // or Up) likewise gives -1, so forward is negative y throughout.
            axis += new Vector2(Gamepad.all[i].rightStick.x.ReadValue(), -Gamepad.all[i].leftStick.y.ReadValue());
            pressed = pressed || Gamepad.all[i].rightShoulder.isPressed;
        }

        axis += new Vector2((Input.GetKey(KeyCode.D) ? 1f : (Input.GetKey(KeyCode.A) ? -1 : 0)), Input.GetKey(KeyCode.W) ? -1f : (Input.GetKey(KeyCode.S) ? 1f : 0f));
        axis += new Vector2((Input.GetKey(KeyCode.RightArrow) ? 1f : (Input.GetKey(KeyCode.LeftArrow) ? -1 : 0)), Input.GetKey(KeyCode.UpArrow) ? -1f : (Input.GetKey(KeyCode.DownArrow) ? 1f : 0f));
        pressed = pressed || Input.GetKey(KeyCode.E);
        pressed = pressed || Input.GetKey(KeyCode.Return);
        

        // Sources add up before clamping: holding D and Right together gives x = 2, which is
        // clamped to 1.
        if (axis.y > 1)
            axis.y = 1;
        if (axis.y < -1)
            axis.y = -1;
        if (axis.x > 1)
            axis.x = 1;
        if (axis.x < -1)
            axis.x = -1;

        boatController.input.axis = axis;

        if (levelSelected != null)
        {
            popupUI.gameObject.SetActive(true);
            loadUI.gameObject.SetActive(true);
            popupLevelImage.sprite = levelSelected.levelImage;
            popupLevelTitle.text = levelSelected.levelTitle;

            // The viewport point runs from 0 to 1 and is scaled by the canvas size: (0.5, 0.25) on
            // a 1920×1080 canvas becomes (960, 270).
            var screenPosition = Camera.main.WorldToViewportPoint(levelSelected.transform.position);
            var rectRect = baseCanvasRectTransform.rect;
            screenPosition.x *= rectRect.width;
            screenPosition.y *= rectRect.height;

            popupUI.anchoredPosition = screenPosition;

            if (pressed)
            {
                // The fill grows by elapsed seconds, so with a maximum of 1 a hold of about one
                // second starts loading, and releasing drains it at the same rate.
                slider.value += Time.deltaTime;

                if (slider.value >= 1f)
                {
                    GameConfig.selectedConfig = levelSelected.config.name;
                    // Kept in a static so that Start can place the boat here when the overworld is
                    // loaded again.
                    lastPosition = levelSelected.transform.position;

                    GameConfig config = GameConfig.instance;
                    for (int i = 0; i < config.scenes.Length; i++)
                    {
                        SceneManager.LoadScene(config.scenes[i], i == 0 ? LoadSceneMode.Single : LoadSceneMode.Additive);
                    }
                }
            }
            else
                slider.value -= Time.deltaTime;
        }
        else
        {
            popupUI.gameObject.SetActive(false);
            loadUI.gameObject.SetActive(false);
            // Leaving the zone resets progress at once, so a new selection always starts from an
            // empty slider.
            slider.value = 0f;
        }
    }
}
