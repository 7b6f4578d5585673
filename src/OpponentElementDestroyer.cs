/*
 * Every frame, strips what the scene type does not use: in "multi_" scenes it destroys the listed
 * objects, and in "single_" scenes it destroys the NetworkObject and the nt component.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;

public class OpponentElementDestroyer : MonoBehaviour
{
    public GameObject[] objects;
    public NetworkObject no;
    public Component nt;

    void Update()
    {
        if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
        {
            foreach (GameObject obj in objects)
            {
                Destroy(obj);
            }
        }
        else
        {
            if (SceneManager.GetActiveScene().name.StartsWith("single_"))
            {
                Destroy(no);
                Destroy(nt);
            }
        }
    }
}
