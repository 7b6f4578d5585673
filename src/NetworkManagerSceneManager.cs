/*
 * Destroys its own GameObject as soon as any scene is unloaded. The handler is hooked in OnEnable
 * and unhooked in OnDisable, so a disabled or destroyed instance is no longer called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
public class NetworkManagerSceneManager : MonoBehaviour
{
    void OnEnable()
    {
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    void OnDisable()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    void OnSceneUnloaded(Scene scene)
    {
        Destroy(this.gameObject);
    }
}
