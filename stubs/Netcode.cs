// Stand-in for Netcode for GameObjects (Unity.Netcode) and its Unity Transport (Unity.Netcode.Transports.UTP).
// One process is the whole network it knows: [Rpc] methods simply run where they are called, and
// nothing is sent. The host learns of clients from the relay stand-in, which records who joined its
// allocation.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace Unity.Netcode
{
    public enum SendTo
    {
        Everyone,
        Server,
        Owner,
        NotMe
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target)
        {
        }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone
    }

    public enum NetworkVariableWritePermission
    {
        Server
    }

    /// <summary>
    /// A replicated value: a change raises OnValueChanged(previous, current).
    /// </summary>
    public class NetworkVariable<T>
    {
        private T value;
        public Action<T, T> OnValueChanged;

        /// <summary>
        /// The read and write permissions are ignored, so any caller may set Value; Netcode rejects
        /// a write from a client that lacks write permission.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public interface IReaderWriter
    {
        void SerializeValue<TValue>(ref TValue value);
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private readonly TReaderWriter implementation;

        public BufferSerializer(TReaderWriter implementation)
        {
            this.implementation = implementation;
        }

        public void SerializeValue<TValue>(ref TValue value) => implementation.SerializeValue(ref value);
    }

    public class NetworkClient
    {
        public ulong ClientId;
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        internal ulong lastId;
    }

    public class NetworkSceneManager
    {
        /// <summary>
        /// Loads the scene, then spawns its NetworkObjects, once the start has built it.
        /// </summary>
        public void LoadScene(string sceneName, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += SpawnSceneObjects;
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName, loadSceneMode);
        }

        private void SpawnSceneObjects(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= SpawnSceneObjects;
            foreach (var networkObject in UnityEngine.Object.FindObjectsByType<NetworkObject>().Where(o => !o.IsSpawned))
                networkObject.Spawn(NetworkManager.ServerClientId);
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        private readonly List<NetworkClient> connected = new List<NetworkClient>();

        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }
        public ulong LocalClientId { get; private set; }
        /// <summary>
        /// A client reads the list here, which stays empty for it; Netcode throws when
        /// ConnectedClientsList is read on a process that is not the server.
        /// </summary>
        public IReadOnlyList<NetworkClient> ConnectedClientsList => connected;
        public NetworkSceneManager SceneManager { get; } = new NetworkSceneManager();
        public NetworkSpawnManager SpawnManager { get; } = new NetworkSpawnManager();

        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        private RelayServerData Relay => GetComponent<Transports.UTP.UnityTransport>().relayData;

        private void Awake()
        {
            // A duplicate from reloading the scene destroys itself; the first one is kept.
            if (Singleton != null)
            {
                Destroy(gameObject);
                return;
            }

            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public bool StartHost()
        {
            // This always returns true; Netcode returns false when it cannot start, for example
            // when a host, server or client is already running.
            IsServer = IsHost = IsClient = true;
            LocalClientId = ServerClientId;
            Connect(ServerClientId);
            return true;
        }

        /// <summary>
        /// Takes the client id that the relay gave when this client joined the host's allocation.
        /// </summary>
        public bool StartClient()
        {
            // The client is not added to the connected list, and no OnClientConnectedCallback
            // fires for it; Netcode raises that callback on a client once it connects.
            IsClient = true;
            LocalClientId = Relay.ClientId;
            return true;
        }

        public void Shutdown()
        {
            if (!IsClient)
                return;

            foreach (var networkObject in SpawnManager.SpawnedObjects.Values.ToArray())
                networkObject.Despawn();
            if (IsServer)
                RelayService.Instance.Close(Relay.AllocationId);
            else
                RelayService.Instance.Leave(Relay.AllocationId, LocalClientId);

            IsServer = IsHost = IsClient = false;
            connected.Clear();
        }

        /// <summary>
        /// The host follows the relay's list of joined clients; a client notices when its host's
        /// allocation is gone.
        /// </summary>
        private void Update()
        {
            if (!IsClient)
                return;

            var clients = RelayService.Instance.ClientsOf(Relay.AllocationId);
            if (!IsServer)
            {
                if (clients != null && clients.Contains(LocalClientId))
                    return;
                OnClientDisconnectCallback?.Invoke(LocalClientId);
                IsClient = false;
                return;
            }

            foreach (ulong id in clients.Where(id => connected.All(c => c.ClientId != id)))
                Connect(id);
            foreach (var gone in connected.Where(c => c.ClientId != ServerClientId && !clients.Contains(c.ClientId)).ToArray())
            {
                connected.Remove(gone);
                // As Netcode does, a gone client's objects go with it; destroying despawns first.
                foreach (var owned in SpawnManager.SpawnedObjects.Values.Where(o => o.OwnerClientId == gone.ClientId).ToArray())
                    Destroy(owned.gameObject);
                OnClientDisconnectCallback?.Invoke(gone.ClientId);
            }
        }

        private void Connect(ulong clientId)
        {
            connected.Add(new NetworkClient { ClientId = clientId });
            OnClientConnectedCallback?.Invoke(clientId);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public bool IsOwner => IsSpawned && NetworkManager.Singleton != null && NetworkManager.Singleton.LocalClientId == OwnerClientId;

        public void SpawnAsPlayerObject(ulong clientId) => Spawn(clientId);

        /// <summary>
        /// Registers the object and runs OnNetworkSpawn on its NetworkBehaviours in component order.
        /// </summary>
        internal void Spawn(ulong ownerClientId)
        {
            var spawnManager = NetworkManager.Singleton.SpawnManager;
            NetworkObjectId = ++spawnManager.lastId;
            OwnerClientId = ownerClientId;
            IsSpawned = true;
            spawnManager.SpawnedObjects[NetworkObjectId] = this;
            foreach (var behaviour in gameObject.components.OfType<NetworkBehaviour>().ToArray())
                behaviour.OnNetworkSpawn();
        }

        internal void Despawn()
        {
            if (!IsSpawned)
                return;
            IsSpawned = false;
            NetworkManager.Singleton?.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            foreach (var behaviour in gameObject.components.OfType<NetworkBehaviour>().ToArray())
                behaviour.OnNetworkDespawn();
        }

        internal override void OnBeforeDestroy() => Despawn();
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => NetworkObject.IsOwner;
        public ulong OwnerClientId => NetworkObject.OwnerClientId;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        internal RelayServerData relayData;

        public void SetRelayServerData(RelayServerData serverData) => relayData = serverData;
    }
}
