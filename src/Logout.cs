/*
 * Blanks the saved token, then reloads the active scene to start over.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Logout : MonoBehaviour
{
    public void logoutButton() {
        PlayerPrefs.SetString("token", "");
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
