/*
 * Quits the running application when ExitApplication is called.
 */
using UnityEngine;

public class Exit : MonoBehaviour
{
    public void ExitApplication() {
        Application.Quit();
    }
}
