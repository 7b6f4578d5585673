/*
 * Opens the configurable registration url in the browser when RegisterSite is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Register : MonoBehaviour
{
    public string url = "https://game-portal.example/auth/register";

    public void RegisterSite()
    {
        Application.OpenURL(url);
    }
}
