// Stand-in for FishNet: one process is both server and client, as in FishNet's host mode. There is no
// transport and no code generation, so an RPC runs where it is called, which in host mode is where it
// would run.
using System;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static ServerManager ServerManager { get; } = new ServerManager();
        public static ClientManager ClientManager { get; } = new ClientManager();
        public static bool IsServer => ServerManager.Started;
    }
}

namespace FishNet.Managing
{
    public class ServerManager
    {
        internal bool Started;

        public void StartConnection() => Started = true;

        // Spawning makes the object live on the network; here that is making it active.
        public void Spawn(GameObject obj) => obj.SetActive(true);
    }
}

namespace FishNet.Managing.Client
{
    public class ClientManager
    {
        private int clients;

        public NetworkConnection Connection { get; private set; }

        // Each client started in this process gets the next id, from 0.
        public void StartConnection() => Connection = new NetworkConnection(clients++);
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public NetworkConnection(int clientId)
        {
            ClientId = clientId;
        }

        public int ClientId { get; }
    }
}

namespace FishNet.Object
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public ServerManager ServerManager => InstanceFinder.ServerManager;
        public NetworkConnection LocalConnection => InstanceFinder.ClientManager.Connection;

        public virtual void Awake()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ObserversRpcAttribute : Attribute
    {
    }
}

namespace FishNet.Object.Synchronizing
{
    public class SyncTypeSettings
    {
        public SyncTypeSettings(float sendRate)
        {
        }
    }

    public class SyncVar<T>
    {
        private T value;

        public SyncVar(SyncTypeSettings settings)
        {
        }

        public SyncVar(T initialValue)
        {
            value = initialValue;
        }

        public delegate void OnChanged(T prev, T next, bool asServer);

        public event OnChanged OnChange;

        public T Value
        {
            get => value;
            set
            {
                T prev = this.value;
                this.value = value;
                if (!Equals(prev, value))
                {
                    OnChange?.Invoke(prev, value, InstanceFinder.IsServer);
                }
            }
        }
    }
}
