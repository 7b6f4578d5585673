/*
 * Each frame shows the slider value floored, matching what Singleplayer stores.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class setSliderText : MonoBehaviour
{
    public Slider slider;
    public TextMeshProUGUI text;

    void Update()
    {
        text.text = Mathf.Floor(slider.value).ToString();
    }
}
