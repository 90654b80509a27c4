using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

// Sends calculation requests to the external stability engine over HTTP.
public static class StabilityEngineRequestManager
{
    public static string address = "http://127.0.0.1:5081/";

    // The last reply, or "" while a request runs and after a failure.
    public static string result = "";

    public static IEnumerator Request(string input, string arguments)
    {
        result = "";

        string url = string.IsNullOrEmpty(arguments) ? address : address + "?" + arguments;
        UnityWebRequest www = UnityWebRequest.Post(url, input, "text/plain");

        yield return www.SendWebRequest();

        if (www.error == null)
        {
            result = www.downloadHandler.text;
        }
        else
        {
            result = "";
            Debug.Log("Stability engine request failed: " + www.error);
        }
    }
}
