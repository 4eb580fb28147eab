// Stand-in for UnityEngine.Networking (UNet, the engine's networking): this machine is the host, so server and client share one object table.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        [SerializeField] readonly uint m_Value;
        public NetworkInstanceId(uint value) { m_Value = value; }
        public uint Value => m_Value;
        public bool IsEmpty() => m_Value == 0;
        public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
        public static readonly NetworkInstanceId Zero = new NetworkInstanceId(0);
        public bool Equals(NetworkInstanceId other) => m_Value == other.m_Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId o && Equals(o);
        public override int GetHashCode() => (int)m_Value;
        public override string ToString() => m_Value.ToString();
    }

    // Marks an object as networked; it gets its netId when NetworkServer.Spawn spawns it.
    public sealed class NetworkIdentity : MonoBehaviour
    {
        [SerializeField] bool m_LocalPlayerAuthority;
        [NonSerialized] NetworkInstanceId id;

        public NetworkInstanceId netId => id;
        public bool localPlayerAuthority { get => m_LocalPlayerAuthority; set => m_LocalPlayerAuthority = value; }
        [field: NonSerialized] public bool isServer { get; private set; }
        [field: NonSerialized] public bool isClient { get; private set; }
        [field: NonSerialized] public bool hasAuthority { get; private set; }
        // Set by the game side for the local player's own objects (e.g. its NetworkUser).
        [field: NonSerialized] public bool isLocalPlayer { get; set; }
        // The player object whose client owns this one, if any.
        [field: NonSerialized] public GameObject clientAuthorityOwner { get; private set; }

        internal void OnSpawned(NetworkInstanceId newId, GameObject owner)
        {
            id = newId;
            isServer = NetworkServer.active;
            isClient = NetworkClient.active;
            clientAuthorityOwner = owner;
            // Host: the local client holds authority over what it owns, the server over the rest unless
            // the object waits for a player's authority.
            hasAuthority = owner ? NetworkClient.active : NetworkServer.active && !localPlayerAuthority;
        }
        internal void OnUnspawned()
        {
            id = NetworkInstanceId.Zero;
            isServer = isClient = hasAuthority = false;
        }

        void OnDestroy() => NetworkServer.Forget(this);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkIdentity identity;
        [field: NonSerialized] public uint syncVarDirtyBits { get; private set; }

        public NetworkIdentity netIdentity => identity ? identity : identity = GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity ? netIdentity.netId : NetworkInstanceId.Zero;
        public bool isLocalPlayer => netIdentity && netIdentity.isLocalPlayer;

        /// <summary>
        /// This stub only records the bits and never clears them or sends an update, whereas UNet
        /// serializes dirty behaviours to clients and then resets the bits.
        /// </summary>
        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;

        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnNetworkDestroy() { }
    }

    public static class NetworkServer
    {
        static uint nextId;
        internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> spawned = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        // Set by the game side (a run starting makes this machine the host).
        public static bool active { get; set; }

        public static void Spawn(GameObject obj) => SpawnObject(obj, null);

        static bool SpawnObject(GameObject obj, GameObject owner)
        {
            if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return false; }
            if (!obj) { Debug.LogError("SpawnObject: the object is null"); return false; }
            var identity = obj.GetComponent<NetworkIdentity>();
            if (!identity) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return false; }
            if (!identity.netId.IsEmpty() && spawned.ContainsKey(identity.netId)) return true;
            // Only the local table is filled and the start callbacks run; unlike UNet, no spawn
            // message goes to any remote client.
            var id = new NetworkInstanceId(++nextId);
            spawned[id] = identity;
            identity.OnSpawned(id, owner);
            foreach (var nb in obj.GetComponents<NetworkBehaviour>())
            {
                nb.OnStartServer();
                if (NetworkClient.active) nb.OnStartClient();
                if (identity.hasAuthority) nb.OnStartAuthority();
            }
            return true;
        }

        public static void UnSpawn(GameObject obj)
        {
            var identity = obj ? obj.GetComponent<NetworkIdentity>() : null;
            if (identity) Forget(identity);
        }

        public static void Destroy(GameObject obj)
        {
            if (!obj) return;
            var identity = obj.GetComponent<NetworkIdentity>();
            if (identity && !identity.netId.IsEmpty())
                foreach (var nb in obj.GetComponents<NetworkBehaviour>()) nb.OnNetworkDestroy();
            UnSpawn(obj);
            // No destroy message goes to remote clients, unlike UNet; the object is dropped from
            // the table and destroyed locally.
            Object.Destroy(obj);
        }

        public static GameObject FindLocalObject(NetworkInstanceId netId)
            => spawned.TryGetValue(netId, out var identity) && identity ? identity.gameObject : null;

        internal static void Forget(NetworkIdentity identity)
        {
            if (identity.netId.IsEmpty()) return;
            if (spawned.TryGetValue(identity.netId, out var held) && ReferenceEquals(held, identity)) spawned.Remove(identity.netId);
            identity.OnUnspawned();
        }
    }

    public static class NetworkClient
    {
        // Set by the game side (a run starting makes this machine the host).
        public static bool active { get; set; }
    }

    // The client's view: on the host it sees the server's objects.
    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkClient.active ? NetworkServer.FindLocalObject(netId) : null;
    }
}
