/*
 * Keeps a three-dimensional grid of cargo cells on a boat and places incoming cargo into it.
 * LoadCargo, called by the pickup and checkpoint code, resolves the selected column and level,
 * parents the cargo and records it in every cell it covers. GetCargoHeight gives each column's
 * top, which the indicator in LateUpdate and the UI read. Boost input on the owning boat cycles
 * the selected column. A capsize of that boat empties the grid and destroys its cargo. Start must
 * build the grid before any of this runs, and it does nothing when cargo is off in the config.
 */
using Prime31.ZestKit;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CargoHold : MonoBehaviour
{
    /// <summary>
    /// Local offset added to every cell centre, shifting the whole grid inside the hold.
    /// </summary>
    public Vector3 cargoSpaceOffset = new Vector3(0, 1.03f, 2.27f);
    /// <summary>
    /// Total local extent of the grid, split evenly by the slot counts to size each cell.
    /// </summary>
    public Vector3 cargoSpace;
    public int slotsX, slotsZ, slotsY;

    public Transform cargoHolderTransform;

    public Transform nextSlotIndicator; //X,Z coordinate
    public Transform nextSlotIndicatorArrow;

    /// <summary>
    /// Indexed as [x][z][y], not [x][y][z]. A multi-cell cargo stores the same GameObject in each
    /// cell it covers.
    /// </summary>
    GameObject[][][] slots;
    public int selectedSlotX;
    public int selectedSlotZ;

    STDBoatController boatController;

    private void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position + Vector3.up * cargoSpace.y / 2, cargoSpace);

        for (int x = 0; x < slotsX; x++)
        {
            for (int y = 0; y < slotsY; y++)
            {
                for (int z = 0; z < slotsZ; z++)
                {
                    Gizmos.DrawWireSphere(transform.TransformPoint(GetCargoPosition(x, y, z)), .1f);
                }
            }
        }
    }

    /// <summary>
    /// Returns the local centre of a cell, with X and Z centred on the origin and the lowest layer
    /// at Y = 0 before the offset. For example, with cargoSpace (2,1,3) and slots 2,1,3, each cell
    /// is 1 unit, and cell (0,0,0) maps to (0.5,0.5,0.5) - (1,0.5,1.5) = (-0.5,0,-1) plus
    /// cargoSpaceOffset.
    /// </summary>
    Vector3 GetCargoPosition(int x, int y, int z)
    {
        Vector3 dimensions = new Vector3(cargoSpace.x / slotsX, cargoSpace.y / slotsY, cargoSpace.z / slotsZ);

        return new Vector3(dimensions.x * x, dimensions.y * y, dimensions.z * z) - new Vector3(cargoSpace.x / 2f, dimensions.y / 2f, cargoSpace.z / 2f) + dimensions / 2f + cargoSpaceOffset;
    }

    /// <summary>
    /// Scans down from the top and returns one above the highest filled cell, or 0 for an empty
    /// column. Any empty cells below that point are treated as filled.
    /// </summary>
    public int GetCargoHeight(int x, int z)
    {
        for (int y = slotsY - 1; y >= 0; y--)
            if (slots[x][z][y] != null)
                return y + 1;

        return 0;
    }

    /// <summary>
    /// Places cargo on the selected column. For multi-cell cargo, the selected X and Z are shifted so
    /// the offsets stay on the grid. Returns false when the stack is full.
    /// </summary>
    public bool LoadCargo(GameObject cargo, List<Vector3Int> adjacentSlots)
    {
        // Single-cell cargo goes straight onto the top of the selected column.
        int height = GetCargoHeight(selectedSlotX, selectedSlotZ);

        if (adjacentSlots.Count > 0)
        {
            // The bounds start at zero so the anchor cell itself always counts in the extent.
            int maxX = 0;
            int minX = 0;
            int maxZ = 0;
            int minZ = 0;
            foreach (Vector3Int slotOffset in adjacentSlots)
            {
                maxX = Mathf.Max(slotOffset.x, maxX);
                minX = Mathf.Min(slotOffset.x, minX);
                maxZ = Mathf.Max(slotOffset.z, maxZ);
                minZ = Mathf.Min(slotOffset.z, minZ);
            }

            // Pushes the anchor left until the largest X offset fits, and right until the smallest
            // one does; the same along Z.
            while (selectedSlotX + maxX >= slotsX && selectedSlotX > 0)
            {
                selectedSlotX--;
            }
            while (selectedSlotX + minX < 0 && selectedSlotX < slotsX)
            {
                selectedSlotX++;
            }
            while (selectedSlotZ + maxZ >= slotsZ && selectedSlotZ > 0)
            {
                selectedSlotZ--;
            }
            while (selectedSlotZ + minZ < 0 && selectedSlotZ < slotsZ)
            {
                selectedSlotZ++;
            }
            height = GetCargoHeight(selectedSlotX, selectedSlotZ);


            // Climbs from the column top until every cell covered by the offsets is free at that
            // level and below the top; with no such level the height becomes slotsY.
            for (int y = height; y < slotsY; y++)
            {
                bool nextLevel = false;
                for (int i = 0; i < adjacentSlots.Count; i++)
                {
                    Vector3Int slotOffset = adjacentSlots[i];
                    if (y + slotOffset.y >= slotsY || slots[selectedSlotX + slotOffset.x][selectedSlotZ + slotOffset.z][y + slotOffset.y] != null)
                    {
                        nextLevel = true;
                    }
                }

                if(!nextLevel)
                {
                    height = y;
                    break;
                }
                height = slotsY;
            }
        }


        // A full stack leaves the cargo unparented and unplaced; the caller decides what to do
        // with it.
        if (height >= slotsY)
        {
            Debug.LogError("Stack is too high!");
            return false;
        }

        cargo.transform.parent = cargoHolderTransform;
        cargo.transform.localRotation = Quaternion.identity;
        // Snaps the cargo to the cell centre; callers read this local position back as their
        // animation target.
        cargo.transform.localPosition = GetCargoPosition(selectedSlotX, height, selectedSlotZ);

        slots[selectedSlotX][selectedSlotZ][height] = cargo;

        for (int i = 0; i < adjacentSlots.Count; i++)
        {
            // Each offset cell gets the same cargo reference. The indices are clamped to the grid
            // before the write.
            slots[Mathf.Clamp(selectedSlotX + adjacentSlots[i].x, 0, slotsX - 1)][Mathf.Clamp(selectedSlotZ + adjacentSlots[i].z, 0, slotsZ - 1)][Mathf.Clamp(height + adjacentSlots[i].y, 0, slotsY - 1)] = cargo;
        }

        AudioManager.instance.PlaySoundUI(AudioDatabase.instance.cargoPlace);

        return true;
    }

    void Start()
    {
        // Returning here leaves slots unbuilt and the capsize listener unregistered.
        if (!GameConfig.instance.raftRace.cargoActive)
        {
            gameObject.SetActive(false);
            return;
        }

        slots = new GameObject[slotsX][][];
        for (int x = 0; x < slotsX; x++)
        {
            slots[x] = new GameObject[slotsZ][];
            for (int z = 0; z < slotsZ; z++)
            {
                slots[x][z] = new GameObject[slotsY];
            }
        }

        // The owning boat identifies which capsize events and boost presses belong to this hold.
        boatController = GetComponentInParent<STDBoatController>();

        Events.instance.AddListener<CapsizedEvent>(OnCapsizedEvent);
    }

    void OnDestroy()
    {
        Events.instance.RemoveListener<CapsizedEvent>(OnCapsizedEvent);        
    }

    void OnCapsizedEvent(CapsizedEvent e)
    {
        // Every hold receives every capsize, so only the one on the capsized boat reacts.
        if (e.boatController != boatController)
            return;

        List<GameObject> allCargo = new List<GameObject>();

        for (int x = 0; x < slots.Length; x++)
        {
            for (int z = 0; z < slots[x].Length; z++)
            {
                for (int y = 0; y < slots[x][z].Length; y++)
                {
                    GameObject thisCargo = slots[x][z][y];
                    // Multi-cell cargo shows up in several cells; the Contains check makes Destroy
                    // run once per object.
                    if (thisCargo != null && !allCargo.Contains(thisCargo))
                    {
                        allCargo.Add(thisCargo);
                    }

                    slots[x][z][y] = null;
                }
            }
        }

        for (int i = allCargo.Count - 1; i >= 0; i--)
        {
            Destroy(allCargo[i]);
        }
    }

    void LateUpdate()
    {
        // The indicator sits 0.05 above the centre of the next free cell in the selected column.
        nextSlotIndicator.localPosition = GetCargoPosition(selectedSlotX, GetCargoHeight(selectedSlotX, selectedSlotZ), selectedSlotZ) + Vector3.up * .05f;

        int maxUpcomingCargoHeight = 0;
        // Finds the tallest column ahead of the selection, meaning higher Z in the same X.
        for (int i = selectedSlotZ + 1; i < slotsZ; i++)
        {
            maxUpcomingCargoHeight = Mathf.Max(GetCargoHeight(selectedSlotX, i), maxUpcomingCargoHeight);
        }

        int deltaHeight = maxUpcomingCargoHeight - GetCargoHeight(selectedSlotX, selectedSlotZ);
        // The arrow moves out 2 units per level that column is taller than the current one. For
        // example, current height 1 and max ahead 3 give z = 4; otherwise it stays at 0.
        nextSlotIndicatorArrow.transform.localPosition = new Vector3(0, 0, maxUpcomingCargoHeight <= 0 || deltaHeight <= 0 ? 0 : deltaHeight * 2);

        // Boost steps the selection along X and wraps to the next Z row. With slotsX = 3, (2,0)
        // becomes (0,1). Clearing the flag makes one press move one slot.
        if (boatController.input.boost)
        {
            selectedSlotX++;

            if (selectedSlotX >= slotsX)
            {
                selectedSlotX = 0;
                selectedSlotZ++;

                if (selectedSlotZ >= slotsZ)
                    selectedSlotZ = 0;
            }
            boatController.input.boost = false;

            AudioManager.instance.PlaySoundUI(AudioDatabase.instance.cargoChangeSlot);
        }
    }
}
