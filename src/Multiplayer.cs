/*
 * Loads a scene named multi_ followed by the selected dropdown option's text, so option X loads
 * multi_X.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class Multiplayer : MonoBehaviour
{
    public TMP_Dropdown dropdown;
    public void startMultiplayer() {
        SceneManager.LoadScene("multi_" + dropdown.options[dropdown.value].text);
    }
}
