/*
 * Mirrors a CargoHold as rows of stacked icons, with each row's children as one stack. Awake
 * collects and hides the icons. Each frame, every row shows as many icons as the tallest of three
 * hold columns along it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CargoUI : MonoBehaviour
{
    public Transform[] cargoRows;

    public CargoHold cargoHold;

    public bool frontView;

    List<GameObject>[] cargoColumn;

    void Awake()
    {
        cargoColumn = new List<GameObject>[cargoRows.Length];
        for (int i = 0; i < cargoRows.Length; i++)
        {
            List<GameObject> addToColum = new List<GameObject>();
            for (int o = 0; o < cargoRows[i].childCount; o++)
            {
                addToColum.Add(cargoRows[i].GetChild(o).gameObject);
            }
            cargoColumn[i] = addToColum;
        }

        // Every icon starts hidden, including when the component is then disabled.
        foreach (List<GameObject> empty in cargoColumn)
        {
            foreach (GameObject destroy in empty)
            {
                destroy.SetActive(false);
            }
        }

        if (!GameConfig.instance.raftRace.cargoActive)
        {
            enabled = false;
        }
    }

    void LateUpdate()
    {
        for (int line = 0; line < cargoColumn.Length; line++)
        {
            int maxHeight = 0;

            // In the back view, row index is Z and the loop reads X 0..2; frontView swaps the
            // axes. For example, column heights 1, 3 and 2 show the first 3 icons of that row.
            for (int cargoHoldIndex = 0; cargoHoldIndex < 3; cargoHoldIndex++)
            {
                if (!frontView)
                    maxHeight = Mathf.Max(maxHeight, cargoHold.GetCargoHeight(cargoHoldIndex, line));
                else
                    maxHeight = Mathf.Max(maxHeight, cargoHold.GetCargoHeight(line, cargoHoldIndex));
            }

            for (int i = 0; i < cargoColumn[line].Count; i++)
            {
                // Icons beyond the row's child count are never shown, whatever the height.
                cargoColumn[line][i].SetActive(i < maxHeight);
            }
        }
    }
}
