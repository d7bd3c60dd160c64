// Stand-in for Unity Netcode for GameObjects, in one process: starting as a host or a client spawns the local
// player, and the host calls Join, Rpc and Leave for a remote client in place of the transport.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        // In one process the local client has the server's id.
        public ulong LocalClientId => 0;
        public event Action<ulong> OnClientDisconnectCallback;
        readonly Dictionary<ulong, GameObject> spawned = new Dictionary<ulong, GameObject>();

        void Awake() => Singleton = this;

        // Destroying the manager shuts it down.
        void OnDestroy()
        {
            spawned.Keys.ToList().ForEach(Despawn);
            Singleton = null;
        }

        public bool StartHost() => Launch(true, true);
        public bool StartClient() => Launch(false, true);
        public bool StartServer() => Launch(true, false);

        bool Launch(bool server, bool client)
        {
            if (IsServer || IsClient)
            {
                Debug.Log("[Netcode] Cannot start " + (client ? server ? "Host" : "Client" : "Server") + " while an instance is already running");
                return false;
            }
            IsServer = server;
            IsClient = client;
            if (client)
            {
                Spawn(LocalClientId);
            }
            return true;
        }

        void Spawn(ulong owner)
        {
            var player = (GameObject)Instantiate(NetworkConfig.PlayerPrefab);
            spawned[owner] = player;
            var behaviours = player.GetComponents<NetworkBehaviour>();
            foreach (var b in behaviours)
            {
                b.OwnerClientId = owner;
                b.IsSpawned = true;
            }
            Array.ForEach(behaviours, b => b.OnNetworkSpawn());
        }

        void Despawn(ulong owner)
        {
            Array.ForEach(spawned[owner].GetComponents<NetworkBehaviour>(), b => b.OnNetworkDespawn());
            Destroy(spawned[owner]);
            spawned.Remove(owner);
        }

        // A remote client joins: a copy of the player is spawned, owned by its id.
        public void Join(ulong clientId) => Spawn(clientId);

        // A remote client's [ServerRpc] call arrives: the method runs on its copy. The words are the arguments;
        // the last one takes the rest of the words, and a Quaternion is given by its angle around y.
        public void Rpc(ulong clientId, string method, params string[] words)
        {
            foreach (var b in spawned[clientId].GetComponents<NetworkBehaviour>())
            {
                var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m?.GetCustomAttribute<ServerRpcAttribute>() == null)
                {
                    continue;
                }
                var ps = m.GetParameters();
                int count = ps.Count(p => !p.IsOptional);
                m.Invoke(b, ps.Select((p, i) => i >= count ? Type.Missing
                    : Parse(i == count - 1 ? string.Join(" ", words.Skip(i)) : words[i], p.ParameterType)).ToArray());
            }
        }

        static object Parse(string word, Type type) => type == typeof(Quaternion)
            ? Quaternion.Euler(0, float.Parse(word, CultureInfo.InvariantCulture), 0)
            : Convert.ChangeType(word, type, CultureInfo.InvariantCulture);

        // A remote client leaves: its copy is despawned.
        public void Leave(ulong clientId)
        {
            Despawn(clientId);
            OnClientDisconnectCallback?.Invoke(clientId);
        }
    }

    public class NetworkConfig
    {
        public GameObject PlayerPrefab;
        public NetworkTransport NetworkTransport;
    }

    public abstract class NetworkTransport : MonoBehaviour { }

    public class UnityTransport : NetworkTransport { }

    public class NetworkBehaviour : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        static NetworkManager Manager => NetworkManager.Singleton;
        public bool IsOwner => IsSpawned && Manager && OwnerClientId == Manager.LocalClientId;

        // Every object spawned here is a player.
        public bool IsLocalPlayer => IsOwner;
        public bool IsClient => Manager && Manager.IsClient;
        public bool IsServer => Manager && Manager.IsServer;
        public bool IsHost => Manager && Manager.IsHost;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }

    public class NetworkVariable<T>
    {
        T value;
        public Action<T, T> OnValueChanged;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone) => this.value = value;

        public T Value
        {
            get => value;
            set
            {
                var previous = this.value;
                this.value = value;
                if (!EqualityComparer<T>.Default.Equals(previous, value))
                {
                    OnValueChanged?.Invoke(previous, value);
                }
            }
        }
    }

    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public struct ServerRpcParams { }
}
