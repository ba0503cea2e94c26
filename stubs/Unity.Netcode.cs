// Stand-in for Unity Netcode for GameObjects: one process is the host (client 0) and there is no transport,
// so an RPC is a plain call and a NetworkVariable is a value that tells of its changes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public ulong LocalClientId { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }

        private void Awake() => Singleton = this;

        public bool StartHost()
        {
            IsListening = IsServer = IsHost = true;
            return true;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; private set; }
        public bool IsPlayerObject { get; private set; }

        public void Spawn() => SpawnWithOwner(NetworkManager.Singleton.LocalClientId, false);
        public void SpawnAsPlayerObject(ulong clientId) => SpawnWithOwner(clientId, true);

        private void SpawnWithOwner(ulong clientId, bool isPlayerObject)
        {
            OwnerClientId = clientId;
            IsPlayerObject = isPlayerObject;
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>().ToArray()) behaviour.OnNetworkSpawn();
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager.IsServer;
        public ulong OwnerClientId => GetComponent<NetworkObject>().OwnerClientId;
        public bool IsOwner => OwnerClientId == NetworkManager.LocalClientId;
        public bool IsLocalPlayer => IsOwner && GetComponent<NetworkObject>().IsPlayerObject;
        public virtual void OnNetworkSpawn() { }
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        private T value;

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
                T previous = this.value;
                this.value = value;
                if (!EqualityComparer<T>.Default.Equals(previous, value)) OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }

    public enum NetworkVariableWritePermission { Server, Owner }

    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public class ClientRpcAttribute : Attribute { }
}
