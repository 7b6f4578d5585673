/*
 * When an owning client that is not the server spawns, it sends the server a random seed and its
 * saved username. The server builds a 100-character name from the seed and renames the car. It
 * then adds the car to the list held by the object tagged "ClientIdentifier" and broadcasts every
 * listed car with its name, so the newly joined owner can rename them all. It also broadcasts the
 * new car's own name to every client. The server's Update drops destroyed cars from that list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;

public class CarNameChanger : NetworkBehaviour
{
    [SerializeField] private List<GameObject> clientIDs = new List<GameObject>();

    public override void OnNetworkSpawn()
    {
        if (IsOwner && !IsServer)
        {
            // The random int is sent as text and the server derives the name from it, so every
            // client gets a name chosen by the server.
            var randomNumber = Random.Range(int.MinValue, int.MaxValue);
            var seed = randomNumber.ToString();
            var username = PlayerPrefs.GetString("username");
            // The GameObject is passed as a NetworkObjectReference, so it must carry a
            // NetworkObject.
            ChangeNameServerRpc(this.gameObject, seed, username);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (IsServer)
        {
            // A destroyed GameObject compares equal to null in Unity, so this drops cars that have
            // despawned.
            for (var i = 0; i <= clientIDs.Count - 1; i++)
            {
                if (clientIDs[i] == null)
                {
                    clientIDs.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// RequireOwnership is false, so any client may call this; only the owner calls it, in
    /// OnNetworkSpawn.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    public void ChangeNameServerRpc(NetworkObjectReference carReference, string seed, string username)
    {
        var nameLength = 100;
        var letterSet = "abcdefghijklmnopqrstuvwxyz0123456789";
        var car = (GameObject)carReference;
        if (car)
        {
            // Each character is letterSet[prng.Next(36)], an index from 0 to 35; for username
            // "Ann" the name is "car_" + 100 characters + "_Ann", 108 characters long.
            var prng = new System.Random(seed.GetHashCode());
            
            // Create a char array of the specified name length
            var name = new char[nameLength];
            for (var i = 0; i < nameLength; i++)
            {
                name[i] = letterSet[prng.Next(letterSet.Length)];
            }
            
            var randomName = new string(name);
            var finalName = "car_" + randomName + "_" + username;
            car.name = finalName;

            string clientIdentifierTag = "ClientIdentifier";

            // The list lives on the component of the object tagged "ClientIdentifier", not on this
            // instance, so all cars share one registry.
            GameObject
                .FindWithTag(clientIdentifierTag)
                .GetComponent<CarNameChanger>()
                .clientIDs.Add(car);
            
            // Both lists are built from the same registry in the same order, so index i in one
            // matches index i in the other.
            var carReferences = new List<NetworkObjectReference>();
            foreach (GameObject element in GameObject.FindWithTag(clientIdentifierTag).GetComponent<CarNameChanger>().clientIDs)
            {
                carReferences.Add(element);
            }

            var carNames = new List<string>();
            foreach (GameObject element in GameObject.FindWithTag(clientIdentifierTag).GetComponent<CarNameChanger>().clientIDs)
            {
                carNames.Add(element.name);
            }

            // The names travel as one JSON string, together with the new car's NetworkObjectId,
            // which lets only that car's owner apply them.
            GameObject.FindWithTag(clientIdentifierTag)
                .GetComponent<CarNameChanger>()
                .SendNamesClientRpc(car.GetComponent<NetworkObject>().NetworkObjectId, carReferences.ToArray(), JsonConvert.SerializeObject(carNames));
            ChangeNameClientRpc(car, finalName);
        }
    }
    
    [ClientRpc]
    public void ChangeNameClientRpc(NetworkObjectReference carReference, string name)
    {
        var car = (GameObject)carReference;
        if (car)
        {
            car.name = name;
        }
    }

    [ClientRpc]
    public void SendNamesClientRpc(ulong networkObjectId, NetworkObjectReference[] carReferences, string namesJson)
    {
        // Each client finds the "car" object it owns; clients whose car is not the new one skip
        // the list and rely on ChangeNameClientRpc.
        var car = System.Array.Find(GameObject.FindGameObjectsWithTag("car"), c => c.GetComponent<NetworkObject>().IsOwner);
        if (car != null && car.GetComponent<NetworkObject>().NetworkObjectId == networkObjectId)
        {
            List<string> names = JsonConvert.DeserializeObject<List<string>>(namesJson);
            
            var references = new List<NetworkObjectReference>(carReferences);
            PullNames(references, names);
        }
    }

    public void PullNames(List<NetworkObjectReference> carReferences, List<string> names)
    {
        // If the counts differ, nothing is renamed; otherwise reference i gets name i.
        if (carReferences.Count == names.Count)
        {
            var cars = new List<GameObject>();
            foreach (NetworkObjectReference element in carReferences)
            {
                cars.Add(element);
            }
            for (var i = 0; i <= carReferences.Count - 1;i++)
            {
                cars[i].name = names[i];
            }
        }
    }
}
