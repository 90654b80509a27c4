/*
 * Shows "Start" until every player has passed the start line, then shows "Finish" and disables
 * itself so the text stays.
 */
using UnityEngine;
using UnityEngine.UI;

public class FinishLine : MonoBehaviour
{
    public Text finishLineText;

    void LateUpdate()
    {
        if (STBRaceManager.instance == null)
            return;

        if (STBRaceManager.instance.AllPlayersPastStartLine())
        {
            finishLineText.text = "Finish";
            enabled = false;
        }
        else
        {
            finishLineText.text = "Start";
        }
    }
}
