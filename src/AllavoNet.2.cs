/*
 * Lets combo messages name bodies across the network by converting between bodies and network ids.
 * It also registers the two R2API message types. PressMessage carries a client's key press (a body
 * id and a point) to the server, which hands the found body to AllavoDirector.Press. StartMessage
 * carries a combo index, two body ids, a target and a forward to each receiver, which calls
 * AllavoDirector.Begin. Init has to run before either message is sent.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    internal static class AllavoNet
    {
        public static void Init()
        {
            NetworkingAPI.RegisterMessageType<PressMessage>();
            NetworkingAPI.RegisterMessageType<StartMessage>();
        }

        public static CharacterBody FindBody( NetworkInstanceId id )
        {
            // An empty id skips the lookup. A missing object, or one without a CharacterBody, also
            // gives null, so the director calls receive null bodies in those cases.
            var bodyObject = id.IsEmpty() ? null : Util.FindNetworkObject( id );
            return bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
        }

        public static NetworkInstanceId IdOf( CharacterBody body )
        {
            // A null body or a body without a NetworkIdentity maps to NetworkInstanceId.Invalid
            // rather than throwing.
            var identity = body ? body.GetComponent<NetworkIdentity>() : null;
            return identity ? identity.netId : NetworkInstanceId.Invalid;
        }
    }

    // A client's press of the combo key, sent to the server that counts the presses.
    internal class PressMessage : INetMessage
    {
        private NetworkInstanceId bodyId;
        private Vector3 point;

        public PressMessage()
        {
        }

        public PressMessage( NetworkInstanceId bodyId, Vector3 point )
        {
            this.bodyId = bodyId;
            this.point = point;
        }

        public void Serialize( NetworkWriter writer )
        {
            writer.Write( bodyId );
            writer.Write( point );
        }

        /// <summary>
        /// The reads follow Serialize's order exactly (id, then vector); reordering either side
        /// would garble the message.
        /// </summary>
        public void Deserialize( NetworkReader reader )
        {
            bodyId = reader.ReadNetworkId();
            point = reader.ReadVector3();
        }

        public void OnReceived()
        {
            // Only the server acts on a press. A non-server receiver drops it.
            if( NetworkServer.active )
                AllavoDirector.Press( AllavoNet.FindBody( bodyId ), point );
        }
    }

    // Tells every machine which combo this is, who takes part and where it stands.
    internal class StartMessage : INetMessage
    {
        private int combo;
        private NetworkInstanceId a;
        private NetworkInstanceId b;
        private Vector3 target;
        private Vector3 forward;

        public StartMessage()
        {
        }

        public StartMessage( int combo, NetworkInstanceId a, NetworkInstanceId b, Vector3 target, Vector3 forward )
        {
            this.combo = combo;
            this.a = a;
            this.b = b;
            this.target = target;
            this.forward = forward;
        }

        public void Serialize( NetworkWriter writer )
        {
            writer.Write( combo );
            writer.Write( a );
            writer.Write( b );
            writer.Write( target );
            writer.Write( forward );
        }

        public void Deserialize( NetworkReader reader )
        {
            // Same order as Serialize: int, two ids, then two vectors.
            combo = reader.ReadInt32();
            a = reader.ReadNetworkId();
            b = reader.ReadNetworkId();
            target = reader.ReadVector3();
            forward = reader.ReadVector3();
        }

        /// <summary>
        /// There is no server check here, so each receiver starts the combo. Either body may come
        /// back null if its id is not found there.
        /// </summary>
        public void OnReceived() => AllavoDirector.Begin( combo, AllavoNet.FindBody( a ), AllavoNet.FindBody( b ), target, forward );
    }
}
