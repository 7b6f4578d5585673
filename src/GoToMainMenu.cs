/*
 * Loads the scene named Menu, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GoToMainMenu : MonoBehaviour
{
    public void gotoTheMainMenu() {
        SceneManager.LoadScene("Menu");
    }
}
