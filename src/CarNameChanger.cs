using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Gives each car a unique name of the form "car_&lt;100 random chars&gt;_&lt;username&gt;". The
/// owner client sends a seed and its username. The server builds the name, records the car on the
/// object tagged "ClientIdentifier" and sends the names out to the clients.
/// </summary>
public class CarNameChanger : NetworkBehaviour
{
    [SerializeField] private List<GameObject> clientIDs = new List<GameObject>();

    public override void OnNetworkSpawn()
    {
        // Only a non-host owner asks for a name, so the host's own car never goes through this
        // path.
        if (IsOwner && !IsServer)
        {
            var randomNumber = Random.Range(int.MinValue, int.MaxValue);
            var seed = randomNumber.ToString();
            var username = PlayerPrefs.GetString("username");
            ChangeNameServerRpc(this.gameObject, seed, username);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (IsServer)
        {
            // Destroyed objects compare equal to null in Unity, so cars that have left are dropped
            // from the list here.
            for (var i = 0; i <= clientIDs.Count - 1; i++)
            {
                if (clientIDs[i] == null)
                {
                    clientIDs.RemoveAt(i);
                }
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void ChangeNameServerRpc(NetworkObjectReference rObj, string seed, string username)
    {
        var nameLength = 100;
        var letterSet = "abcdefghijklmnopqrstuvwxyz0123456789";
        var rfnre = (GameObject)rObj;
        if (rfnre)
        {
            // The name comes from the hash of the seed string, not from its numeric value.
            var prng = new System.Random(seed.GetHashCode());
            
            // Create a char array of the specified name length
            var name = new char[nameLength];
            for (var i = 0; i < nameLength; i++)
            {
                name[i] = letterSet[prng.Next(letterSet.Length)];
            }
            
            var randomName = new string(name);
            // The letter set has no underscore, so splitting on '_' gives "car", the random part,
            // then the username, which may itself contain underscores. Tagger depends on this
            // layout.
            var finalName = "car_" + randomName + "_" + username;
            rfnre.name = finalName;

            string cIDsName = "ClientIdentifier";

            // The list lives on the single object tagged "ClientIdentifier", not on this car. If
            // no such object exists, this throws.
            GameObject
                .FindWithTag(cIDsName)
                .GetComponent<CarNameChanger>()
                .clientIDs.Add(rfnre);
            
            // Both lists are built from the same list in the same order, so index i of the
            // references matches index i of the names.
            var cIDs = new List<NetworkObjectReference>();
            foreach (GameObject element in GameObject.FindWithTag(cIDsName).GetComponent<CarNameChanger>().clientIDs)
            {
                cIDs.Add(element);
            }

            var dnames = new List<string>();
            foreach (GameObject element in GameObject.FindWithTag(cIDsName).GetComponent<CarNameChanger>().clientIDs)
            {
                dnames.Add(element.name);
            }

            // The full list goes to every client along with the new car's id. Only the client that
            // owns that car applies it.
            GameObject.FindWithTag(cIDsName)
                .GetComponent<CarNameChanger>()
                .SendNamesClientRpc(rfnre.GetComponent<NetworkObject>().NetworkObjectId, cIDs.ToArray(), JsonConvert.SerializeObject(dnames));
            ChangeNameClientRpc(rfnre, finalName);
        }
    }
    
    [ClientRpc]
    public void ChangeNameClientRpc(NetworkObjectReference rObj, string name)
    {
        var rfnre = (GameObject)rObj;
        if (rfnre)
        {
            rfnre.name = name;
        }
    }

    [ClientRpc]
    public void SendNamesClientRpc(ulong networkObjectId, NetworkObjectReference[] rfnre_, string names_)
    {
        // This finds the first "car"-tagged object this client owns. It is null when the client
        // owns none.
        var car = System.Array.Find(GameObject.FindGameObjectsWithTag("car"), c => c.GetComponent<NetworkObject>().IsOwner);
        if (car != null && car.GetComponent<NetworkObject>().NetworkObjectId == networkObjectId)
        {
            List<string> names = JsonConvert.DeserializeObject<List<string>>(names_);
            
            var rfnre = new List<NetworkObjectReference>(rfnre_);
            PullNames(rfnre, names);
        }
    }

    public void PullNames(List<NetworkObjectReference> rfnre, List<string> names)
    {
        // If the counts differ, the whole update is dropped and no names change.
        if (rfnre.Count == names.Count)
        {
            var rfne = new List<GameObject>();
            foreach (NetworkObjectReference element in rfnre)
            {
                rfne.Add(element);
            }
            for (var i = 0; i <= rfnre.Count - 1;i++)
            {
                rfne[i].name = names[i];
            }
        }
    }
}
