/*
 * coordinates an entrance that two co-op heroes play together at the start of a stage, alongside
 * each hero's own registered intro state and actor factory. clients report readiness for their
 * body to the server. the server pairs the lowest-netId master of each hero, waits for both bodies
 * to report within the patience window, then picks a ground anchor and a facing and broadcasts a
 * go message to every client. the ready set and first-ready time are shared server state, cleared
 * at each server stage begin. a console command summons test allies and triggers the same path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EntityStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    /// <summary>the entrance the two partner heroes play together at a stage's start, and each hero's own
    /// entrance as registered by its mod</summary>
    public static class AllavoEntrance
    {
        public const string Naruto = "NarutoSixPathsBody";
        public const string Sasuke = "SasukeRinneganBody";
        public const float changeAt = 1.9f;
        public const float changedAt = 2.3f;
        public const float arriveAt = 3.1f;
        public const float giantsAt = 4f;
        public const float giantsFadeIn = 0.7f;
        public const float punchAt = 5.1f;
        public const float clashAt = 5.366667f;
        public const float fadeAt = 6.6f;
        public const float fadeTime = 0.9f;
        public const float duration = 7.7f;

        /// <summary>
        /// sideways offset of the partner from the anchor; BestWay checks for ground there.
        /// </summary>
        public const float partnerSide = 1.9f;
        /// <summary>
        /// distance behind the anchor where BestWay looks for ground for the giants.
        /// </summary>
        public const float giantsBack = 40f;
        public const float clashHeight = 17f;
        /// <summary>how long the first one waits for the second, once ready</summary>
        private const float serverPatience = 6f;
        public const float statePatience = 8f;

        /// <summary>
        /// keyed by body name; a second registration for the same name replaces the first.
        /// </summary>
        private static readonly Dictionary<string, Member> members = new Dictionary<string, Member>();
        /// <summary>
        /// bodies of the chosen pair that have reported ready on the server; destroyed bodies are
        /// pruned in OnReady.
        /// </summary>
        private static readonly HashSet<CharacterBody> ready = new HashSet<CharacterBody>();
        /// <summary>
        /// realtimeSinceStartup of the first ready report this stage; -1 means nobody has reported
        /// yet.
        /// </summary>
        private static float firstReady = -1f;

        /// <summary>the game's own private fade alpha, read by reflection</summary>
        private static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager)
            .GetField("alpha", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// what one hero's mod registered: its intro state type and a factory for its actor.
        /// </summary>
        private class Member
        {
            public Type state;
            public Func<AllavoEntranceActor> actor;
        }

        /// <summary>
        /// the stage-begin reset keeps readiness from one stage from pairing with a report on the
        /// next.
        /// </summary>
        internal static void Init()
        {
            NetworkingAPI.RegisterMessageType<EntranceReadyMessage>();
            NetworkingAPI.RegisterMessageType<EntranceGoMessage>();
            RoR2.Stage.onServerStageBegin += delegate (RoR2.Stage stage)
            {
                ready.Clear();
                firstReady = -1f;
            };
        }

        /// <summary>a mod's own entrance for one of the two co-op partners: its state, and who it takes over for</summary>
        public static void Register(string character, Type introState, Func<AllavoEntranceActor> actor)
        {
            members[character] = new Member
            {
                state = introState,
                actor = actor
            };
        }

        internal static Type StateOf(string character)
        {
            return members.TryGetValue(character, out Member member) ? member.state : null;
        }

        internal static AllavoEntranceActor CreateActor(string character)
        {
            // null when the hero isn't registered or gave no factory; otherwise each call runs the
            // factory once.
            return members.TryGetValue(character, out Member member) && member.actor != null ? member.actor() : null;
        }

        /// <summary>no fade in progress, and the fade's alpha low enough to see through</summary>
        public static bool ScreenClear()
        {
            if (FadeToBlackManager.fadeCount > 0)
            {
                return false;
            }
            // if reflection found no alpha field, only the fade count decides; otherwise an alpha
            // above 0.6 still counts as covered.
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= 0.6f;
        }

        /// <summary>
        /// falls back from the live body to the master's body prefab, then to the player's
        /// preferred body, so a master whose body hasn't spawned yet still resolves.
        /// </summary>
        private static string CharacterOf(CharacterMaster master)
        {
            if (!master)
            {
                return null;
            }
            CharacterBody body = master.GetBody();
            if (body)
            {
                return Allavo.NameOf(body.bodyIndex);
            }
            if (master.bodyPrefab)
            {
                return Allavo.NameOf(master.bodyPrefab);
            }
            NetworkUser user = master.playerCharacterMasterController ? master.playerCharacterMasterController.networkUser : null;
            return user && user.bodyIndexPreference != BodyIndex.None ? Allavo.NameOf(user.bodyIndexPreference) : null;
        }

        /// <summary>
        /// among several masters playing the same hero, the lowest netId wins, so server and
        /// clients pick the same one; e.g. Narutos with netIds 12 and 7 give 7. masters without a
        /// NetworkIdentity are skipped.
        /// </summary>
        private static void FindPair(out CharacterMaster naruto, out CharacterMaster sasuke)
        {
            naruto = null;
            sasuke = null;
            uint narutoId = uint.MaxValue;
            uint sasukeId = uint.MaxValue;
            foreach (PlayerCharacterMasterController controller in PlayerCharacterMasterController.instances)
            {
                CharacterMaster master = controller ? controller.master : null;
                NetworkIdentity network = master ? master.GetComponent<NetworkIdentity>() : null;
                if (!network)
                {
                    continue;
                }
                string character = CharacterOf(master);
                uint id = network.netId.Value;
                if (character == Naruto && id < narutoId)
                {
                    naruto = master;
                    narutoId = id;
                }
                else if (character == Sasuke && id < sasukeId)
                {
                    sasuke = master;
                    sasukeId = id;
                }
            }
        }

        /// <summary>should this hero wait for — and play — the meeting?</summary>
        public static bool Awaited(CharacterBody body)
        {
            // both heroes must be registered before any body waits.
            if (!body || !body.master || !members.ContainsKey(Naruto) || !members.ContainsKey(Sasuke))
            {
                return false;
            }
            // a body already taking part in the current scene is awaited without the pair check.
            if (Scene(body))
            {
                return true;
            }
            string character = Allavo.NameOf(body.bodyIndex);
            if (character != Naruto && character != Sasuke)
            {
                return false;
            }
            FindPair(out CharacterMaster naruto, out CharacterMaster sasuke);
            // true whenever both heroes are among the players, whether or not this body's master
            // is the one FindPair chose.
            return naruto && sasuke;
        }

        /// <summary>the shared scene if this is one of its two heroes or another body it is watching</summary>
        public static AllavoEntranceScene Scene(CharacterBody body)
        {
            AllavoEntranceScene scene = AllavoEntranceScene.current;
            return scene && body && (scene.naruto == body || scene.sasuke == body || scene.Watching(body)) ? scene : null;
        }

        public static void Ready(CharacterBody body)
        {
            // only the client with authority over the body sends, so each body reports once.
            if (body && body.hasEffectiveAuthority)
            {
                new EntranceReadyMessage(AllavoNet.IdOf(body)).Send(NetworkDestination.Server);
            }
        }

        internal static void OnReady(CharacterBody body)
        {
            // reports are ignored once a scene is running.
            if (!NetworkServer.active || !body || AllavoEntranceScene.current)
            {
                return;
            }
            FindPair(out CharacterMaster naruto, out CharacterMaster sasuke);
            // only the two masters FindPair chose can count toward the pair.
            if (!naruto || !sasuke || (body.master != naruto && body.master != sasuke))
            {
                return;
            }
            // drops bodies Unity has destroyed before adding the new one.
            ready.RemoveWhere(each => !each);
            ready.Add(body);
            float now = Time.realtimeSinceStartup;
            // set once per stage; a failed pairing doesn't reset it, so later reports keep failing
            // the patience check.
            if (firstReady < 0f)
            {
                firstReady = now;
            }
            CharacterBody narutoBody = naruto.GetBody();
            CharacterBody sasukeBody = sasuke.GetBody();
            if (!narutoBody || !sasukeBody || !ready.Contains(narutoBody) || !ready.Contains(sasukeBody))
            {
                return;
            }
            // e.g. first report at 10.0 s and the second at 16.5 s gives 6.5 > 6, so no joint
            // entrance is sent.
            if (now - firstReady > serverPatience)
            {
                Log.Info("entrance together: the second was ready too late, each plays his own");
                return;
            }
            Go(narutoBody, sasukeBody);
        }

        internal static void Go(CharacterBody naruto, CharacterBody sasuke)
        {
            if (!NetworkServer.active || !naruto || !sasuke)
            {
                return;
            }
            // the anchor is ground near Naruto's feet, and his facing gives the starting way for
            // BestWay.
            Vector3 anchor = Allavo.Ground(naruto.footPosition, 3f, 12f);
            Vector3 forward = Allavo.Level(naruto.characterDirection ? naruto.characterDirection.forward : naruto.transform.forward, Vector3.forward);
            Vector3 axis = BestWay(anchor, forward);
            Log.Info(string.Format("entrance together: {0} and {1} at {2}, facing {3}", naruto.GetUserName(), sasuke.GetUserName(), anchor, axis));
            // carries both bodies' ids, the anchor and the chosen way to every client.
            new EntranceGoMessage(AllavoNet.IdOf(naruto), AllavoNet.IdOf(sasuke), anchor, axis).Send(NetworkDestination.Clients);
        }

        /// <summary>scores eight ways around the anchor by how open and level the ground is, and picks the best</summary>
        private static Vector3 BestWay(Vector3 anchor, Vector3 facing)
        {
            Vector3 best = facing;
            // starting at MinValue makes the first way tried always replace the fallback.
            float bestScore = float.MinValue;
            foreach (float angle in new float[] {0f, 45f, -45f, 90f, -90f, 135f, -135f, 180f})
            {
                Vector3 way = Quaternion.AngleAxis(angle, Vector3.up) * facing;
                Vector3 side = Vector3.Cross(Vector3.up, way);
                // turning costs up to 0.2: 0.1 at ±90°, 0.2 at 180°, so straight ahead wins when
                // ground scores tie.
                float score = -Mathf.Abs(angle) / 180f * 0.2f;
                // open space ahead weighs twice as much as the 6-unit check behind.
                score += Open(anchor + Vector3.up * 1.2f, way, 9f) * 2f;
                score += Open(anchor + Vector3.up * 1.2f, -way, 6f);
                // room behind, at the height of the clash
                score += Open(anchor + Vector3.up * clashHeight * 0.6f, -way, 50f) * 1.5f;
                // ground at the partner's side
                if (!Physics.Raycast(anchor + side * partnerSide + Vector3.up * 2f, Vector3.down, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    // no world surface within 5 below a point 2 above the partner's side costs 2.
                    score -= 2f;
                }
                // no rise just ahead
                float floor = Allavo.Ground(anchor + way * 7f, 6f, 8f).y;
                // a floor 7 ahead that rises more than 0.3 above the anchor costs 0.6 per unit;
                // e.g. 2.3 higher costs (2.3 - 0.3) * 0.6 = 1.2.
                score -= Mathf.Max(0f, floor - anchor.y - 0.3f) * 0.6f;
                // ground where the giants stand
                RaycastHit hit;
                // the ray starts 30 above and runs 70 down, so it finds ground from 30 above to 40
                // below the anchor's height.
                if (Physics.Raycast(anchor - way * giantsBack + Vector3.up * 30f, Vector3.down, out hit, 70f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    // height differences beyond 4 cost 0.08 per unit; e.g. 14 lower costs 0.8.
                    score -= Mathf.Max(0f, Mathf.Abs(hit.point.y - anchor.y) - 4f) * 0.08f;
                }
                else
                {
                    // no ground at all where the giants stand costs 0.5.
                    score -= 0.5f;
                }
                // strictly greater, so on equal scores the earlier angle in the list is kept.
                if (score > bestScore)
                {
                    bestScore = score;
                    best = way;
                }
            }
            return best;
        }

        /// <summary>1 when the way's open this far, nearer 0 the closer the first thing it runs into</summary>
        private static float Open(Vector3 from, Vector3 way, float reach)
        {
            RaycastHit hit;
            // a 0.4-radius sphere against the world layer only, ignoring triggers; e.g. a hit at
            // 4.5 within a reach of 9 gives 0.5.
            return Physics.SphereCast(from, 0.4f, way, out hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.distance / reach : 1f;
        }

        [ConCommand(
            commandName = "allavo_entrance",
            flags = ConVarFlags.ExecuteOnServer,
            helpText = "allavo_entrance [watch]: as Naruto (Six Paths) or Sasuke (Rinnegan), the other appears as an ally and the two's entrance together plays; with 'watch' both appear as allies and you watch it as a third copy")]
        private static void Test(ConCommandArgs args)
        {
            // a sender without a body yields no name and gets the usage message.
            CharacterBody body = args.senderBody;
            string own = body ? Allavo.NameOf(body.bodyIndex) : null;
            if (own != Naruto && own != Sasuke)
            {
                Debug.Log("allavo_entrance: play Naruto (Six Paths) or Sasuke (Rinnegan)");
                return;
            }
            // no second test while a scene is running.
            if (AllavoEntranceScene.current)
            {
                return;
            }
            bool watch = args.Count > 0 && args[0] == "watch";
            string other = own == Naruto ? Sasuke : Naruto;
            // the partner is summoned 3 to one side; with watch, a copy of the player's own hero
            // goes 3 to the other side.
            CharacterMaster ally = TestAlly(body, other, 3f);
            CharacterMaster twin = watch ? TestAlly(body, own, -3f) : null;
            if (!ally || (watch && !twin))
            {
                return;
            }
            // bodies are looked up after 0.6 s, and the call is dropped if either is missing then.
            Allavo.Later(0.6f, delegate
            {
                CharacterBody allyBody = ally ? ally.GetBody() : null;
                // without watch, the player's own body fills its hero's role.
                CharacterBody twinBody = watch ? (twin ? twin.GetBody() : null) : body;
                if (twinBody && allyBody)
                {
                    // sorts the two bodies into Go's Naruto and Sasuke arguments by which hero the
                    // player plays.
                    Go(own == Naruto ? twinBody : allyBody, own == Naruto ? allyBody : twinBody);
                }
            });
        }

        private static CharacterMaster TestAlly(CharacterBody body, string character, float aside)
        {
            GameObject prefab = Allavo.OwnMasterPrefab(character);
            if (!prefab)
            {
                Debug.Log("allavo_entrance: " + character + " isn't loaded (is its mod installed?)");
                return null;
            }
            // the sideways offset is Cross(up, ahead) times aside, so +3 and -3 land on opposite
            // sides.
            Vector3 ahead = Allavo.Level(body.characterDirection ? body.characterDirection.forward : body.transform.forward, Vector3.forward);
            CharacterMaster made = new MasterSummon
            {
                masterPrefab = prefab,
                position = Allavo.Ground(body.footPosition + Vector3.Cross(Vector3.up, ahead) * aside, 3f, 12f),
                rotation = Quaternion.LookRotation(ahead),
                summonerBodyObject = body.gameObject,
                ignoreTeamMemberLimit = true,
                teamIndexOverride = TeamIndex.Player,
                preSpawnSetupCallback = delegate (CharacterMaster master)
                {
                    // marks the summoned master with the player's master as its owner before it
                    // spawns.
                    master.gameObject.AddComponent<AllavoTestAlly>().owner = body.master;
                }
            }.Perform();
            if (!made)
            {
                Debug.Log("allavo_entrance: " + character + " couldn't appear here");
            }
            return made;
        }
    }
}
