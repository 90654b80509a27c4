/*
 * Hands out cargo at configured track checkpoints when cargo is enabled. Start places decorative,
 * non-collectable copies spread across each listed checkpoint's gate, and LateUpdate spins them.
 * Each checkpoint trigger creates new cargo and loads it into that boat's CargoHold. Per-boat
 * memory of the last checkpoint index stops one checkpoint from paying out twice in a row.
 */
using Prime31.ZestKit;
using System.Collections.Generic;
using UnityEngine;

public class CargoManager : MonoBehaviour
{
    [System.Serializable]
    public class CargoData
    {
        public GameObject cargoPrefab;
        /// <summary>
        /// Track element indices at which this prefab is handed out.
        /// </summary>
        public List<int> addToCheckpoints = new List<int>();
    }

    public List<CargoData> cargoDatas = new List<CargoData>();

    STDTrack track;
    private List<GameObject> allFakePickups = new List<GameObject>();

    /// <summary>
    /// Last checkpoint index each boat triggered. A repeat of the same index is ignored until a
    /// different one is hit.
    /// </summary>
    Dictionary<STDBoatController, int> lastHitTrackIndex = new Dictionary<STDBoatController, int>(4);

    // Start is called before the first frame update
    void Start()
    {
        if (GameConfig.instance.raftRace.cargoActive)
        {
            Events.instance.AddListener<CheckpointTriggeredEvent>(PlayerHitCheckpoint);

            track = FindObjectOfType<STDTrack>();

            foreach (CargoData cargoData in cargoDatas)
            {
                foreach (int checkpointIndex in cargoData.addToCheckpoints)
                {
                    STBTrackElement element = track.GetElement(checkpointIndex);
                    Vector3 leftBuoy = element.leftBuoy.transform.position;
                    Vector3 rigthBuoy = element.rightBuoy.transform.position;

                    // One copy per 4 units of gate width, truncated. A 10-unit gate gets 2 copies,
                    // placed at 1/3 and 2/3 of the way between the buoys.
                    int distance = (int)(Vector3.Distance(leftBuoy, rigthBuoy) / 4f);

                    for (int i = 0; i < distance; i++)
                    {
                        GameObject fakePickup = Instantiate(cargoData.cargoPrefab);
                        // With the collider off, these copies can never be picked up.
                        fakePickup.GetComponent<Collider>().enabled = false;
                        fakePickup.transform.position = Vector3.Lerp(leftBuoy, rigthBuoy, (i + 1f)/(distance + 1f));
                        fakePickup.transform.localEulerAngles = new Vector3(0, Random.Range(0, 360), 0);

                        allFakePickups.Add(fakePickup);
                    }

                }
            }
        }
        else
        {
            // OnDestroy checks the same flag, so it only removes a listener that Start actually
            // added.
            gameObject.SetActive(false);
            return;
        }
    }

    void OnDestroy()
    {
        if (GameConfig.instance.raftRace.cargoActive)
        {
            Events.instance.RemoveListener<CheckpointTriggeredEvent>(PlayerHitCheckpoint);
        }
    }

    void LateUpdate()
    {
        for (int i = 0; i < allFakePickups.Count; i++)
        {
            allFakePickups[i].transform.Rotate(0, 180 * Time.deltaTime, 0, Space.Self);
                
        }
        
    }

    void PlayerHitCheckpoint(CheckpointTriggeredEvent e)
    {
        if (!lastHitTrackIndex.ContainsKey(e.boatController))
        {
            // The -1 seed means a boat's first checkpoint always counts.
            lastHitTrackIndex.Add(e.boatController, -1);
        }

        int thisCheckpointIndex = track.GetTrackElementIndex(e.trackElement);

        if (thisCheckpointIndex == lastHitTrackIndex[e.boatController])
            return;

        lastHitTrackIndex[e.boatController] = thisCheckpointIndex;


        // Each CargoData listing this checkpoint spawns one cargo, so a single checkpoint can hand
        // out several.
        foreach (CargoData cargoData in cargoDatas)
        {
            //spawn cargo at boat
            if (cargoData.addToCheckpoints.Contains(thisCheckpointIndex))
            {
                CargoHold thisCargoHold = e.boatController.GetComponentInChildren<CargoHold>();

                GameObject newCargo = Instantiate(cargoData.cargoPrefab);
                CargoPickup cargoPickup = newCargo.GetComponent<CargoPickup>();

                // If loading fails, the instantiated cargo is destroyed.
                if (thisCargoHold.LoadCargo(newCargo, cargoPickup.adjacentSlots))
                {
                    // Disabling the trigger keeps the loaded cargo from firing its own pickup
                    // logic again.
                    cargoPickup.triggerCollider.enabled = false;

                    // LoadCargo has already placed the cargo in its slot, so this is the slot
                    // position. The cargo then drops from 0.3 above it over 0.1 seconds.
                    Vector3 desiredLocalPosition = cargoPickup.transform.localPosition;
                    cargoPickup.transform.localPosition += Vector3.up * .3f;

                    cargoPickup.transform.ZKlocalPositionTo(desiredLocalPosition, .1f).setEaseType(EaseType.SineOut).start();
                }
                else
                {
                    Destroy(newCargo);
                }
            }
        }
        
    }
}
