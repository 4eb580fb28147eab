/*
 * Registers the two mod messages with R2API networking and converts between character bodies and
 * network ids so bodies can be sent. A press message carries a body id and a point, and it reaches
 * AllavoDirector.Press only where a server is active. A start message carries a combo index, two
 * body ids, a target and a forward direction, and it is passed to AllavoDirector.Begin on every
 * receiver. An id that is empty or no longer resolves arrives at the director as a null body.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio {

  internal static class AllavoNet {
    public static void Init() {
      NetworkingAPI.RegisterMessageType<PressMessage>();
      NetworkingAPI.RegisterMessageType<StartMessage>();
    }

    public static CharacterBody FindBody(NetworkInstanceId id) {
      GameObject go = id.IsEmpty() ? null : Util.FindNetworkObject(id);
      return go ? go.GetComponent<CharacterBody>() : null;
    }

    public static NetworkInstanceId IdOf(CharacterBody body) {
      NetworkIdentity identity = body ? body.GetComponent<NetworkIdentity>() : null;
      // A missing body or identity gives NetworkInstanceId.Invalid, so the receiving side looks up
      // nothing.
      return identity ? identity.netId : NetworkInstanceId.Invalid;
    }
  }

  internal class PressMessage : INetMessage {
    NetworkInstanceId bodyId;
    Vector3 point;

    public PressMessage() { }
    public PressMessage(NetworkInstanceId bodyId, Vector3 point) { this.bodyId = bodyId; this.point = point; }

    public void Serialize(NetworkWriter writer) { writer.Write(bodyId); writer.Write(point); }
    public void Deserialize(NetworkReader reader) { bodyId = reader.ReadNetworkId(); point = reader.ReadVector3(); }
    public void OnReceived() { if (NetworkServer.active) AllavoDirector.Press(AllavoNet.FindBody(bodyId), point); }
  }

  internal class StartMessage : INetMessage {
    int combo;
    NetworkInstanceId a, b;
    Vector3 target, forward;

    public StartMessage() { }
    public StartMessage(int combo, NetworkInstanceId a, NetworkInstanceId b, Vector3 target, Vector3 forward) {
      this.combo = combo; this.a = a; this.b = b; this.target = target; this.forward = forward;
    }

    /// <summary>
    /// Deserialize must read the fields in exactly the order Serialize writes them; adding a field
    /// means changing both.
    /// </summary>
    public void Serialize(NetworkWriter writer) { writer.Write(combo); writer.Write(a); writer.Write(b); writer.Write(target); writer.Write(forward); }
    public void Deserialize(NetworkReader reader) {
      combo = reader.ReadInt32(); a = reader.ReadNetworkId(); b = reader.ReadNetworkId();
      target = reader.ReadVector3(); forward = reader.ReadVector3();
    }
    public void OnReceived() => AllavoDirector.Begin(combo, AllavoNet.FindBody(a), AllavoNet.FindBody(b), target, forward);
  }
}
