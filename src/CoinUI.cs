/*
 * Draws a boat's fuel as ten stacked slices cloned from a prefab rect. Each frame, a slice eases
 * into place when the fuel covers it and eases 500 units up when it does not.
 */
using UnityEngine;

public class CoinUI : MonoBehaviour
{
    public RectTransform coinPrefabRect;

    STDBoatController boatController;

    RectTransform[] coins;

    float heightPerCoin;

    // Start is called before the first frame update
    void Start()
    {
        boatController = GetComponentInParent<STDBoatController>();

        float width = coinPrefabRect.sizeDelta.x;
        // Each slice is a tenth of the prefab's height, and slice i sits i slices above the
        // prefab's anchor.
        heightPerCoin = coinPrefabRect.sizeDelta.y / 10f;

        coins = new RectTransform[10];

        for (int i = 0; i < 10; i++)
        {
            GameObject coin = GameObject.Instantiate(coinPrefabRect.gameObject, coinPrefabRect.transform.parent);

            coin.GetComponent<RectTransform>().sizeDelta = new Vector2(width, heightPerCoin);
            coin.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, heightPerCoin * i + coinPrefabRect.anchoredPosition.y);

            coins[i] = coin.GetComponent<RectTransform>();
        }

        coinPrefabRect.gameObject.SetActive(false);

        // The slices are built before this check, even when the gauge is then hidden.
        if (!GameConfig.instance.raftRace.coinsActive)
        {
            gameObject.SetActive(false);
            return;
        }
    }

    void LateUpdate()
    {
        for (int i = 0; i < coins.Length; i++)
        {
            Vector2 desiredPosition;
            // Slice i shows when fuel >= i/10 + 0.05. Fuel 0.3 shows slices 0, 1 and 2, whose
            // thresholds are 0.05, 0.15 and 0.25.
            if ((float)i/10 + .05f <= boatController.availableFuel)
                desiredPosition = new Vector2(0, heightPerCoin * i + coinPrefabRect.anchoredPosition.y);
            else
                desiredPosition = new Vector2(0, heightPerCoin * i + coinPrefabRect.anchoredPosition.y + 500);

            // Moves about 4*dt of the remaining distance each frame, so slices ease in rather than
            // snap.
            coins[i].anchoredPosition = Vector2.Lerp(coins[i].anchoredPosition, desiredPosition, Time.smoothDeltaTime * 4);
        }
    }
}
