/*
 * Compares a version string fetched at startup with the version field; a mismatch hides the main
 * menu and shows the new-version notice, and a match does the reverse.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class OldVersionDetector : MonoBehaviour
{
    public string versionUrl = "https://game-portal.example/games/files/scraprally/get/ver.str";
    public string version;

    public GameObject mainMenu;
    public GameObject newVersionAvailable;

    IEnumerator Start()
    {
        using UnityWebRequest www = UnityWebRequest.Get(versionUrl);
        yield return www.SendWebRequest();

        // On request failure neither object is toggled, so both keep their scene state.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else if (www.downloadHandler.text != version)
        {
            mainMenu.SetActive(false);
            newVersionAvailable.SetActive(true);
        }
        else
        {
            mainMenu.SetActive(true);
            newVersionAvailable.SetActive(false);
        }
    }
}
