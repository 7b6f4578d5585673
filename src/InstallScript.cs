/*
 * Opens the configurable url field in the browser when InstallSite is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using TMPro;

public class InstallScript : MonoBehaviour
{
    public string url = "https://game-portal.example/games/scraprally";

    public void InstallSite()
    {
        Application.OpenURL(url);
    }
}
