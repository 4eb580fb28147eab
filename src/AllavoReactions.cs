/*
 * Keeps the team-up table and a run-long list of marks that skills plant. A skill's touch scans
 * the marks for one planted by a bonded partner playing the right character, and on a match goes
 * through Fire. Fire locks the tags locally, then either approves at once on the server or sends a
 * request. The server checks its own locks and broadcasts the result. Every machine that receives
 * it records the lock, runs the handlers registered for that id and informs the team-up display.
 * Marks, both lock tables and the tag-to-object map are static and are emptied when a run is
 * destroyed.
 */
using HG;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static DravaRio.AllavoBook;

namespace DravaRio
{
    // -- team-ups -------------------------------------------------------------------------------------------------------------------------
    // Two partners bonded in a pair fighting together do things neither does alone. A team-up is declared by two steps: the mark
    // one partner's skill leaves in the world, and the touch of the other partner's skill within a radius of it; bonded partners only,
    // with a lockout per tag. The effect itself is run by the handlers registered with On.
    //  - ForestFire: Madara's fire touches the trees Hashirama left in the field, and the forest burns.
    //  - IceDragon: Zabuza's water dragon crosses a mirror of Haku (or his dome), and it freezes.
    //  - BlackShuriken: the Sage's Rasen-Shuriken and Taka's Amaterasu on the same enemy, and the sphere starts over darker and stronger.
    //
    // A touch is reported on the machine that made it, and the server approves it; every machine then runs the handlers.

    public static class AllavoReactions
    {
        /// <summary>
        /// a and b are body names: a's character makes the touch and b's plants the mark. touch and
        /// mark are the kind strings that must match. lockout is in seconds, 6 unless set.
        /// </summary>
        public class TeamUp { public string id, a, b, touch, mark; public float lockout = 6; public Text name, recipe; }

        //the touches and marks the appliers announce
        public const string MadaraFire = "Madara.Fire", HashiramaForest = "Hashirama.Forest", ZabuzaDragon = "Zabuza.Dragon", HakuMirror = "Haku.Mirror";
        //the team-ups' ids
        public const string ForestFire = "TeamUp.ForestFire", IceDragon = "TeamUp.IceDragon", BlackShuriken = "TeamUp.BlackShuriken";
        /// <summary>
        /// Linear search by id. An unknown id gives null, which makes Fire and Happened do nothing.
        /// </summary>
        public static TeamUp Of(string id) => Array.Find(teamUps, each => each.id == id);

        //the team-ups are always on
        public static bool Active => true;

        //the team-up two characters make together, in either order; null if none
        public static TeamUp Between(string first, string second) =>
            first != null && second != null && Active
                ? Array.Find(teamUps, each => each.a == first && each.b == second || each.a == second && each.b == first)
                : null;

        /// <summary>
        /// BlackShuriken sets no touch or mark, so Touch never matches it for a non-null kind; it
        /// has to be started by calling Fire with its id. The lockouts differ per team-up: 8, 4 and
        /// 10 seconds.
        /// </summary>
        public static readonly TeamUp[] teamUps =
        {
            new TeamUp
            {
                id = ForestFire, a = "MadaraBody", b = "HashiramaBody", touch = MadaraFire, mark = HashiramaForest, lockout = 8,
                name = new Text("Bosque en llamas", "Forest Ablaze"),
                recipe = new Text("El fuego de Madara prende el bosque de Hashirama: arde unos segundos y quema todo lo que hay dentro.",
                                  "Madara's fire sets Hashirama's forest alight: it burns for a few seconds, scorching everything inside.")
            },
            new TeamUp
            {
                id = IceDragon, a = "ZabuzaBody", b = "HakuBody", touch = ZabuzaDragon, mark = HakuMirror, lockout = 4,
                name = new Text("Dragón de hielo", "Ice Dragon"),
                recipe = new Text("El dragón de agua de Zabuza se congela al cruzar un espejo de Haku (o su cúpula): golpea más fuerte, congela y estalla en esquirlas.",
                                  "Zabuza's water dragon freezes as it passes one of Haku's mirrors (or his dome): it hits harder, freezes and bursts into shards.")
            },

            //the Sage's Rasen-Shuriken and Taka's Amaterasu, on the same enemy: the sphere darkens and grows stronger
            new TeamUp { id = BlackShuriken, a = "SasukeMangekyouBody", b = "NarutoSageBody", lockout = 10,
                name = new Text("Rasen-Shuriken: Enton", "Rasen-Shuriken: Enton"),
                recipe = new Text("El Rasen-Shuriken del Sabio y el Amaterasu de Taka sobre el mismo enemigo: la esfera vuelve a empezar, más larga, negra y más fuerte.",
                                  "The Sage's Rasen-Shuriken and Taka's Amaterasu on the same enemy: the sphere starts over, longer, black and stronger.") },
        };

