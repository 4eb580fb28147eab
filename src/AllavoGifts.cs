/*
 * Keeps the server's list of players who refuse gifts, builds one non-stacking timed buff per
 * character, and applies gifts and teleports. Each local player's choice flows from SendChoice
 * either straight into SetChoice on the host or through a GiftChoiceMessage whose OnReceived calls
 * SetChoice on the server. Receivers, Receives and Givers share the same living-person and team
 * tests, and the first two also consult that list. Give marks the receiver with the giver's buff
 * before linking the two. Teleport runs on the server and either moves a body it has authority
 * over or sends a GiftTeleportMessage so the owning machine runs TeleportHere.
 */
using System.Collections.Generic;
using RoR2;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio {
    // Gifts between players: a timed mark per giving character, the teammates who may receive one, and teleports
    // carried out on the machine that owns the body.
    public static class AllavoGifts {
        /// <summary>
        /// Keyed by the character strings from Allavo.characters; filled once in Init and read by
        /// BuffOf, Icons and FillContent.
        /// </summary>
        static readonly Dictionary<string, BuffDef> buffs = new Dictionary<string, BuffDef>();
        /// <summary>
        /// Network ids of the NetworkUser objects that refused; changed only on the server and
        /// emptied when a run is destroyed.
        /// </summary>
        static readonly HashSet<NetworkInstanceId> optedOut = new HashSet<NetworkInstanceId>();

        // Whether this master's player refuses gifts. The server keeps the list; a bot never opts out.
        public static bool OptedOut(CharacterMaster master) {
            // Unity's null checks let a missing master, controller or network user fall through to
            // false instead of throwing.
            var pcmc = master ? master.playerCharacterMasterController : null;
            var owner = pcmc ? pcmc.networkUser : null;
            return owner && optedOut.Contains(owner.netId);
        }
        internal static void SetChoice(NetworkInstanceId user, bool receive) {
            if (!NetworkServer.active) return; // only the host keeps the list
            // Remove and Add return true only when the set actually changed, so repeating the same
            // choice logs nothing.
            if (receive ? optedOut.Remove(user) : optedOut.Add(user))
                Log.Info($"[AllavoGifts] player {user} {(receive ? "takes" : "refuses")} the gifts");
        }

        // Tells the server each local player's choice: on the server itself it is noted directly, elsewhere it is sent.
        public static void SendChoice() {
            // If the config entry has not been bound, the default is to take gifts.
            bool receive = AllavoPlugin.receiveGifts == null || AllavoPlugin.receiveGifts.Value;
            foreach (LocalUser user in LocalUserManager.readOnlyLocalUsersList) {
                var owner = user != null ? user.currentNetworkUser : null;
                if (!owner) continue;
                // The host's own players skip the network round trip.
                if (NetworkServer.active) SetChoice(owner.netId, receive);
                else new GiftChoiceMessage(owner.netId, receive).Send(NetworkDestination.Server);
            }
        }

        internal static void Init() {
            // Registration has to come before any of these messages is sent or received.
            NetworkingAPI.RegisterMessageType<GiftTeleportMessage>();
            NetworkingAPI.RegisterMessageType<GiftChoiceMessage>();

            // The choice is sent again whenever a player body this machine controls starts, and when a run starts;
            // the list is cleared when the run ends.
            CharacterBody.onBodyStartGlobal += (body) => {
                // With several local players, any one of their bodies starting resends the choice
                // for all of them, since SendChoice walks every local user.
                if (body && body.master && body.master.playerCharacterMasterController && body.hasEffectiveAuthority) SendChoice();
            };
            Run.onRunStartGlobal += (run) => SendChoice();
            // After this, the next run treats everyone as taking gifts until their choices arrive
            // again.
            Run.onRunDestroyGlobal += (run) => optedOut.Clear();

            foreach (string character in Allavo.characters) {
                var buff = ScriptableObject.CreateInstance<BuffDef>();
                // Every "Body" in the key is dropped, e.g. a key of "FooBody" gives the name
                // "AllavoGiftFoo".
                buff.name = "AllavoGift" + character.Replace("Body", "");
                // With stacking off, a receiver holds at most one mark per giving character, and
                // Mark renews it instead of adding another.
                buff.canStack = false;
                buff.isDebuff = false;
                buff.isHidden = false;
                buff.buffColor = Color.white;
                buffs[character] = buff;
            }
            // Deferred to onLoad so the body prefabs that Icons reads are looked up after the game
            // finishes loading.
            RoR2Application.onLoad += Icons;
        }

        /// <summary>
        /// Copies whatever buffs exist at the time of the call; before Init the dictionary is empty
        /// and nothing is added.
        /// </summary>
        internal static void FillContent(ContentPack pack) => pack.buffDefs.Add(new List<BuffDef>(buffs.Values).ToArray());

        static void Icons() {
            foreach (var kv in buffs) {
                var ownBody = Allavo.OwnBodyPrefab(kv.Key);
                var cb = ownBody ? ownBody.GetComponent<CharacterBody>() : null;
                // Only a portrait that is a Texture2D can back a sprite; a buff without one keeps
                // no icon.
                var portrait = cb ? cb.portraitIcon as Texture2D : null;
                // The sprite spans the whole texture with its pivot at the centre.
                if (portrait) kv.Value.iconSprite = Sprite.Create(portrait, new Rect(0, 0, portrait.width, portrait.height), new Vector2(0.5f, 0.5f));
            }
        }

        public static bool IsPerson(CharacterBody body) => AllavoKit.Alive(body) && Allavo.IsPerson(body.master);

        // Every living person on the giver's team other than the giver, anywhere (a range of 0) or within `range` of `from`
        // (or, failing that, of the giver), leaving out those who opted out.
        public static List<CharacterBody> Receivers(CharacterBody giver, float range = 0, Vector3? from = null) {
            var list = new List<CharacterBody>();
            // A giver who is not a living person gets an empty list, not null.
            if (!IsPerson(giver)) return list;
            // With a range of 0 the centre is computed but never used.
            Vector3 center = from ?? giver.corePosition;
            TeamIndex team = AllavoKit.TeamOf(giver);
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList) {
                if (!master || master == giver.master || !Allavo.IsPerson(master)) continue;
                CharacterBody body = master.GetBody();
                if (!AllavoKit.Alive(body)) continue;
                if (AllavoKit.TeamOf(body) != team || OptedOut(master)) continue;
                // Squared distances avoid a square root: with range 10, a body 8 away is kept (64
                // ≤ 100) and one 11 away is dropped (121 > 100).
                if (range > 0 && (body.corePosition - center).sqrMagnitude > range * range) continue;
                list.Add(body);
            }
            return list;
        }

        // Whether the body can take a gift from the giver: two different people on the same team, the receiver not opted out.
        public static bool Receives(CharacterBody giver, CharacterBody body) => giver && body
            && giver != body && giver.master != body.master && IsPerson(giver) && IsPerson(body)
            && AllavoKit.TeamOf(giver) == AllavoKit.TeamOf(body) && !OptedOut(body.master);

        // Every living person body playing the given character.
        public static List<CharacterBody> Givers(string character) {
            var list = new List<CharacterBody>();
            // Unlike Receivers, no team or opt-out test applies here; every matching living person
            // is returned.
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList) {
                CharacterBody body = master ? master.GetBody() : null;
                if (Allavo.Is(body, character) && IsPerson(body)) list.Add(body);
            }
            return list;
        }

        /// <summary>
        /// A null or unknown character gives null, which Mark treats as nothing to apply.
        /// </summary>
        public static BuffDef BuffOf(string character) => character != null && buffs.TryGetValue(character, out BuffDef buff) ? buff : null;

        public static void Mark(CharacterBody receiver, string giverCharacter, float seconds) {
            var buff = BuffOf(giverCharacter);
            // Only the server applies buffs; a buff still at BuffIndex.None has no index from the
            // game's catalog, and a duration of zero or less is ignored.
            if (!NetworkServer.active || !receiver || !buff || buff.buffIndex == BuffIndex.None || seconds <= 0) return;
            // A mark already present is renewed, not stacked.
            if (receiver.HasBuff(buff)) AllavoKit.Renew(receiver, buff, seconds);
            else receiver.AddTimedBuff(buff, seconds);
        }

        // One gift: the giver's mark on the receiver and the link between them.
        public static void Give(CharacterBody giver, CharacterBody receiver, float seconds) {
            // If CharacterOf gives a character with no buff, Mark does nothing while Thread is
            // still called.
            Mark(receiver, Allavo.CharacterOf(giver), seconds);
            Allavo.Thread(giver, receiver);
        }

        public static void Teleport(CharacterBody body, Vector3 footPosition, Vector3? facing = null) {
            if (!NetworkServer.active || !body) return;
            // A client-owned body is handled by broadcasting to all clients; only the machine with
            // authority acts, since TeleportHere returns everywhere else. A null facing travels as
            // Vector3.zero.
            if (body.hasEffectiveAuthority) TeleportHere(body, footPosition, facing ?? Vector3.zero);
            else new GiftTeleportMessage(AllavoNet.IdOf(body), footPosition, facing ?? Vector3.zero).Send(NetworkDestination.Clients);
        }

        // Runs only where the body has authority: moves it, stops it, and turns it to the level facing if one was given.
        internal static void TeleportHere(CharacterBody body, Vector3 footPosition, Vector3 facing) {
            if (!body || !body.hasEffectiveAuthority) return;
            TeleportHelper.TeleportBody(body, footPosition);
            // Zeroing velocity keeps the body from carrying its old momentum out of the teleport.
            if (body.characterMotor) body.characterMotor.velocity = Vector3.zero;
            // Dropping the vertical part keeps the turn level, e.g. facing (3, 5, 4) becomes (3,
            // 0, 4) and then the forward (0.6, 0, 0.8).
            facing.y = 0;
            // A squared length under 1e-3, as with Vector3.zero or a straight-up facing, leaves
            // the current direction alone.
            if (body.characterDirection && facing.sqrMagnitude > 1e-3f) body.characterDirection.forward = facing.normalized;
        }
    }

    // A player's choice whether to take gifts.
    internal class GiftChoiceMessage : INetMessage {
        NetworkInstanceId user;
        bool receive;
        /// <summary>
        /// The empty constructor lets the networking API create the message before Deserialize
        /// fills it.
        /// </summary>
        public GiftChoiceMessage() { }
        public GiftChoiceMessage(NetworkInstanceId user, bool receive) { this.user = user; this.receive = receive; }
        /// <summary>
        /// Deserialize must read the fields in the same order that Serialize writes them.
        /// </summary>
        public void Serialize(NetworkWriter writer) { writer.Write(user); writer.Write(receive); }
        public void Deserialize(NetworkReader reader) { user = reader.ReadNetworkId(); receive = reader.ReadBoolean(); }
        /// <summary>
        /// SetChoice returns at once on a non-server, so only the server's copy has any effect.
        /// </summary>
        public void OnReceived() => AllavoGifts.SetChoice(user, receive);
    }

    /// <summary>
    /// Carries a teleport from the server to every client; only the client that owns the body
    /// carries it out.
    /// </summary>
    internal class GiftTeleportMessage : INetMessage {
        NetworkInstanceId body;
        Vector3 position, facing;
        public GiftTeleportMessage() { }
        public GiftTeleportMessage(NetworkInstanceId body, Vector3 position, Vector3 facing) {
            this.body = body; this.position = position; this.facing = facing;
        }
        public void Serialize(NetworkWriter writer) { writer.Write(body); writer.Write(position); writer.Write(facing); }
        public void Deserialize(NetworkReader reader) { body = reader.ReadNetworkId(); position = reader.ReadVector3(); facing = reader.ReadVector3(); }
        /// <summary>
        /// If no body is found for the id, TeleportHere stops at its null check.
        /// </summary>
        public void OnReceived() => AllavoGifts.TeleportHere(AllavoNet.FindBody(body), position, facing);
    }
}
