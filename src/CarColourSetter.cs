/*
 * Loads the player's saved hex colour into the colour picker on Start, then copies the picker's
 * colour onto the material every frame.
 */
using UnityEngine;

public class CarColourSetter : MonoBehaviour
{
    public FlexibleColorPicker fcp;
    public Material material;

    void Start()
    {
        fcp.color = HexToColor(CloudDatabaseHandler.PlayerCloud.GetString("colour"));
    }

    void Update()
    {
        material.color = fcp.color;
    }

    Color HexToColor(string hex)
    {
        Color color = Color.red;
        
        // A string that fails to parse yields red.
        if (ColorUtility.TryParseHtmlString(hex, out color))
        {
            return color;
        }
        else
        {
            return Color.red;
        }
    }
}
