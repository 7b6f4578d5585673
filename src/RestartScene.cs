/*
 * Reloads the currently active scene by name, resetting its state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RestartScene : MonoBehaviour
{
    public void restartTheScene() {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
