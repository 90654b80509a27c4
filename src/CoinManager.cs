/*
 * Disables itself when coins are off. Otherwise, once the race reaches its countdown, it does a
 * single setup: it gives every boat the crow power unless the crow's nest is invisible, calls
 * ApplyFuel(0) on every boat, and hides every xth coin if configured.
 */
using UnityEngine;

public class CoinManager : MonoBehaviour
{
    private bool setupDone = false;

    private void Awake()
    {
        if (!GameConfig.instance.raftRace.coinsActive)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    void LateUpdate()
    {
        if(STBRaceManager.instance.GetRaceState() == STBRaceManager.RACE_STATE.COUNTDOWN && !setupDone)
        {
            if(!GameConfig.instance.raftRace.invisibleCrowsNest)
            {
                BoatPowers[] allPowers = FindObjectsOfType<BoatPowers>();

                foreach(BoatPowers bp in allPowers)
                {
                    bp.Activate(BoatPowers.POWER_UP.CROW);
                }
            }

            STDBoatController[] allBoats = FindObjectsOfType<STDBoatController>();

            foreach(STDBoatController bc in allBoats)
            {
                bc.ApplyFuel(0);
            }

            if(GameConfig.instance.raftRace.removeEveryXthCoin != -1)
            {
                int index = 0;
                int xth = GameConfig.instance.raftRace.removeEveryXthCoin;

                Coin[] coins = FindObjectsOfType<Coin>();
                foreach(Coin coin in coins)
                {
                    // Hides the first coin found and each xth after it; with xth = 3, coins 0, 3,
                    // 6 and so on. Which coins these are depends on FindObjectsOfType's order.
                    if(index % xth == 0)
                    {
                        coin.gameObject.SetActive(false);
                    }

                    index++;
                }
            }

            // The flag keeps this setup to a single run.
            setupDone = true;
        }
    }
}
