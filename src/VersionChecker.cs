/*
 * Shows the running version in a UI text, then asks a web endpoint for the latest version. Start
 * runs as a coroutine: it keeps the text's template, fills its %version% placeholder, and waits
 * for the request. On success it replaces the placeholder with a coloured message that either
 * names the newer online version or says the game is up to date. On a request error it only logs,
 * and the first text stays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Networking;

public class VersionChecker : MonoBehaviour
{
	private const string newVersionText = "<color=#fd0>Nieuwe versie beschikbaar: %online_version%</color> (%version%)";
	private const string upToDateText = "<color=#fd0>De game is up-to-date</color> (%version%)";

	public Text versionText;
	public string versionUrl = "https://www.versioncheck.example/version";

	private string originalString;

	IEnumerator Start()
	{
		// The untouched template is kept so each later Replace starts from the placeholder rather
		// than from text that was already filled in.
		originalString = versionText.text;
		versionText.text = originalString.Replace("%version%", "(" + Application.version + ")");

		using UnityWebRequest www = UnityWebRequest.Get(versionUrl);
		yield return www.SendWebRequest();

		if (www.error == null)
		{
			string version = www.downloadHandler.text;
			// The comparison is exact text, so any difference, including an older version or
			// trailing whitespace in the response, is shown as a new version.
			if (version != Application.version)
			{
				versionText.text = originalString.Replace("%version%", newVersionText.Replace("%online_version%", version).Replace("%version%", Application.version));
			}
			else
			{
				versionText.text = originalString.Replace("%version%", upToDateText.Replace("%version%", Application.version));
			}
		}
		else
		{
			Debug.Log("Failed to get latest version: " + www.error);
		}
	}
}