        //a mark is a standing thing in the world, a tree or a mirror, that the other partner's skill can touch
        class Mark
        {
            /// <summary>
            /// owner is a function called when the mark is touched, so the planter's body is looked
            /// up at that moment rather than stored.
            /// </summary>
            public string kind; public Func<GameObject> owner;
            public Transform thing;          //the standing thing, looked at where it is now; its planting point otherwise
            public Vector3 point;
            public float radius, until;      //until: the time it expires; 0 = for as long as the thing stands
            public uint tag;                 //the planter's tag, for the lockouts
            /// <summary>
            /// followsThing makes the mark move with its thing and makes Clean drop it once the
            /// thing is destroyed. MarkThing always sets it.
            /// </summary>
            public bool followsThing;
            /// <summary>
            /// Falls back to the planting point when the mark does not follow, or when the thing is
            /// gone.
            /// </summary>
            public Vector3 Where => followsThing && thing ? thing.position : point;
        }
        //what every machine is told about a team-up that happened
        public struct Reaction
        {
            public string id;                //the team-up
            public CharacterBody a, b;       //the bonded pair who did it: the one who touched, the one who set the mark
            public Vector3 point;
            public uint tagA, tagB;          //the tags of the touch and the mark (0: none)
            public float value;              //what the applier passed along, where it matters
        }
        /// <summary>
        /// All marks of the run on this machine. They are pruned only by Clean, which runs on every
        /// plant and every touch, or cleared at the run's end.
        /// </summary>
        static readonly List<Mark> marks = new List<Mark>();
        /// <summary>
        /// serverLocks are read and written only by Approve, apart from the clientLocks that Fire
        /// sets a moment earlier. This keeps a host's own Fire from being refused by the lock it
        /// just placed.
        /// </summary>
        static readonly Dictionary<string, float> clientLocks = new Dictionary<string, float>(), serverLocks = new Dictionary<string, float>();
        /// <summary>
        /// One multicast delegate per team-up id. On appends to whatever is already stored, so
        /// every registration runs, and a handler registered twice runs twice.
        /// </summary>
        static readonly Dictionary<string, Action<Reaction>> handlers = new Dictionary<string, Action<Reaction>>();

        /// <summary>
        /// Time.time is in seconds. An until of 0 means no expiry, so a mark that doesn't follow
        /// its thing and has no seconds would last until the run ends.
        /// </summary>
        static void Clean()
        {
            float now = Time.time;
            marks.RemoveAll(mark => mark.followsThing ? mark.thing == null || (mark.until > 0 && now >= mark.until)
                                                    : mark.until > 0 && now >= mark.until);
        }

        //planted on a standing thing, a tree or a mirror, under the skills' own kinds ("Hashirama.Forest")
        public static void MarkThing(string kind, Func<GameObject> owner, Transform thing, float radius, uint tag = 0, float seconds = 0)
        {
            // A missing thing or owner plants nothing. With seconds 0 the mark lasts while the
            // thing stands; with 5 at time 20 it expires at 25.
            if (!thing || owner == null) return;
            Clean();
            marks.Add(new Mark { kind = kind, owner = owner, thing = thing, followsThing = true, point = thing.position,
                                 radius = radius, tag = tag, until = seconds > 0 ? Time.time + seconds : 0 });
        }

