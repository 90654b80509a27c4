/*
 * Main menu for picking a level. It builds one card per configured level by cloning a hidden
 * template and keeps two player-count toggles in step with a saved preference. Each LateUpdate
 * raises the selected card and fills a hold-to-confirm circle while a confirm key or shoulder
 * button is held. A full circle stores the level's config name and loads that config's scenes. A
 * second circle on the exit button quits in the same hold-to-confirm way. The last selected card
 * index is static, so it survives scene reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

public class MainMenu : MonoBehaviour {

    [SerializeField]
    public List<LevelInfo> levels;

    public GameObject levelCardPrefab;

    public RectTransform loadUI;
    public Toggle twoPlayerToggle, fourPlayerToggle;
    public Image fillerCircleImage, exitFillerCircleImage;

    public Button websiteButton;

    /// <summary>
    /// Cards line up with levels by index; LateUpdate reads cards[i] for every i below
    /// levels.Count.
    /// </summary>
    private List<GameObject> cards = new List<GameObject>();

    public float levelCardSelectedTranslation = 100f;

    static int selectedLevel = 0;
    void Start() {

        // The template stays hidden so it does not appear as an extra card; each clone is
        // activated explicitly.
        levelCardPrefab.SetActive(false);

        // spawn level card object for all levels based on configured array
        for (int i = 0; i < levels.Count; i++) {
            GameObject card = Instantiate(levelCardPrefab, levelCardPrefab.transform.parent, worldPositionStays: true);
            cards.Add(card);
            card.SetActive(true);

            // The child path must exist in the template, or Find returns null and the sprite
            // assignment throws.
            card.transform.Find("Card/Image/Mask/SubImage").GetComponentInChildren<Image>().sprite = levels[i].levelImage;
            card.GetComponentInChildren<Text>().text = levels[i].levelName;
        }

        // configure player count setting buttons
        fourPlayerToggle.isOn = PlayerPrefs.GetInt("FOUR_PLAYERS", 0) == 1;
        // The toggles exclude each other: each listener saves the preference and sets the other
        // toggle to the opposite value. That sets off the other listener, which saves the same
        // value. The chain stops because a Toggle raises onValueChanged only when its value
        // actually changes. isOn is set before AddListener, so loading the saved value fires no
        // listener.
        fourPlayerToggle.onValueChanged.AddListener((bool value) => {
            PlayerPrefs.SetInt("FOUR_PLAYERS", value ? 1 : 0);
            PlayerPrefs.Save();
            twoPlayerToggle.isOn = !value;
        });

        twoPlayerToggle.isOn = PlayerPrefs.GetInt("FOUR_PLAYERS", 0) == 0;
        twoPlayerToggle.onValueChanged.AddListener((bool value) => {
            PlayerPrefs.SetInt("FOUR_PLAYERS", value ? 0 : 1);
            PlayerPrefs.Save();
            fourPlayerToggle.isOn = !value;
        });
        
        websiteButton.onClick.AddListener(() => {
            Application.OpenURL("https://www.raft-race.example");
        });

        // preselect first level
        EventSystem.current.SetSelectedGameObject(cards[0]);

        StartCoroutine(StabilityEngineRequestManager.Request("0\n1000     0     0     0", ""));
    }

    void LateUpdate() {

        // detect wether a card is pressed and activate if wanted
        var eventSystem = EventSystem.current;

        // GetKey reports a held key on every frame, which is what the fill needs in order to grow
        // over time.
        bool pressed = Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Space);
        for (int i = 0; i < Gamepad.all.Count; i++) {
            pressed = pressed || Gamepad.all[i].rightShoulder.isPressed;
        }

        bool cardSelected = false;

        for (int i = 0; i < levels.Count; i++) {
            bool selected = eventSystem.currentSelectedGameObject == cards[i];

            var card = cards[i].transform.GetChild(0);
            // Moving a fixed fraction of the remaining distance each frame gives an ease-out: at
            // 60 fps the factor is about 0.083.
            card.transform.localPosition = Vector3.Lerp(card.transform.localPosition, selected ? Vector3.up * levelCardSelectedTranslation : Vector3.zero, Time.deltaTime * 5f);
            if (selected) {
                selectedLevel = i;
                cardSelected = true;
            }
        }

        if (pressed && cardSelected)
        {
            // The lower clamp of 0.01 keeps a sliver visible; from there a continuous hold reaches
            // 1 after about 0.99 seconds.
            fillerCircleImage.fillAmount = Mathf.Clamp(fillerCircleImage.fillAmount + Time.deltaTime, 0.01f, 1f);

            if (fillerCircleImage.fillAmount >= 1f) {
                // The config name is stored before GameConfig.instance is read. The first scene
                // replaces the menu and the rest are added on top.
                GameConfig.selectedConfig = levels[selectedLevel].levelGameConfig.name;

                GameConfig config = GameConfig.instance;
                for (int i = 0; i < config.scenes.Length; i++) {
                    SceneManager.LoadScene(config.scenes[i], i == 0 ? LoadSceneMode.Single : LoadSceneMode.Additive);
                }
            }
            
        } else {
            fillerCircleImage.fillAmount = Mathf.Clamp(fillerCircleImage.fillAmount - Time.deltaTime, 0.01f, 1f);
        }
        
        // Confirm on a focused toggle switches it on, and the toggle listeners then switch the
        // other one off.
        if (pressed && !cardSelected) {
            if (eventSystem.currentSelectedGameObject == twoPlayerToggle.gameObject)
            {
                twoPlayerToggle.isOn = true;
            } else if (eventSystem.currentSelectedGameObject == fourPlayerToggle.gameObject) {
                fourPlayerToggle.isOn = true;
            }
        }

        // The exit button is taken to be the parent of the exit filler image; this fill drops to
        // 0, unlike the level fill.
        if (pressed && eventSystem.currentSelectedGameObject == exitFillerCircleImage.gameObject.transform.parent.gameObject) {
            exitFillerCircleImage.fillAmount = Mathf.Clamp(exitFillerCircleImage.fillAmount + Time.deltaTime, 0f, 1f);
            if (exitFillerCircleImage.fillAmount >= 1f) {
                //Quit Game
                Application.Quit();
            }
        } else {
            exitFillerCircleImage.fillAmount = Mathf.Clamp(exitFillerCircleImage.fillAmount - Time.deltaTime, 0f, 1f);
        }

        // If focus is lost, for example after a mouse click on empty space, the last selected card
        // is focused again so that gamepad navigation keeps working.
        if (eventSystem.currentSelectedGameObject == null)
        {
            eventSystem.SetSelectedGameObject(cards[selectedLevel]);
        }
    }

    [System.Serializable]
    public class LevelInfo
    {
        public string levelName;
        public Sprite levelImage;
        public GameConfig levelGameConfig;
    }
}
