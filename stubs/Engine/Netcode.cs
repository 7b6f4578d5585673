// Stand-in for Unity Netcode: no transport, the game's server runs in the player's process (client 0 is the server, 1 the local player).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public class NetworkConfig { public GameObject PlayerPrefab; }

    public class NetworkManager : MonoBehaviour
    {
        internal const ulong ServerClientId = 0, LocalClientId = 1;
        public static NetworkManager Singleton { get; internal set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public bool IsListening { get; private set; }
        internal ulong nextId = 1;
        internal readonly Dictionary<ulong, NetworkObject> spawned = new Dictionary<ulong, NetworkObject>();

        void Awake()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>Spawns the scene's network objects for the server, then the player's own car.</summary>
        public bool StartClient()
        {
            if (IsListening) return false;
            IsListening = true;
            foreach (var no in FindObjectsOfType<NetworkObject>().Where(n => !n.IsSpawned)) no.SpawnWithOwnership(ServerClientId);
            var player = Instantiate(NetworkConfig.PlayerPrefab, Vector3.zero, Quaternion.identity);
            player.GetComponent<NetworkObject>().SpawnWithOwnership(LocalClientId);
            return true;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => IsSpawned && OwnerClientId == NetworkManager.LocalClientId;

        public void Spawn() => SpawnWithOwnership(NetworkManager.ServerClientId);

        public void SpawnWithOwnership(ulong clientId)
        {
            var manager = NetworkManager.Singleton;
            if (!manager || !manager.IsListening) throw new InvalidOperationException("NetworkManager is not listening, start a server or host before spawning objects");
            NetworkObjectId = manager.nextId++;
            OwnerClientId = clientId;
            IsSpawned = true;
            manager.spawned[NetworkObjectId] = this;
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>().Where(b => b.NetworkObject == this)) b.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            NetworkManager.Singleton?.spawned.Remove(NetworkObjectId);
            if (destroy) Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => gameObject.GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        bool Spawned => NetworkObject is NetworkObject no && no.IsSpawned && IsClient;
        public bool IsClient => NetworkManager.Singleton && NetworkManager.Singleton.IsListening;
        public bool IsOwner => Spawned && NetworkObject.IsOwner;
        public bool IsServer => Spawned && !IsOwner;
        public virtual void OnNetworkSpawn() { }
    }

    public struct NetworkObjectReference
    {
        readonly ulong id;
        NetworkObjectReference(ulong id) { this.id = id; }

        public static implicit operator NetworkObjectReference(GameObject gameObject)
        {
            var no = gameObject.GetComponent<NetworkObject>();
            if (no == null || !no.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            return new NetworkObjectReference(no.NetworkObjectId);
        }

        public static implicit operator GameObject(NetworkObjectReference reference) =>
            NetworkManager.Singleton && NetworkManager.Singleton.spawned.TryGetValue(reference.id, out var no) && no ? no.gameObject : null;
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public T Value { get; set; }

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            Value = value;
        }
    }
}
