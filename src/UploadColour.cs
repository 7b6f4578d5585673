/*
 * Saves the hexColour text under the colour cloud key, which CarColourSetter reads back on Start.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
public class UploadColour : MonoBehaviour
{
    public Text hexColour;

    public void uploadColour()
    {
        CloudDatabaseHandler.PlayerCloud.SetString("colour", hexColour.text);
        
    }
}
