/*
 * Holds the username and message text fields of one chat entry and fills both through setChat.
 */
using Newtonsoft.Json;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Unity.Netcode;

public class Chat : MonoBehaviour
{
    public TextMeshProUGUI usernameField;
    public TextMeshProUGUI messageField;

    public void setChat(string username, string message)
    {
        usernameField.text = username;
        messageField.text = message;
    }
}
