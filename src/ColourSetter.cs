/*
 * Tints a shared material from the hex colour string stored under "colour" in the player's cloud
 * data, using red when the string does not parse.
 */
using UnityEngine;

public class ColourSetter : MonoBehaviour
{
    public Material material;
    private void Awake()
    {
        Color color = HexToColor(CloudDatabaseHandler.PlayerCloud.GetString("colour"));
        material.color = color;
    }
    private Color HexToColor(string hex)
    {
        Color color = Color.red;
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
