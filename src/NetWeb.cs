/*
 * Relays per-car visual effects and chat between players over Netcode for GameObjects. Actions
 * that start on one client go through a ServerRpc, and the server re-broadcasts them through the
 * matching ClientRpc. Some effects have only a ClientRpc and are broadcast straight from the
 * server. Each receiver finds the car GameObject by its name string and applies the effect
 * locally, reading values from that car's CarController and VarSyncer. Chat messages are also
 * written to a local log file on the server, and accepted messages are stacked downward in a UI
 * parent.
 */
using UnityEngine;
using Unity.Netcode;
using TMPro;
using System.IO;

public class NetWeb : NetworkBehaviour
{
    public GameObject chatPrefab;
    public Transform chatParent;
    /// <summary>
    /// Local Y for the next chat entry. It starts at 49.02 and drops by 99.662506 per message, so
    /// the second message sits at -50.642506.
    /// </summary>
    private float currentChatPosition = 49.02f;

    /// <summary>
    /// Any client may call this, not just the owner. The three guards stop the relay unless
    /// networking is running and this instance is the server.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ShootRocketServerRpc(string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer)
        {
            return;
        }
        ShootRocketClientRpc(name);
    }
    [ClientRpc]
    public void ShootRocketClientRpc(string name)
    {
        // Every ClientRpc here runs these same guards. It skips work on a non-host client that
        // owns this object, and ignores a car that still has Unity's default "(Clone)" instance
        // name.
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer && IsOwner)
        {
            return;
        }
        if (name == "Car(Clone)") return;
        if (
            GameObject.Find(name) != null)
        {
            // Two rockets spawn, mirrored across the car's right axis at rocketOffset distance.
            // Each is tagged with the shooter's name and starts with the car's current rigidbody
            // velocity, so it doesn't lag behind a moving car.
            Vector3 rocketPosLeft = GameObject.Find(name).transform.position + GameObject.Find(name).transform.right * GameObject.Find(name).GetComponent<CarController>().rocketOffset;
            Vector3 rocketPosRight = GameObject.Find(name).transform.position + -GameObject.Find(name).transform.right * GameObject.Find(name).GetComponent<CarController>().rocketOffset;
            GameObject rocket = Instantiate(GameObject.Find(name).GetComponent<CarController>().rocket, rocketPosLeft, GameObject.Find(name).transform.rotation);
            GameObject rocket2 = Instantiate(GameObject.Find(name).GetComponent<CarController>().rocket, rocketPosRight, GameObject.Find(name).transform.rotation);
 
            rocket.GetComponent<rocketController>().shooterName = name;
            rocket2.GetComponent<rocketController>().shooterName = name;
            rocket.GetComponent<Rigidbody>().velocity = GameObject.Find(name).GetComponent<CarController>().rb.velocity;
            rocket2.GetComponent<Rigidbody>().velocity = GameObject.Find(name).GetComponent<CarController>().rb.velocity;
        }

    }
    [ClientRpc]
    public void BoostClientRpc(string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer && IsOwner)
        {
            return;
        }
        if (name == "Car(Clone)") return;
        if (GameObject.Find(name) != null)
        { 
            // MainModule is a struct wrapper, so the colour is read, its alpha replaced with the
            // synced boostAlpha, and the colour written back through the wrapper for it to take
            // effect.
            foreach (ParticleSystem fire in GameObject.Find(name).GetComponent<CarController>().boostFire)
            {
                var fireMain = fire.main;
                var fireColour = fireMain.startColor.color;
                fireColour.a = GameObject.Find(name).GetComponent<VarSyncer>().boostAlpha.Value;
                fireMain.startColor = fireColour;
            }
        }
    }
    [ClientRpc]
    public void DamageSmokeClientRpc(string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer && IsOwner)
        {
            return;
        }
        if (name == "Car(Clone)") return;
        if (GameObject.Find(name) != null)
        { 
            // Same read-modify-write of the start colour as the boost fire, here using the synced
            // damageSmokeAlpha.
            var smokeMain = GameObject.Find(name).GetComponent<CarController>().damageSmoke.main;
            var smokeColour = smokeMain.startColor.color;
            smokeColour.a = GameObject.Find(name).GetComponent<VarSyncer>().damageSmokeAlpha.Value;
            smokeMain.startColor = smokeColour;
        }
    }
    [ServerRpc(RequireOwnership = false)]
    public void JumpEffectServerRpc(string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer)
        {
            return;
        }
        JumpEffectClientRpc(name);
    }

    [ClientRpc]
    public void JumpEffectClientRpc(string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer && IsOwner)
        {
            return;
        }
 
        if (name == "Car(Clone)") return;
        if (GameObject.Find(name) != null)
        {
            // The effect prefab comes from whichever object FindWithTag("car") returns. Position
            // and rotation come from the named car.
            Instantiate(GameObject.FindWithTag("car").GetComponent<CarController>().jumpEffect, GameObject.Find(name).GetComponent<CarController>().transform.position, GameObject.Find(name).GetComponent<CarController>().transform.rotation);
        }
    }

    [ClientRpc]
    public void TireMarkClientRpc(string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
 
        if (!IsClient && !IsServer)
        {
            return;
        }
 
        if (!IsServer && IsOwner)
        {
            return;
        }

        if (name == "Car(Clone)") return;
        if (GameObject.Find(name) != null)
        {
            // Each of the four wheel trails copies its emitting flag from the matching synced bool
            // on the car's VarSyncer.
            GameObject.Find(name).GetComponent<CarController>().frontLeftTrailRenderer.GetComponent<TrailRenderer>().emitting = GameObject.Find(name).GetComponent<VarSyncer>().LeftFrontTrail.Value;
            GameObject.Find(name).GetComponent<CarController>().leftTrailRenderer.GetComponent<TrailRenderer>().emitting = GameObject.Find(name).GetComponent<VarSyncer>().LeftRearTrail.Value;
            GameObject.Find(name).GetComponent<CarController>().frontRightTrailRenderer.GetComponent<TrailRenderer>().emitting = GameObject.Find(name).GetComponent<VarSyncer>().RightFrontTrail.Value;
            GameObject.Find(name).GetComponent<CarController>().rightTrailRenderer.GetComponent<TrailRenderer>().emitting = GameObject.Find(name).GetComponent<VarSyncer>().RightRearTrail.Value;
        }
    }







    /// <summary>
    /// Sends the local username from PlayerPrefs and the current text of the "chatInput" field to
    /// the server. It does nothing if the tagged object or its TMP_InputField is absent.
    /// </summary>
    public void sendChat()
    {
        if (GameObject.FindWithTag("chatInput") != null)
        {
            if (GameObject.FindWithTag("chatInput").GetComponent<TMP_InputField>() != null)
            {
                ChatServerRpc(PlayerPrefs.GetString("username"), GameObject.FindWithTag("chatInput").GetComponent<TMP_InputField>().text);
            }
        }
    }
    [ServerRpc(RequireOwnership = false)]
    public void ChatServerRpc(string username, string message)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        if (!IsClient && !IsServer)
        {
            return;
        }

        if (!IsServer)
        {
            return;
        }
        // The message is broadcast to clients first. The log line is then written to the console
        // and appended to chat.log in the process's working directory.
        ChatClientRpc(username, message);
        string logString = "Chat : '" + EscapeLogValue(username) + "': '" + EscapeLogValue(message) + "'";
        Debug.Log(logString);
        File.AppendAllText("chat.log", logString + "\n");
    }
    /// <summary>
    /// Keeps each log entry on one line. Backslashes are doubled before CR and LF become literal
    /// "\r" and "\n", so "a\nb" logs as a\\nb without the new backslashes being doubled again. Null
    /// becomes an empty string.
    /// </summary>
    private static string EscapeLogValue(string value)
    {
        if (value == null) return string.Empty;
        return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
    }
    [ClientRpc]
    public void ChatClientRpc(string username, string message)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        if (!IsClient && !IsServer)
        {
            return;
        }

        if (!IsServer && IsOwner)
        {
            return;
        }
        // Unlike the car effects, this checks this component's own object name rather than a
        // passed-in name.
        if (this.name == "Car(Clone)") return;


        if (GameObject.Find(this.name) != null)
        {
            // Messages over 54 characters are dropped and never shown. Each accepted one is placed
            // at a fixed X and the current Y, then the next slot moves down.
            if (message.Length <= 54)
            {
                GameObject chat = Instantiate(chatPrefab, Vector3.zero, Quaternion.identity, chatParent);
                chat.GetComponent<Chat>().setChat(username, message);
                chat.transform.localPosition = new Vector3(171.5942f, currentChatPosition, 0);
                currentChatPosition -= 99.662506f;
            }
        }

    }
}
