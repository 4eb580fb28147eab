// Stand-in for R2API.Networking (R2API's message API): a send serializes the message, reads it back into a new instance and runs it here (the host).
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }

    public static class NetworkingAPI
    {
        static readonly Dictionary<int, Type> messages = new Dictionary<int, Type>();
        internal static readonly ManualLogSource log = Logger.CreateLogSource("R2API.Networking");

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new()
        {
            int hash = Hash(typeof(TMessage));
            if (messages.TryGetValue(hash, out var held))
            {
                log.LogError(held == typeof(TMessage) ? "Message type " + typeof(TMessage).FullName + " is already registered"
                    : "Message type " + typeof(TMessage).FullName + " collides with " + held.FullName);
                return false;
            }
            messages[hash] = typeof(TMessage);
            return true;
        }

        // Stable across runs: FNV-1a of the full name.
        internal static int Hash(Type type)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in type.FullName) { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        // The host is server and client at once, so any destination delivers the message here once.
        internal static void Send(INetMessage message, NetworkDestination destination)
        {
            if (message == null) { log.LogError("Send: the message is null"); return; }
            int hash = Hash(message.GetType());
            if (!messages.TryGetValue(hash, out var type) || type != message.GetType())
            {
                log.LogError("Message type " + message.GetType().FullName + " is not registered (NetworkingAPI.RegisterMessageType)");
                return;
            }
            bool toServer = (destination & NetworkDestination.Server) != 0 && NetworkClient.active;
            bool toClients = (destination & NetworkDestination.Clients) != 0 && NetworkServer.active;
            if (!toServer && !toClients)
            {
                log.LogWarning("Message " + type.Name + " to " + destination + " not sent: no active server/client");
                return;
            }
            var writer = new NetworkWriter();
            writer.Write(hash);
            message.Serialize(writer);
            // Send runs the receiver's Deserialize and OnReceived before it returns, and only on
            // this machine. No bytes leave the process, unlike R2API, which sends them over the
            // game's network connections.
            Receive(writer.ToArray());
        }

        static void Receive(byte[] bytes)
        {
            var reader = new NetworkReader(bytes);
            int hash = reader.ReadInt32();
            if (!messages.TryGetValue(hash, out var type)) { log.LogError("Received an unknown message type " + hash); return; }
            var received = (INetMessage)Activator.CreateInstance(type);
            try
            {
                received.Deserialize(reader);
                received.OnReceived();
            }
            catch (Exception e) { log.LogError("Message " + type.Name + " failed: " + e); }
        }
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination) => NetworkingAPI.Send(message, destination);
    }
}
