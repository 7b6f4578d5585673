/*
 * Shows the player's cloud-stored coin count as "Coins: N" on Awake.
 */
using UnityEngine;
using TMPro;

public class PlayerPrefsLoaderText : MonoBehaviour
{
    public TextMeshProUGUI coins;

    void Awake()
    {
        coins.text = "Coins: " + CloudDatabaseHandler.PlayerCloud.GetInt("coins").ToString();
    }
}
