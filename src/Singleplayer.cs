/*
 * Saves the slider's whole-number value as single_max_opponents, then loads a scene named single_
 * plus the selected dropdown text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;

public class Singleplayer : MonoBehaviour
{
    public Slider slider;
    public TMP_Dropdown dropdown;
    public void startSingleplayer() {
        
        // For example, a slider value of 3.7 is stored as 3.0.
        PlayerPrefs.SetFloat("single_max_opponents", Mathf.Floor(slider.value));
        
        SceneManager.LoadScene("single_" + dropdown.options[dropdown.value].text);
    }
}
