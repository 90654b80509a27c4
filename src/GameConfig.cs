/*
 * Asset holding a run's scene list and race settings. The static instance property picks the asset
 * whose name equals selectedConfig, so changing that string switches configs on the next read.
 */
using UnityEngine;

public class GameConfig : ScriptableObject
{
    public static string selectedConfig = "Default";

    private static GameConfig _instance;
    private static string _instanceName;

    // The config asset named selectedConfig; searched again when the name changes.
    public static GameConfig instance
    {
        get
        {
            if (_instance == null || _instanceName != selectedConfig)
            {
                // Cleared before searching, so an unmatched name yields null rather than the
                // previous config, and every later read searches again.
                _instance = null;
                _instanceName = selectedConfig;

                // Loads every GameConfig under any Resources folder; when two share the name, the
                // first in the returned array wins.
                GameConfig[] configs = Resources.LoadAll<GameConfig>("");
                for (int i = 0; i < configs.Length; i++)
                {
                    if (configs[i].name == selectedConfig)
                    {
                        _instance = configs[i];
                        break;
                    }
                }
            }

            return _instance;
        }
    }

    [System.Serializable]
    public class RaftRaceConfig
    {
        public bool raceEnabled = true;
        public int numberOfLaps = 3;
        public bool coinsActive = true;
        public bool invisibleCrowsNest;
        // -1 keeps every coin.
        public int removeEveryXthCoin = -1;
        public float coinRespawnTime = 5f;
        public bool cargoActive;
        public bool instructorModeEnabled;
        public float catamaranTime = 5f;
        public bool sameVessels;
        public int sameVesselIndex;
        public GameObject[] vessels = new GameObject[0];
        public bool abilityBasedOnPlayerNumber = true;
        public int abilityIndex;
    }

    // Scene 0 is loaded alone, the rest additively.
    public string[] scenes = new string[0];
    public RaftRaceConfig raftRace = new RaftRaceConfig();
}
