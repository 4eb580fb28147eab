/*
 * Maps this mod's characters to body indexes and prefabs taken only from content packs whose
 * identifier starts with the mod's pack prefix, so a same-named body from another mod is never
 * taken for one of ours. EnsureOwn builds the map lazily once BodyCatalog has bodies, and OnLoad
 * rebuilds it after the game finishes loading; every lookup calls EnsureOwn first. Kits register
 * busy tests, charge effects, combo parts, checks, sources, counts and places in static
 * dictionaries keyed by name, and other kits query them by that name. Most queries and all signals
 * give nothing while pairHalves is false, and signals fire only on the server.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.ContentManagement;
using EntityStates;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    //  The mod's characters, told by their own prefabs rather than by BodyCatalog's names, and
    //  the shared helpers their kits meet through.
    public static class Allavo
    {
        public const float bodyScale = 1.17f;

        public const string NarutoShippuden = "NarutoShippudenBody";
        public const string NarutoSage = "NarutoSageBody";
        public const string SasukeShippuden = "SasukeShippudenBody";
        public const string SasukeMangekyou = "SasukeMangekyouBody";
        public const string Minato = "MinatoBody";
        public const string NarutoSixPaths = "NarutoSixPathsBody";
        public const string SasukeRinnegan = "SasukeRinneganBody";
        public const string Haku = "HakuBody";
        public const string Zabuza = "ZabuzaBody";
        public const string Kabuto = "KabutoBody";
        public const string Madara = "MadaraBody";
        public const string Hashirama = "HashiramaBody";

        /// <summary>
        /// Ids are body names with the own prefix removed; BuildOwn keeps only pack prefabs whose
        /// id is in this list, and OnLoad looks each of these names up in BodyCatalog.
        /// </summary>
        public static readonly string[] characters =
        {
            NarutoShippuden, NarutoSage, SasukeShippuden, SasukeMangekyou, Minato, NarutoSixPaths,
            SasukeRinnegan, Haku, Zabuza, Kabuto, Madara, Hashirama
        };

        public static readonly string[] released =
        {
            NarutoShippuden, NarutoSage, SasukeShippuden, SasukeMangekyou, Minato, NarutoSixPaths,
            SasukeRinnegan, Haku, Zabuza, Kabuto, Madara, Hashirama
        };

        //  The prefix our body names carry, and the one our content packs' identifiers begin with.
        public const string OwnNamePrefix = "Quanenia";
        /// <summary>
        /// The trailing dot makes the match stop at a segment boundary, so an identifier that
        /// merely begins with the same word doesn't count as ours.
        /// </summary>
        private const string OwnPackPrefix = "com.Quanenia.";

        //  Each body index's character, built from our own prefabs.
        private static readonly Dictionary<BodyIndex, string> characterOf = new Dictionary<BodyIndex, string>();

        //  Our own prefabs of our own bodies, taken from our own content pack. By pack, not by
        //  name.
        private static readonly Dictionary<GameObject, string> ownPrefabs = new Dictionary<GameObject, string>();

        /// <summary>
        /// Set by BuildOwn even when it finds nothing, so EnsureOwn builds at most once before
        /// OnLoad forces a rebuild.
        /// </summary>
        private static bool ownBuilt;

        //  A body name without our prefix: the character's id.
        public static string IdOf(string bodyName)
        {
            // Example: "QuaneniaMinatoBody" gives "MinatoBody"; a null name, or one without the
            // exact case-sensitive prefix, comes back unchanged, so a bare id can be passed in
            // too.
            if (bodyName == null || !bodyName.StartsWith(OwnNamePrefix, StringComparison.Ordinal))
            {
                return bodyName;
            }
            return bodyName.Substring(OwnNamePrefix.Length);
        }

        //  Whether pair effects are on at all.
        public static bool pairHalves = false;

        //  AnyPair's answers, kept for the fixed tick they were asked in.
        private static readonly Dictionary<ValueTuple<string, string>, ValueTuple<float, bool>> pairsNow =
            new Dictionary<ValueTuple<string, string>, ValueTuple<float, bool>>();

        //  Signal listeners, by the signal's name.
        private static readonly Dictionary<string, Action<Signal>> listeners = new Dictionary<string, Action<Signal>>();

        /// <summary>
        /// Everything a listener is given; which fields are filled is up to whoever raises the
        /// signal.
        /// </summary>
        public struct Signal
        {
            public CharacterBody source;
            public CharacterBody other;
            public Vector3 point;
            public float value;
        }

        //  Per character: what its kit means by busy, and the effect it shows charged.
        private class Member
        {
            public Func<CharacterBody, bool> busy;
            public GameObject chargeEffect;
        }
        /// <summary>
        /// Keyed by character id; RegisterCharacter replaces any earlier entry for the same id.
        /// </summary>
        private static readonly Dictionary<string, Member> members = new Dictionary<string, Member>();

        //  "combo|character" to the part each character plays its half with.
        private static readonly Dictionary<string, System.Type> parts = new Dictionary<string, Type>();

        //  Named yes/no answers about a body.
        private static readonly Dictionary<string, Func<CharacterBody, bool>> checks =
            new Dictionary<string, Func<CharacterBody, bool>>();

        //  Named objects a body is tied to.
        private static readonly Dictionary<string, Func<CharacterBody, GameObject>> sources =
            new Dictionary<string, Func<CharacterBody, GameObject>>();

        //  Named counts about a body.
        private static readonly Dictionary<string, Func<CharacterBody, int>> counts =
            new Dictionary<string, Func<CharacterBody, int>>();

        //  Named lists of positions about a body.
        private static readonly Dictionary<string, Func<CharacterBody, List<Vector3>>> places =
            new Dictionary<string, Func<CharacterBody, List<Vector3>>>();

        //  Objects shared by name across arenas.
        private static readonly Dictionary<string, GameObject> shared = new Dictionary<string, GameObject>();

        //  Transforms published per owner, by name.
        private static readonly Dictionary<ValueTuple<GameObject, string>, Transform> anchors =
            new Dictionary<ValueTuple<GameObject, string>, Transform>();

        /// <summary>
        /// Hooks OnLoad to run once the game's catalogs are loaded, then initialises
        /// AllavoProfiles.
        /// </summary>
        internal static void Init()
        {
            RoR2Application.onLoad += OnLoad;
            AllavoProfiles.Init();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a rebuild while a caller enumerates it would
        /// change it under that caller.
        /// </summary>
        internal static IEnumerable<KeyValuePair<GameObject, string>> OwnBodies()
        {
            EnsureOwn();
            return ownPrefabs;
        }

        //  Once the catalogs are up: tell which of our names another mod also uses, and which
        //  parts were left out of a content pack.
        private static void OnLoad()
        {
            BuildOwn();
            foreach (string character in characters)
            {
                // An index the plain name resolves to that BuildOwn didn't map from our packs
                // belongs to another mod's body, and is only logged, never claimed.
                BodyIndex index = BodyCatalog.FindBodyIndex(character);
                if (index != BodyIndex.None && !characterOf.ContainsKey(index))
                {
                    Log.Warning("Allavo: a body called " + character + " isn't one of ours (another mod's): it's left alone");
                }
            }
            foreach (Type part in parts.Values)
            {
                // A part type that EntityStateCatalog has no index for can't be sent over the
                // network as a state, so every registered part is checked here once.
                if (EntityStateCatalog.GetStateIndex(part) == EntityStateIndex.Invalid)
                {
                    Log.Error(part.FullName + " isn't in its mod's content pack: no other machine will see it");
                }
            }
        }

        private static void EnsureOwn()
        {
            // Before BodyCatalog holds any bodies there are no body indexes to record, so the
            // build waits and lookups answer null until then.
            if (!ownBuilt && BodyCatalog.bodyCount > 0) BuildOwn();
        }

        private static void BuildOwn()
        {
            // Both maps are cleared first so the rebuild from OnLoad replaces whatever an earlier
            // lazy build recorded.
            characterOf.Clear();
            ownPrefabs.Clear();
            ownBuilt = true;
            foreach (ReadOnlyContentPack pack in ContentManager.allLoadedContentPacks)
            {
                if (pack.identifier == null || !pack.identifier.StartsWith(OwnPackPrefix, StringComparison.Ordinal)) continue;
                foreach (GameObject prefab in pack.bodyPrefabs)
                {
                    // Prefabs without a CharacterBody, and names whose id isn't in characters, are
                    // skipped.
                    CharacterBody body = prefab ? prefab.GetComponent<CharacterBody>() : null;
                    string character = body ? IdOf(prefab.name) : null;
                    if (character == null || Array.IndexOf(characters, character) < 0) continue;
                    ownPrefabs[prefab] = character;
                    // A prefab whose body index isn't assigned yet is still kept by prefab, but
                    // can't be found by body index until the next build.
                    if (body.bodyIndex != BodyIndex.None) characterOf[body.bodyIndex] = character;
                }
            }
        }

        public static string CharacterOf(CharacterBody body)
        {
            EnsureOwn();
            // Null for a missing body or for any body index BuildOwn didn't take from our packs.
            return body && characterOf.TryGetValue(body.bodyIndex, out string character) ? character : null;
        }

        public static string NameOf(BodyIndex index)
        {
            EnsureOwn();
            return characterOf.TryGetValue(index, out string character) ? character : null;
        }

        public static string NameOf(GameObject bodyPrefab)
        {
            EnsureOwn();
            return bodyPrefab && ownPrefabs.TryGetValue(bodyPrefab, out string character) ? character : null;
        }

        //  A prefab named like one of ours that isn't from our own pack.
        public static bool IsImpostor(GameObject bodyPrefab)
        {
            EnsureOwn();
            // Example: a prefab named "QuaneniaHakuBody" from another mod's pack has the id
            // "HakuBody", which is in characters, but it isn't in ownPrefabs, so this is true; an
            // unrelated name gives false.
            return bodyPrefab && Array.IndexOf(characters, IdOf(bodyPrefab.name)) >= 0 && !ownPrefabs.ContainsKey(bodyPrefab);
        }

        public static GameObject OwnBodyPrefab(string character)
        {
            EnsureOwn();
            if (character == null) return null;
            // Accepts either a prefixed body name or a bare id; a linear scan over our prefabs
            // returns the first live match.
            character = IdOf(character);
            foreach (KeyValuePair<GameObject, string> own in ownPrefabs)
            {
                if (own.Key && own.Value == character) return own.Key;
            }
            return null;
        }

        //  The master that goes with our own body prefab, only if it really spawns that body.
        public static GameObject OwnMasterPrefab(string character)
        {
            GameObject bodyPrefab = OwnBodyPrefab(character);
            if (!bodyPrefab) return null;
            // Example: "QuaneniaMinatoBody" becomes "QuaneniaMinatoMonsterMaster"; Replace swaps
            // every occurrence of "Body" in the name.
            GameObject masterPrefab = MasterCatalog.FindMasterPrefab(bodyPrefab.name.Replace("Body", "MonsterMaster"));
            CharacterMaster master = masterPrefab ? masterPrefab.GetComponent<CharacterMaster>() : null;
            // A master found by that name is refused unless its bodyPrefab is this very prefab.
            if (!master || master.bodyPrefab != bodyPrefab) return null;
            return masterPrefab;
        }

        //  Signals are raised on the server only, and only while pair effects are on.
        public static void On(string signal, Action<Signal> listener)
        {
            // Delegate.Combine with a null first argument returns the listener itself; listeners
            // add up per name, and adding the same listener twice makes it run twice.
            listeners[signal] = (Action<Signal>)Delegate.Combine(listeners.TryGetValue(signal, out Action<Signal> all) ? all : null, listener);
        }

        public static void Raise(string signal, Signal data)
        {
            // On clients, while pair effects are off, or with nobody listening, the signal is
            // simply lost, not queued.
            if (!pairHalves || !NetworkServer.active
                || !listeners.TryGetValue(signal, out Action<Signal> all) || all == null) return;
            // Listeners run in the order they were added.
            foreach (Action<Signal> listener in all.GetInvocationList())
            {
                // A listener that throws must not cut off the rest.
                try
                {
                    listener(data);
                }
                catch (Exception e)
                {
                    Log.Error($"signal {signal}: {e}");
                }
            }
        }

        public static void Raise(string signal, CharacterBody source, Vector3 point = default)
        {
            // Leaves other null and value at zero.
            Raise(signal, new Signal { source = source, point = point });
        }

        //  Whether a body is one of ours and plays the given character.
        public static bool Is(CharacterBody body, string character)
        {
            // A null character never matches, even for a body that isn't ours, whose CharacterOf
            // is null as well.
            return character != null && CharacterOf(body) == character;
        }

        public static bool IsPerson(CharacterMaster master)
        {
            // A person is a master with a player controller or one carrying AllavoTestAlly; other
            // AI masters never count.
            return (master && (master.playerCharacterMasterController || master.GetComponent<AllavoTestAlly>()));
        }

        private static bool Alive(CharacterBody body)
        {
            // Checks that the body and its HealthComponent exist before reading alive.
            return body && body.healthComponent && body.healthComponent.alive;
        }

        //  The living bodies of other people playing another of our characters, optionally only
        //  the given one; none while pair effects are off.
        public static List<CharacterBody> Partners(CharacterBody body, string character = null)
        {
            // A new empty list each time, so callers may modify the result.
            if (!pairHalves) return new List<CharacterBody>();
            return Bonded(body, character);
        }

        /// <summary>
        /// Partners' search without the pairHalves gate. The asking body must itself be ours, a
        /// person and alive, or the list is empty; another person's living body counts if it plays
        /// a different character of ours, and only the named one when a character is given. Two
        /// people on the same character never bond.
        /// </summary>
        public static List<CharacterBody> Bonded(CharacterBody body, string character = null)
        {
            List<CharacterBody> found = new List<CharacterBody>();
            string ours = CharacterOf(body);
            if (ours == null) return found;
            if (!IsPerson(body.master) || !Alive(body)) return found;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                if (master == body.master) continue;
                if (!IsPerson(master)) continue;
                CharacterBody other = master.GetBody();
                string theirs = CharacterOf(other);
                if (theirs == null || theirs == ours || !Alive(other)) continue;
                if (character == null || theirs == character) found.Add(other);
            }
            return found;
        }

        //  Two bodies a pair brings together: living, each of a different person, and each
        //  playing a different character this mod keeps.
        public static bool ArePartners(CharacterBody a, CharacterBody b)
        {
            return pairHalves && AreBonded(a, b);
        }

        public static bool AreBonded(CharacterBody a, CharacterBody b)
        {
            // Also rejects a body compared with itself and two bodies under the same master.
            if (!a || !b || a == b || a.master == b.master) return false;
            string first = CharacterOf(a);
            string second = CharacterOf(b);
            return first != null && second != null && first != second
                && IsPerson(a.master) && IsPerson(b.master) && Alive(a) && Alive(b);
        }

        /// <summary>
        /// True when some body playing first has a partner playing second. The cache key is the
        /// ordered pair, so (A, B) and (B, A) are stored and searched separately.
        /// </summary>
        public static bool AnyPair(string first, string second)
        {
            if (!pairHalves) return false;
            // Time.fixedTime stays the same for every call within one fixed step, which is what
            // lets a saved answer be reused.
            float now = Time.fixedTime;
            //  One lobby pass answers this for the whole tick.
            if (pairsNow.TryGetValue(new ValueTuple<string, string>(first, second), out ValueTuple<float, bool> saved)
                && saved.Item1 == now) return saved.Item2;
            bool bonded = false;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                CharacterBody body = master ? master.GetBody() : null;
                if (!Is(body, first)) continue;
                if (Partners(body, second).Count > 0) { bonded = true; break; }
            }
            // Overwrites the previous tick's answer for this pair, so the cache holds one entry
            // for each pair ever asked.
            pairsNow[new ValueTuple<string, string>(first, second)] = new ValueTuple<float, bool>(now, bonded);
            return bonded;
        }

        public static void RegisterCharacter(string character, Func<CharacterBody, bool> busy, GameObject chargeEffect)
        {
            // A null busy makes both Busy and Transformed answer false for this character.
            members[character] = new Member { busy = busy, chargeEffect = chargeEffect };
        }

        public static void RegisterPart<T>(string combo, string character) where T : AllavoPart, new()
        {
            // The new() constraint guarantees the parameterless constructor CreatePart needs;
            // registering again under the same combo and character replaces the type.
            parts[combo + "|" + character] = typeof(T);
        }

        internal static bool Registered(string character)
        {
            return character != null && members.ContainsKey(character);
        }

        //  A body that isn't a registered character of ours counts as busy.
        internal static bool Busy(CharacterBody body)
        {
            string character = CharacterOf(body);
            // Example: a body not of ours, or of an unregistered character, gives true here, while
            // Transformed gives false for that same body.
            if (character == null || !members.TryGetValue(character, out Member member)) return true;
            return member.busy != null && member.busy(body);
        }

        public static bool Transformed(CharacterBody body)
        {
            string character = CharacterOf(body);
            if (character == null || !members.TryGetValue(character, out Member member)) return false;
            return member.busy != null && member.busy(body);
        }

        internal static GameObject ChargeEffect(CharacterBody body)
        {
            string character = CharacterOf(body);
            return character != null && members.TryGetValue(character, out Member member) ? member.chargeEffect : null;
        }

        internal static bool HasParts(AllavoCombo combo)
        {
            // Needs a part for both halves, keyed "id|a" and "id|b"; a combo with only one half
            // registered has no parts.
            return combo != null && parts.ContainsKey(combo.id + "|" + combo.a) && parts.ContainsKey(combo.id + "|" + combo.b);
        }

        internal static AllavoPart CreatePart(AllavoCombo combo, string character)
        {
            if (!parts.TryGetValue(combo.id + "|" + character, out Type type)) return null;
            // Each call makes a fresh instance, so parts never share state between uses.
            return (AllavoPart)Activator.CreateInstance(type);
        }

        public static void RegisterCheck(string check, Func<CharacterBody, bool> answer)
        {
            checks[check] = answer;
        }

        //  Answered only while pair effects are on.
        public static bool Check(string check, CharacterBody body)
        {
            // A missing or null answer gives false instead of throwing.
            return pairHalves && body && checks.TryGetValue(check, out Func<CharacterBody, bool> answer) && answer != null && answer(body);
        }

        //  Answered whether pair effects are on or not.
        public static bool Holds(string check, CharacterBody body)
        {
            return body && checks.TryGetValue(check, out Func<CharacterBody, bool> answer) && answer != null && answer(body);
        }

        public static void RegisterSource(string check, Func<CharacterBody, GameObject> sourceOf)
        {
            sources[check] = sourceOf;
        }

        /// <summary>
        /// Not gated by pairHalves; null when the body or the named source is missing.
        /// </summary>
        public static GameObject SourceOf(string check, CharacterBody body)
        {
            if (!body || !sources.TryGetValue(check, out Func<CharacterBody, GameObject> sourceOf) || sourceOf == null) return null;
            return sourceOf(body);
        }

        public static void RegisterCount(string count, Func<CharacterBody, int> answer)
        {
            counts[count] = answer;
        }

        public static int Count(string count, CharacterBody body)
        {
            // Zero covers every failure: effects off, no body, or no counter under that name.
            if (!pairHalves || !body || !counts.TryGetValue(count, out Func<CharacterBody, int> answer) || answer == null) return 0;
            return answer(body);
        }

        //  Runs an action after a delay on the plugin, dropped if the stage changes meanwhile.
        public static void Later(float seconds, Action action)
        {
            // With no plugin instance to host the coroutine, the action is dropped at once and
            // never runs.
            if (action == null || !AllavoPlugin.instance) return;
            // Stage.instance is captured now, so After can tell whether the stage changed during
            // the wait.
            AllavoPlugin.instance.StartCoroutine(After(seconds, action, Stage.instance));
        }
        private static IEnumerator After(float seconds, Action action, Stage stage)
        {
            // WaitForSeconds follows scaled game time, so slowing or pausing time stretches the
            // delay.
            yield return new WaitForSeconds(seconds);
            if (Stage.instance != stage) yield break;
            try
            {
                // An exception is logged instead of thrown, since no caller is left to catch it.
                action();
            }
            catch (Exception e)
            {
                Log.Error($"later: {e}");
            }
        }

        //  Named positions a body's kit asks about; none while pair effects are off.
        public static void RegisterPlaces(string name, Func<CharacterBody, List<Vector3>> where)
        {
            places[name] = where;
        }
        public static List<Vector3> Places(string name, CharacterBody body)
        {
            if (pairHalves && body && places.TryGetValue(name, out Func<CharacterBody, List<Vector3>> where) && where != null)
                return where(body) ?? new List<Vector3>();
            return new List<Vector3>();
        }

        //  One object per name for every arena to borrow, instead of a copy each.
        public static void Share(string name, GameObject thing)
        {
            // A null or destroyed object is ignored and whatever was shared under that name stays;
            // a live one replaces it.
            if (thing) shared[name] = thing;
        }
        public static GameObject Shared(string name)
        {
            // Unknown names give null; a shared object destroyed later is still returned and tests
            // false in Unity.
            return shared.TryGetValue(name, out GameObject thing) ? thing : null;
        }

        //  Parts of an arena published by their owner. A destroyed part is forgotten when asked.
        public static void Publish(GameObject owner, string name, Transform thing)
        {
            // Keyed by owner and name together, so two owners can each publish a part under the
            // same name.
            if (owner) anchors[new ValueTuple<GameObject, string>(owner, name)] = thing;
        }
        public static Transform Anchor(GameObject owner, string name)
        {
            if (!owner || !anchors.TryGetValue(new ValueTuple<GameObject, string>(owner, name), out Transform thing))
                return null;
            if (!thing)
            {
                // The entry is removed, but the destroyed reference is still returned, and Unity's
                // equality makes it test as null for the caller.
                anchors.Remove(new ValueTuple<GameObject, string>(owner, name));
            }
            return thing;
        }

        public static void Thread(CharacterBody giver, CharacterBody receiver)
        {
            AllavoFeel.Thread(giver, receiver);
        }

        //  Shows a body's charge effect on every machine, from the server.
        public static void Flare(CharacterBody body)
        {
            GameObject effect = ChargeEffect(body);
            // The effect is looked up before the server check, but nothing spawns on clients; the
            // final true has EffectManager send it to every machine.
            if (!NetworkServer.active || !effect || !body) return;
            EffectManager.SpawnEffect(effect, new EffectData { origin = body.footPosition, rootObject = body.gameObject }, true);
        }

        public static void ShowWhile(BuffDef buff, Func<GameObject> prefab, string child = null, float radius = 0f)
        {
            AllavoFeel.ShowWhile(buff, prefab, child, radius);
        }

        public static GameObject KuramaCloak()
        {
            return AllavoFeel.KuramaCloak();
        }

        //  The ground under a point, or the point itself when there is none.
        public static Vector3 Ground(Vector3 point, float above = 3f, float below = 12f)
        {
            // The ray starts above the point so ground just over it is found; with the defaults it
            // searches from 3 units above to 12 below, 15 in all, and ignores triggers.
            if (Physics.Raycast(point + Vector3.up * above, Vector3.down,
                out RaycastHit hit, above + below, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return hit.point;
            return point;
        }

        //  A direction flattened onto the ground, falling back to another, then to forward.
        public static Vector3 Level(Vector3 direction, Vector3 fallback)
        {
            // Squared length under 0.0001, a length under 0.01, is too short to normalise;
            // straight up, for example, flattens to zero and falls through to the fallback.
            direction.y = 0f;
            if (direction.sqrMagnitude > 0.0001f) return direction.normalized;
            fallback.y = 0f;
            return fallback.sqrMagnitude > 0.0001f ? fallback.normalized : Vector3.forward;
        }
    }
}