        //a skill's touch at a point: fires the first team-up whose mark is within reach and was set by a bonded partner
        public static bool Touch(string kind, CharacterBody by, Vector3 point, float radius, uint tag = 0, float value = 0)
        {
            // A body that is not one of the mod's characters gets false at once, as does a touch
            // outside a run.
            string character = Allavo.CharacterOf(by);
            if (character == null || !Run.instance || !Active) return false;
            Clean();
            foreach (var teamUp in teamUps)
            {
                // This first lock test passes a mark tag of 0, so only the touch's own tag is
                // checked before the marks are scanned.
                if (teamUp.touch != kind || teamUp.a != character || Locked(clientLocks, teamUp, tag, 0)) continue;
                foreach (var mark in marks)
                {
                    if (mark.kind != teamUp.mark) continue;
                    // The two radii add up: a touch of radius 3 reaches a mark of radius 5 up to 8
                    // units away. The comparison uses squared distances (64), which avoids a
                    // square root.
                    float reach = radius + mark.radius;
                    if ((mark.Where - point).sqrMagnitude > reach * reach) continue;
                    var owner = mark.owner();
                    var body = owner ? owner.GetComponent<CharacterBody>() : null;
                    // The mark's owner must be playing character b and be bonded with the toucher.
                    // A mark planted by a stranger, or by an unbonded player of that character, is
                    // passed over.
                    if (Allavo.CharacterOf(body) != teamUp.b || !Allavo.AreBonded(by, body)) continue;
                    if (Locked(clientLocks, teamUp, tag, mark.tag)) continue;
                    // The first qualifying mark decides. Its result ends the search, even when
                    // Fire's checks make it false.
                    return Fire(teamUp.id, by, body, point, tag, mark.tag, value);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the bonded partner of the given character nearest to the point, by squared
        /// distance, or null if there is none. On a tie, the one that came first from Allavo.Bonded
        /// stays.
        /// </summary>
        public static CharacterBody Partner(CharacterBody body, string character, Vector3 point)
        {
            CharacterBody best = null;
            float bestDistance = float.MaxValue;
            foreach (var partner in Allavo.Bonded(body, character))
            {
                var distance = (partner.corePosition - point).sqrMagnitude;
                if (distance >= bestDistance) continue;
                best = partner; bestDistance = distance;
            }
            return best;
        }

        //a team-up is locked for its lockout by either tag that took part in it: the touch's and the mark's
        static bool Locked(Dictionary<string, float> locks, TeamUp teamUp, uint tagA, uint tagB)
        {
            float now = Time.time;
            // Keys join the id, the side and the tag, for example TeamUp.IceDragon|a42. A tag of 0
            // never locks, and a team-up is refused while either of its tags is locked.
            return (tagA != 0 && locks.TryGetValue(teamUp.id + "|a" + tagA, out var a) && now < a)
                || (tagB != 0 && locks.TryGetValue(teamUp.id + "|b" + tagB, out var b) && now < b);
        }
        static void Lock(Dictionary<string, float> locks, TeamUp teamUp, uint tagA, uint tagB)
        {
            // A ForestFire at time 100, with its lockout of 8, locks both tags until 108.
            float until = Time.time + teamUp.lockout;
            if (tagA != 0) locks[teamUp.id + "|a" + tagA] = until;
            if (tagB != 0) locks[teamUp.id + "|b" + tagB] = until;
            if (locks.Count > 200)                 //once there are many, the expired ones go
            {
                float now = Time.time;
                // Keys are gathered first because a Dictionary cannot be changed while it is being
                // enumerated. The locks just set lie in the future, so they survive.
                var expired = new List<string>();
                foreach (var pair in locks) if (pair.Value <= now) expired.Add(pair.Key);
                foreach (var key in expired) locks.Remove(key);
            }
        }

        //fires the reaction (client: asks the server, the effect arrives back) or approves it (server)
        public static bool Fire(string id, CharacterBody a, CharacterBody b, Vector3 point, uint tagA = 0, uint tagB = 0, float value = 0)
        {
            var teamUp = Of(id);
            // Fire repeats the character, bond and lock checks locally before anything is sent.
            if (teamUp == null || !Run.instance || !Active || Allavo.CharacterOf(a) != teamUp.a || Allavo.CharacterOf(b) != teamUp.b || !Allavo.AreBonded(a, b) || Locked(clientLocks, teamUp, tagA, tagB)) return false;
            // Locking before the request stops repeated touches on this machine from sending more
            // requests while the answer is on its way.
            Lock(clientLocks, teamUp, tagA, tagB);
            // A host approves directly. A client sends a request and returns true before the
            // server has decided.
            if (NetworkServer.active) return Approve(teamUp, a, b, point, tagA, tagB, value);
            new ReactMessage(id, AllavoNet.IdOf(a), AllavoNet.IdOf(b), point, tagA, tagB, value).Send(NetworkDestination.Server);
            return true;
        }

        internal static bool Approve(TeamUp teamUp, CharacterBody a, CharacterBody b, Vector3 point, uint tagA, uint tagB, float value)
        {
            // The server runs every check again against its own locks, since two clients may ask
            // for the same tags and only the first gets through.
            if (!NetworkServer.active || teamUp == null || !Active || Allavo.CharacterOf(a) != teamUp.a || Allavo.CharacterOf(b) != teamUp.b || !Allavo.AreBonded(a, b) || Locked(serverLocks, teamUp, tagA, tagB)) return false;
            Lock(serverLocks, teamUp, tagA, tagB);
            DravaRio.Log.Info($"[TeamUp] {teamUp.id}: {a.GetUserName()} ({teamUp.a}) and {b.GetUserName()} ({teamUp.b}) at {point}");
            // Approve runs no effect itself; handlers run only when this broadcast arrives.
            new ReactedMessage(teamUp.id, AllavoNet.IdOf(a), AllavoNet.IdOf(b), point, tagA, tagB, value).Send(NetworkDestination.Clients);
            return true;
        }

        //handlers run on every machine (the one who made it, and the rest)
        public static void On(string id, Action<Reaction> handler) => handlers[id] = (Action<Reaction>)Delegate.Combine(handlers.TryGetValue(id, out var old) ? old : null, handler);
        internal static void Happened(Reaction reaction)
        {
            var teamUp = Of(reaction.id);
            if (teamUp == null) return;
            // Locking here brings every machine's clientLocks in line with the reaction, including
            // machines that never sent a request.
            Lock(clientLocks, teamUp, reaction.tagA, reaction.tagB);
            // Each handler runs separately with its error caught, so one failing handler stops
            // neither the others nor the display update.
            if (handlers.TryGetValue(reaction.id, out var handler) && handler != null)
                foreach (Action<Reaction> h in handler.GetInvocationList())
                    try { h(reaction); } catch (Exception e) { DravaRio.Log.Error($"team-up {reaction.id}: {e}"); }
            AllavoTeamUpHud.Reacted(teamUp, reaction);
        }

        //the tags the marks carry: a random number, never 0
        public static uint NewTag()
        {
            // Random.Range with int bounds excludes the upper one, so tags run from 1 to
            // int.MaxValue − 1 and 0, the no-tag value, never comes out.
            uint tag; do { tag = (uint)UnityEngine.Random.Range(1, int.MaxValue); } while (tag == 0); return tag;
        }

        //-- the thing behind a tag -------------------------------------------------------------------------------------------------------
        //the GameObject a tag stands for, kept until it is destroyed or the run ends
        static readonly Dictionary<uint, GameObject> kept = new Dictionary<uint, GameObject>();
        /// <summary>
        /// A tag of 0 or a missing object is ignored. Keeping a tag again points it to the new
        /// object.
        /// </summary>
        public static void Keep(uint tag, GameObject thing)
        {
            if (tag == 0 || !thing) return;
            if (kept.Count > 64)                           //once there are many, the destroyed ones go
            {
                var dead = new List<uint>(); foreach (var pair in kept) if (!pair.Value) dead.Add(pair.Key);
                foreach (var key in dead) kept.Remove(key);
            }
            kept[tag] = thing;
        }
        /// <summary>
        /// Returns null for tag 0, for an unknown tag, or for an object that has since been
        /// destroyed.
        /// </summary>
        public static GameObject Kept(uint tag) => tag != 0 && kept.TryGetValue(tag, out var thing) && thing ? thing : null;

        internal static void Init()
        {
            // Both message types are registered on every machine, because each side must know them
            // to read what the other sends.
            NetworkingAPI.RegisterMessageType<ReactMessage>();
            NetworkingAPI.RegisterMessageType<ReactedMessage>();
            //a run's marks, locks and kept things end with it
            Run.onRunDestroyGlobal += _ => { marks.Clear(); clientLocks.Clear(); serverLocks.Clear(); kept.Clear(); };
        }
    }

    //--- the messages ----------------------------------------------------------------------------------------------------------------
    internal class ReactMessage : INetMessage, ISerializableObject
    {
        /// <summary>
        /// Serialize and Deserialize must write and read the same fields in the same order and
        /// types.
        /// </summary>
        private string id; private NetworkInstanceId a, b; private Vector3 point; private uint tagA, tagB; private float value;
        /// <summary>
        /// The empty constructor lets the networking library create the message before calling
        /// Deserialize.
        /// </summary>
        public ReactMessage() { }
        public ReactMessage(string id, NetworkInstanceId a, NetworkInstanceId b, Vector3 point, uint tagA, uint tagB, float value) { this.id = id; this.a = a; this.b = b; this.point = point; this.tagA = tagA; this.tagB = tagB; this.value = value; }
        public void Serialize(NetworkWriter writer) { writer.Write(id); writer.Write(a); writer.Write(b); writer.Write(point); writer.Write(tagA); writer.Write(tagB); writer.Write(value); }
        public void Deserialize(NetworkReader reader) { id = reader.ReadString(); a = reader.ReadNetworkId(); b = reader.ReadNetworkId(); point = reader.ReadVector3(); tagA = reader.ReadUInt32(); tagB = reader.ReadUInt32(); value = reader.ReadSingle(); }
        /// <summary>
        /// Ignored unless received on the server. Both bodies are found again from their network
        /// ids before approval.
        /// </summary>
        public void OnReceived() { if (NetworkServer.active) AllavoReactions.Approve(AllavoReactions.Of(id), AllavoNet.FindBody(a), AllavoNet.FindBody(b), point, tagA, tagB, value); }
    }
    internal class ReactedMessage : INetMessage, ISerializableObject
    {
        private string id; private NetworkInstanceId a, b; private Vector3 point; private uint tagA, tagB; private float value;
        public ReactedMessage() { }
        public ReactedMessage(string id, NetworkInstanceId a, NetworkInstanceId b, Vector3 point, uint tagA, uint tagB, float value) { this.id = id; this.a = a; this.b = b; this.point = point; this.tagA = tagA; this.tagB = tagB; this.value = value; }
        public void Serialize(NetworkWriter writer) { writer.Write(id); writer.Write(a); writer.Write(b); writer.Write(point); writer.Write(tagA); writer.Write(tagB); writer.Write(value); }
        public void Deserialize(NetworkReader reader) { id = reader.ReadString(); a = reader.ReadNetworkId(); b = reader.ReadNetworkId(); point = reader.ReadVector3(); tagA = reader.ReadUInt32(); tagB = reader.ReadUInt32(); value = reader.ReadSingle(); }
        /// <summary>
        /// Runs on each receiving machine, turning the ids back into bodies before Happened locks
        /// and runs the handlers.
        /// </summary>
        public void OnReceived() => AllavoReactions.Happened(new AllavoReactions.Reaction { id = id, a = AllavoNet.FindBody(a), b = AllavoNet.FindBody(b), point = point, tagA = tagA, tagB = tagB, value = value });
    }
}
