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
    internal static class AllavoCommands
    {
        private static readonly Dictionary<string, string> names = new Dictionary<string, string>
        {
            ["naruto"] = "NarutoShippudenBody",
            ["sage"] = "NarutoSageBody",
            ["sasuke"] = "SasukeShippudenBody",
            ["taka"] = "SasukeMangekyouBody",
            ["minato"] = "MinatoBody",
            ["sixpaths"] = "NarutoSixPathsBody",
            ["rinnegan"] = "SasukeRinneganBody",
            ["haku"] = "HakuBody",
            ["zabuza"] = "ZabuzaBody"
        };

        [ConCommand(
            commandName = "allavo_test",
            flags = ConVarFlags.ExecuteOnServer,
            helpText = "allavo_test naruto|sage|sasuke|taka|minato|sixpaths|rinnegan|haku|zabuza: an ally of that character by you, who answers your combo key")]
        private static void Test(ConCommandArgs args)
        {
            CharacterBody own = args.senderBody;
            string requested = args.Count > 0 ? args.GetArgString(0).ToLowerInvariant() : "";
            if (!own || !names.TryGetValue(requested, out string character))
            {
                Debug.Log("allavo_test naruto|sage|sasuke|taka|minato|sixpaths|rinnegan|haku|zabuza (in a run)");
                return;
            }
            string masterName = character.Replace("Body", "MonsterMaster");
            GameObject prefab = MasterCatalog.FindMasterPrefab(masterName);
            if (!prefab)
            {
                Debug.Log("allavo_test: " + masterName + " isn't loaded (is its mod installed?)");
                return;
            }
            Vector3 ahead = Allavo.Level(own.inputBank ? own.inputBank.aimDirection : own.transform.forward, own.transform.forward);
            Vector3 point = Allavo.Ground(own.footPosition + ahead * 3f + Vector3.Cross(Vector3.up, ahead) * 2f, 3f, 12f);
            CharacterMaster made = new MasterSummon
            {
                masterPrefab = prefab,
                position = point,
                rotation = Quaternion.LookRotation(ahead),
                summonerBodyObject = own.gameObject,
                ignoreTeamMemberLimit = true,
                teamIndexOverride = TeamIndex.Player,
                preSpawnSetupCallback = delegate (CharacterMaster master)
                {
                    master.gameObject.AddComponent<AllavoTestAlly>().owner = own.master;
                }
            }.Perform();
            Debug.Log(made ? "allavo_test: " + character + " by " + own.GetUserName() : "allavo_test: it couldn't appear here");
        }
        [ConCommand(
            commandName = "allavo_reset",
            flags = ConVarFlags.ExecuteOnServer,
            helpText = "allavo_reset: every pair can combine again, nobody waits")]
        private static void Reset(ConCommandArgs args)
        {
            AllavoDirector.Reset();
            Debug.Log("allavo_reset: done");
        }
    }

    public class AllavoTestAlly : MonoBehaviour
    {
        private const float leash = 22f;
        private const float checkInterval = 1f;

        public CharacterMaster owner;

        private CharacterMaster master;
        private float timer;

        private void Awake()
        {
            master = GetComponent<CharacterMaster>();
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !master)
            {
                return;
            }
            timer -= Time.fixedDeltaTime;
            if (timer > 0f)
            {
                return;
            }
            timer = checkInterval;
            CharacterBody body = master.GetBody();
            CharacterBody own = owner ? owner.GetBody() : null;
            if (!body || !own)
            {
                return;
            }
            foreach (RoR2.CharacterAI.BaseAI ai in master.GetComponents<RoR2.CharacterAI.BaseAI>())
            {
                if (ai.leader.gameObject != own.gameObject)
                {
                    ai.leader.gameObject = own.gameObject;
                }
            }
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if ((!machine || machine.IsInMainState()) && (body.corePosition - own.corePosition).sqrMagnitude > leash * leash)
            {
                TeleportHelper.TeleportBody(body, Allavo.Ground(own.footPosition + Vector3.Cross(Vector3.up, own.transform.forward) * 2.5f, 3f, 12f));
            }
        }
    }

    /// <summary>finding partners, holding the key, and starting the combos</summary>
    internal static class AllavoDirector
    {
        public const float pairWindow = 1f;
        public const float maxDistance = 30f;
        public const float failWait = 15f;
        public const float targetRange = 40f;
        /// <summary>how long a test ally takes to answer your press</summary>
        private const float allyAnswerDelay = 0.3f;

        private class PendingPress
        {
            public CharacterMaster master;
            public CharacterBody body;
            public Vector3 point;
            public float time;
        }

        private static readonly List<PendingPress> pending = new List<PendingPress>();
        private static readonly Dictionary<CharacterMaster, float> waitUntil = new Dictionary<CharacterMaster, float>();
        private static readonly HashSet<ValueTuple<CharacterMaster, CharacterMaster>> used = new HashSet<ValueTuple<CharacterMaster, CharacterMaster>>();
        private static readonly List<ValueTuple<float, CharacterBody>> allyAnswers = new List<ValueTuple<float, CharacterBody>>();

        public static void Init()
        {
            Stage.onServerStageBegin += delegate (Stage stage)
            {
                used.Clear();
            };
            Run.onRunStartGlobal += delegate (Run run)
            {
                Reset();
            };
            RoR2Application.onFixedUpdate += FixedUpdate;
        }

        public static void Reset()
        {
            pending.Clear();
            waitUntil.Clear();
            used.Clear();
            allyAnswers.Clear();
        }

        private static float Now
        {
            get
            {
                return Time.fixedTime;
            }
        }

        private static bool CanPress(CharacterBody body)
        {
            return body && body.healthComponent && body.healthComponent.alive && Allavo.IsPerson(body.master)
                && Allavo.Registered(Allavo.CharacterOf(body)) && !Allavo.Busy(body);
        }

        private static ValueTuple<CharacterMaster, CharacterMaster> Key(CharacterMaster first, CharacterMaster second)
        {
            return first.GetInstanceID() < second.GetInstanceID() ? new ValueTuple<CharacterMaster, CharacterMaster>(first, second)
                : new ValueTuple<CharacterMaster, CharacterMaster>(second, first);
        }

        /// <summary>would these two be able to do their combo together right now?</summary>
        private static bool CanCombine(CharacterBody first, CharacterBody second)
        {
            if (!Allavo.ArePartners(first, second) || !CanPress(first) || !CanPress(second))
            {
                return false;
            }
            if (used.Contains(Key(first.master, second.master)))
            {
                return false;
            }
            if ((first.corePosition - second.corePosition).sqrMagnitude > maxDistance * maxDistance)
            {
                return false;
            }
            return Allavo.HasParts(AllavoCombos.For(Allavo.CharacterOf(first), Allavo.CharacterOf(second)));
        }

        public static void Press(CharacterBody body, Vector3 point)
        {
            if (!NetworkServer.active || !CanPress(body))
            {
                return;
            }
            CharacterMaster master = body.master;
            if (waitUntil.TryGetValue(master, out float until) && Now < until)
            {
                return;
            }
            for (int i = 0; i < pending.Count; i++)
            {
                if (pending[i].master == master)
                {
                    return;
                }
            }
            ShowCharge(body);
            for (int i = 0; i < pending.Count; i++)
            {
                if (Now - pending[i].time <= pairWindow && CanCombine(pending[i].body, body))
                {
                    PendingPress earlier = pending[i];
                    pending.RemoveAt(i);
                    Start(earlier.body, earlier.point, body);
                    return;
                }
            }
            pending.Add(new PendingPress
            {
                master = master,
                body = body,
                point = point,
                time = Now
            });
            foreach (CharacterBody other in Allavo.Partners(body, null))
            {
                if (other.master && other.master.GetComponent<AllavoTestAlly>() && CanCombine(body, other))
                {
                    allyAnswers.Add(new ValueTuple<float, CharacterBody>(Now + allyAnswerDelay, other));
                }
            }
        }

        /// <summary>a charge effect at their feet when they press their key</summary>
        private static void ShowCharge(CharacterBody body)
        {
            GameObject prefab = Allavo.ChargeEffect(body);
            if (prefab)
            {
                EffectManager.SpawnEffect(prefab, new EffectData
                {
                    origin = body.footPosition,
                    rootObject = body.gameObject
                }, true);
            }
        }

        private static void FixedUpdate()
        {
            if (!NetworkServer.active)
            {
                return;
            }
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                PendingPress press = pending[i];
                if (!press.body || Now - press.time > pairWindow)
                {
                    if (press.master)
                    {
                        waitUntil[press.master] = Now + failWait;
                    }
                    pending.RemoveAt(i);
                }
            }
            for (int i = allyAnswers.Count - 1; i >= 0; i--)
            {
                if (Now < allyAnswers[i].Item1)
                {
                    continue;
                }
                CharacterBody answering = allyAnswers[i].Item2;
                allyAnswers.RemoveAt(i);
                if (answering)
                {
                    Press(answering, answering.footPosition + Allavo.Level(answering.transform.forward, Vector3.forward) * failWait);
                }
            }
        }

        private static void Start(CharacterBody first, Vector3 point, CharacterBody second)
        {
            AllavoCombo combo = AllavoCombos.For(Allavo.CharacterOf(first), Allavo.CharacterOf(second));
            if (combo == null)
            {
                return;
            }
            Vector3 position = first.footPosition;
            Vector3 forward = first.characterDirection ? first.characterDirection.forward : first.transform.forward;
            Vector3 ahead = point - position;
            ahead.y = 0f;
            if (ahead.magnitude > targetRange)
            {
                point = Allavo.Ground(position + ahead.normalized * targetRange + Vector3.up * (point.y - position.y), 3f, 12f);
            }
            Vector3 facing = Allavo.Level(ahead.sqrMagnitude > 4f ? ahead : forward, forward);
            used.Add(Key(first.master, second.master));
            waitUntil.Remove(first.master);
            waitUntil.Remove(second.master);
            foreach (CharacterBody body in new CharacterBody[] { first, second })
            {
                body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, combo.duration + 0.4f);
            }
            CharacterBody a = Allavo.Is(first, combo.a) ? first : second;
            CharacterBody b = a == first ? second : first;
            Log.Info(combo.id + ": " + a.GetUserName() + " and " + b.GetUserName());
            new StartMessage(AllavoCombos.IndexOf(combo), AllavoNet.IdOf(a), AllavoNet.IdOf(b), point, facing).Send(NetworkDestination.Clients);
        }

        /// <summary>each plays their own half, in their own script</summary>
        public static void Begin(int comboIndex, CharacterBody a, CharacterBody b, Vector3 target, Vector3 forward)
        {
            AllavoCombo combo = AllavoCombos.Get(comboIndex);
            if (combo == null)
            {
                return;
            }
            BeginHalf(combo, comboIndex, a, combo.a, b, target, forward);
            BeginHalf(combo, comboIndex, b, combo.b, a, target, forward);
        }

        private static void BeginHalf(AllavoCombo combo, int comboIndex, CharacterBody body, string character, CharacterBody partner, Vector3 target, Vector3 forward)
        {
            if (!body || !body.hasEffectiveAuthority)
            {
                return;
            }
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            AllavoPart state = Allavo.CreatePart(combo, character);
            if (!machine || state == null)
            {
                return;
            }
            state.comboIndex = comboIndex;
            state.partnerId = AllavoNet.IdOf(partner);
            state.target = target;
            state.forward = forward;
            if (!machine.SetInterruptState(state, InterruptPriority.Death))
            {
                Log.Warning(combo.id + ": " + body.GetUserName() + " couldn't start their half (" + machine.state + ")");
            }
        }
    }

    /// <summary>one of the two in the in-run entrance scene</summary>
    public abstract class AllavoEntranceActor
    {
        public AllavoEntranceScene scene;
        public CharacterBody body;

        public virtual void Begin()
        {
        }

        public virtual void Tick(float time)
        {
        }

        public virtual void End()
        {
        }

        protected bool Passed(ref bool done, float at)
        {
            if (done || scene.time < at)
            {
                return false;
            }
            done = true;
            return true;
        }
    }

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

        public const float partnerSide = 1.9f;
        public const float giantsBack = 40f;
        public const float clashHeight = 17f;
        /// <summary>how long the first one waits for the second, once ready</summary>
        private const float serverPatience = 6f;
        public const float statePatience = 8f;

        private static readonly Dictionary<string, Member> members = new Dictionary<string, Member>();
        private static readonly HashSet<CharacterBody> ready = new HashSet<CharacterBody>();
        private static float firstReady = -1f;

        /// <summary>the game's own private fade alpha, read by reflection</summary>
        private static readonly FieldInfo fadeAlpha = typeof(FadeToBlackManager)
            .GetField("alpha", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        private class Member
        {
            public Type state;
            public Func<AllavoEntranceActor> actor;
        }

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
            return members.TryGetValue(character, out Member member) && member.actor != null ? member.actor() : null;
        }

        /// <summary>no fade in progress, and the fade's alpha low enough to see through</summary>
        public static bool ScreenClear()
        {
            if (FadeToBlackManager.fadeCount > 0)
            {
                return false;
            }
            return fadeAlpha == null || (float)fadeAlpha.GetValue(null) <= 0.6f;
        }

        private static string CharacterOf(CharacterMaster master)
        {
            if (!master)
            {
                return null;
            }
            CharacterBody body = master.GetBody();
            if (body)
            {
                return BodyCatalog.GetBodyName(body.bodyIndex);
            }
            if (master.bodyPrefab)
            {
                return master.bodyPrefab.name;
            }
            NetworkUser user = master.playerCharacterMasterController ? master.playerCharacterMasterController.networkUser : null;
            return user && user.bodyIndexPreference != BodyIndex.None ? BodyCatalog.GetBodyName(user.bodyIndexPreference) : null;
        }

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
            if (!body || !body.master || !members.ContainsKey(Naruto) || !members.ContainsKey(Sasuke))
            {
                return false;
            }
            if (Scene(body))
            {
                return true;
            }
            string character = BodyCatalog.GetBodyName(body.bodyIndex);
            if (character != Naruto && character != Sasuke)
            {
                return false;
            }
            FindPair(out CharacterMaster naruto, out CharacterMaster sasuke);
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
            if (body && body.hasEffectiveAuthority)
            {
                new EntranceReadyMessage(AllavoNet.IdOf(body)).Send(NetworkDestination.Server);
            }
        }

        internal static void OnReady(CharacterBody body)
        {
            if (!NetworkServer.active || !body || AllavoEntranceScene.current)
            {
                return;
            }
            FindPair(out CharacterMaster naruto, out CharacterMaster sasuke);
            if (!naruto || !sasuke || (body.master != naruto && body.master != sasuke))
            {
                return;
            }
            ready.RemoveWhere(each => !each);
            ready.Add(body);
            float now = Time.realtimeSinceStartup;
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
            Vector3 anchor = Allavo.Ground(naruto.footPosition, 3f, 12f);
            Vector3 forward = Allavo.Level(naruto.characterDirection ? naruto.characterDirection.forward : naruto.transform.forward, Vector3.forward);
            Vector3 axis = BestWay(anchor, forward);
            Log.Info(string.Format("entrance together: {0} and {1} at {2}, facing {3}", naruto.GetUserName(), sasuke.GetUserName(), anchor, axis));
            new EntranceGoMessage(AllavoNet.IdOf(naruto), AllavoNet.IdOf(sasuke), anchor, axis).Send(NetworkDestination.Clients);
        }

        /// <summary>scores eight ways around the anchor by how open and level the ground is, and picks the best</summary>
        private static Vector3 BestWay(Vector3 anchor, Vector3 facing)
        {
            Vector3 best = facing;
            float bestScore = float.MinValue;
            foreach (float angle in new float[] {0f, 45f, -45f, 90f, -90f, 135f, -135f, 180f})
            {
                Vector3 way = Quaternion.AngleAxis(angle, Vector3.up) * facing;
                Vector3 side = Vector3.Cross(Vector3.up, way);
                float score = -Mathf.Abs(angle) / 180f * 0.2f;
                score += Open(anchor + Vector3.up * 1.2f, way, 9f) * 2f;
                score += Open(anchor + Vector3.up * 1.2f, -way, 6f);
                // room behind, at the height of the clash
                score += Open(anchor + Vector3.up * clashHeight * 0.6f, -way, 50f) * 1.5f;
                // ground at the partner's side
                if (!Physics.Raycast(anchor + side * partnerSide + Vector3.up * 2f, Vector3.down, 5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    score -= 2f;
                }
                // no rise just ahead
                float floor = Allavo.Ground(anchor + way * 7f, 6f, 8f).y;
                score -= Mathf.Max(0f, floor - anchor.y - 0.3f) * 0.6f;
                // ground where the giants stand
                RaycastHit hit;
                if (Physics.Raycast(anchor - way * giantsBack + Vector3.up * 30f, Vector3.down, out hit, 70f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                {
                    score -= Mathf.Max(0f, Mathf.Abs(hit.point.y - anchor.y) - 4f) * 0.08f;
                }
                else
                {
                    score -= 0.5f;
                }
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
            return Physics.SphereCast(from, 0.4f, way, out hit, reach, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.distance / reach : 1f;
        }

        [ConCommand(
            commandName = "allavo_entrance",
            flags = ConVarFlags.ExecuteOnServer,
            helpText = "allavo_entrance [watch]: as Naruto (Six Paths) or Sasuke (Rinnegan), the other appears as an ally and the two's entrance together plays; with 'watch' both appear as allies and you watch it as a third copy")]
        private static void Test(ConCommandArgs args)
        {
            CharacterBody body = args.senderBody;
            string own = body ? BodyCatalog.GetBodyName(body.bodyIndex) : null;
            if (own != Naruto && own != Sasuke)
            {
                Debug.Log("allavo_entrance: play Naruto (Six Paths) or Sasuke (Rinnegan)");
                return;
            }
            if (AllavoEntranceScene.current)
            {
                return;
            }
            bool watch = args.Count > 0 && args[0] == "watch";
            string other = own == Naruto ? Sasuke : Naruto;
            CharacterMaster ally = TestAlly(body, other, 3f);
            CharacterMaster twin = watch ? TestAlly(body, own, -3f) : null;
            if (!ally || (watch && !twin))
            {
                return;
            }
            Allavo.Later(0.6f, delegate
            {
                CharacterBody allyBody = ally ? ally.GetBody() : null;
                CharacterBody twinBody = watch ? (twin ? twin.GetBody() : null) : body;
                if (twinBody && allyBody)
                {
                    Go(own == Naruto ? twinBody : allyBody, own == Naruto ? allyBody : twinBody);
                }
            });
        }

        private static CharacterMaster TestAlly(CharacterBody body, string character, float aside)
        {
            GameObject prefab = MasterCatalog.FindMasterPrefab(character.Replace("Body", "MonsterMaster"));
            if (!prefab)
            {
                Debug.Log("allavo_entrance: " + character + " isn't loaded (is its mod installed?)");
                return null;
            }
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
