using RoR2;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    // Allavo (bonds): which people belong to which character, who their partners
    // are, and the combos, signals, checks and places the characters share.
    public static class Allavo
    {
        public const float bodyScale = 1.17f;

        // ----------------------------------------------------------------
        // Who is in which group.
        // ----------------------------------------------------------------
        //
        // The body names the people this mod adds.
        public const string NarutoShippuden = "NarutoShippudenBody";
        public const string NarutoSage = "NarutoSageBody";
        public const string SasukeShippuden = "SasukeShippudenBody";
        public const string SasukeMangekyou = "SasukeMangekyouBody";
        public const string Minato = "MinatoBody";
        public const string NarutoSixPaths = "NarutoSixPathsBody";
        public const string SasukeRinnegan = "SasukeRinneganBody";
        public const string Haku = "HakuBody";
        public const string Zabuza = "ZabuzaBody";

        public static readonly string[] characters = new string[]
        {
            NarutoShippuden, NarutoSage, SasukeShippuden, SasukeMangekyou, Minato,
            NarutoSixPaths, SasukeRinnegan, Haku, Zabuza
        };

        public static readonly string[] released = new string[]
        {
            NarutoShippuden, NarutoSage, SasukeShippuden, SasukeMangekyou, Minato,
            NarutoSixPaths, SasukeRinnegan, Haku, Zabuza
        };

        private static readonly Dictionary<BodyIndex, string> characterOf = new Dictionary<BodyIndex, string>();

        // A character registers what "busy" means for it, and the little effect
        // its charge shows.
        private static readonly Dictionary<string, Member> members = new Dictionary<string, Member>();

        // Each combo's part per character, keyed "combo|character".
        private static readonly Dictionary<string, Type> parts = new Dictionary<string, Type>();

        // AnyPair's answers, good for one physics step.
        private static readonly Dictionary<(string, string), (float, bool)> pairsNow
            = new Dictionary<(string, string), (float, bool)>();

        private static readonly Dictionary<string, Action<Signal>> listeners = new Dictionary<string, Action<Signal>>();
        private static readonly Dictionary<string, Func<CharacterBody, bool>> checks = new Dictionary<string, Func<CharacterBody, bool>>();
        private static readonly Dictionary<string, Func<CharacterBody, List<Vector3>>> places = new Dictionary<string, Func<CharacterBody, List<Vector3>>>();
        private static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();

        // Named anchors on a allavo's objects, so another mod wanting to attach
        // to one finds a name rather than reaching through a field. Per instance.
        private static readonly Dictionary<(GameObject, string), Transform> anchors
            = new Dictionary<(GameObject, string), Transform>();

        private class Member
        {
            public Func<CharacterBody, bool> busy;
            public GameObject chargeEffect;
        }

        /// <summary>
        /// A signal somebody can raise and a Allavo part can listen for: who it
        /// came from, who else it hit, where, and how much.
        /// </summary>
        public struct Signal
        {
            /// <summary>Who raised it.</summary>
            public CharacterBody source;
            /// <summary>Who reached it, when another reaches.</summary>
            public CharacterBody other;
            /// <summary>Where it's centred.</summary>
            public Vector3 point;
            /// <summary>How much, where a number means anything.</summary>
            public float value;
        }

        internal static void Init()
        {
            RoR2Application.onLoad += OnLoad;
        }

        private static void OnLoad()
        {
            characterOf.Clear();
            foreach (var character in characters)
            {
                var index = BodyCatalog.FindBodyIndex(character);
                if (index != BodyIndex.None) { characterOf[index] = character; }
            }
            foreach (var part in parts.Values)
            {
                if (EntityStateCatalog.GetStateIndex(part) == EntityStateIndex.Invalid)
                {
                    Log.Error(part.FullName + " isn't in its mod's content pack: no other machine will see it");
                }
            }
        }

        public static string CharacterOf(CharacterBody body)
            => body && characterOf.TryGetValue(body.bodyIndex, out var character) ? character : null;

        public static bool Is(CharacterBody body, string character)
            => character != null && CharacterOf(body) == character;

        // A person is a player, or a test ally standing in for one.
        public static bool IsPerson(CharacterMaster master)
            => master && (master.playerCharacterMasterController || master.GetComponent<AllavoTestAlly>());

        private static bool Alive(CharacterBody body)
            => body && body.healthComponent && body.healthComponent.alive;

        // The living people of another character than body's, optionally only
        // those of the given character.
        public static List<CharacterBody> Partners(CharacterBody body, string character = null)
        {
            var partners = new List<CharacterBody>();
            var own = CharacterOf(body);
            if (own == null || !IsPerson(body.master) || !Alive(body)) { return partners; }
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                if (master == body.master || !IsPerson(master)) { continue; }
                var other = master.GetBody();
                var theirs = CharacterOf(other);
                if (theirs == null || theirs == own || !Alive(other)) { continue; }
                if (character == null || theirs == character) { partners.Add(other); }
            }
            return partners;
        }

        public static bool ArePartners(CharacterBody a, CharacterBody b)
        {
            if (!a || !b || a == b || a.master == b.master) { return false; }
            var first = CharacterOf(a);
            var second = CharacterOf(b);
            return first != null && second != null && first != second
                && IsPerson(a.master) && IsPerson(b.master) && Alive(a) && Alive(b);
        }

        public static bool AnyPair(string first, string second)
        {
            var now = Time.fixedTime;
            if (pairsNow.TryGetValue((first, second), out var cached) && cached.Item1 == now) { return cached.Item2; }
            var any = false;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                var body = master ? master.GetBody() : null;
                if (Is(body, first) && Partners(body, second).Count > 0) { any = true; break; }
            }
            pairsNow[(first, second)] = (now, any);
            return any;
        }

        public static void RegisterCharacter(string character, Func<CharacterBody, bool> busy, GameObject chargeEffect)
            => members[character] = new Member { busy = busy, chargeEffect = chargeEffect };

        public static void RegisterPart<T>(string combo, string character) where T : AllavoPart, new()
            => parts[combo + "|" + character] = typeof(T);

        internal static bool Registered(string character)
            => character != null && members.ContainsKey(character);

        // Someone whose character isn't registered counts as busy.
        internal static bool Busy(CharacterBody body)
        {
            var character = CharacterOf(body);
            return character == null || !members.TryGetValue(character, out var member)
                || (member.busy != null && member.busy(body));
        }

        public static bool Transformed(CharacterBody body)
        {
            var character = CharacterOf(body);
            return character != null && members.TryGetValue(character, out var member)
                && member.busy != null && member.busy(body);
        }

        internal static GameObject ChargeEffect(CharacterBody body)
        {
            var character = CharacterOf(body);
            return character != null && members.TryGetValue(character, out var member) ? member.chargeEffect : null;
        }

        internal static bool HasParts(AllavoCombo combo)
            => combo != null && parts.ContainsKey(combo.id + "|" + combo.a) && parts.ContainsKey(combo.id + "|" + combo.b);

        internal static AllavoPart CreatePart(AllavoCombo combo, string character)
            => parts.TryGetValue(combo.id + "|" + character, out var type) ? (AllavoPart)Activator.CreateInstance(type) : null;

        public static void On(string signal, Action<Signal> listener)
        {
            listeners.TryGetValue(signal, out var existing);
            listeners[signal] = existing + listener;
        }

        // On the server only; a listener that throws doesn't stop the others.
        public static void Raise(string signal, Signal data)
        {
            if (!NetworkServer.active || !listeners.TryGetValue(signal, out var all) || all == null) { return; }
            foreach (Action<Signal> listener in all.GetInvocationList())
            {
                try { listener(data); }
                catch (Exception e) { Log.Error($"signal {signal}: {e}"); }
            }
        }

        public static void Raise(string signal, CharacterBody source, Vector3 point = default)
            => Raise(signal, new Signal { source = source, point = point });

        // A check is a part's fact: the one a combo recognises a person by where
        // the body alone can't say.
        public static void RegisterCheck(string check, Func<CharacterBody, bool> answer) => checks[check] = answer;

        public static bool Check(string check, CharacterBody body)
            => body && checks.TryGetValue(check, out var answer) && answer != null && answer(body);

        // Places: a mod asking where things are says which things, through names,
        // instead of walking the lists itself.
        public static void RegisterPlaces(string name, Func<CharacterBody, List<Vector3>> where)
            => places[name] = where;

        public static List<Vector3> Places(string name, CharacterBody body)
            => body && places.TryGetValue(name, out var where) && where != null
                ? (where(body) ?? new List<Vector3>()) : new List<Vector3>();

        // A timer that is dropped when the stage changes before it runs out.
        public static void Later(float seconds, Action action)
        {
            if (action == null || !AllavoPlugin.instance) { return; }
            AllavoPlugin.instance.StartCoroutine(After(seconds, action, Stage.instance));
        }

        static IEnumerator After(float seconds, Action action, Stage stage)
        {
            yield return new WaitForSeconds(seconds);
            if (Stage.instance != stage) { yield break; }
            try { action(); }
            catch (Exception e) { Log.Error($"later: {e}"); }
        }

        public static void Share(string name, GameObject thing)
            { if (thing) { shared[name] = thing; } }

        public static GameObject Shared(string name)
            => shared.TryGetValue(name, out var thing) ? thing : null;

        public static void Publish(GameObject owner, string name, Transform thing)
            { if (owner) { anchors[(owner, name)] = thing; } }

        public static Transform Anchor(GameObject owner, string name)
        {
            if (!owner || !anchors.TryGetValue((owner, name), out var thing)) { return null; }
            if (!thing) { anchors.Remove((owner, name)); }
            return thing;
        }

        /// <summary>Where a ray from above point lands on the ground: a point lifted
        ///         above and dropped below, or the point itself when nothing is hit.</summary>
        public static Vector3 Ground(Vector3 point, float above = 3f, float below = 12f)
            => Physics.Raycast(point + Vector3.up * above, Vector3.down,
                out var floor, above + below, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? floor.point : point;

        /// <summary>A direction's level part, normalised; the fallback's when the
        ///         direction is vertical, and forward when both are.</summary>
        public static Vector3 Level(Vector3 direction, Vector3 fallback)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude > 1e-4f) { return direction.normalized; }
            fallback.y = 0f;
            return fallback.sqrMagnitude > 1e-4f ? fallback.normalized : Vector3.forward;
        }
    }
}
