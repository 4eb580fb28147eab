/*
 * Host-side code pairs the combo key presses of bonded characters. A second press from a bonded
 * partner within the pair window starts a combo, and a broadcast message then lets each peer start
 * the half it has authority over through that body's "Body" state machine. A window that expires
 * unanswered makes that master wait. A pair that has combined is marked used until the next stage
 * starts or a reset. The console commands summon test allies that stay near their summoner and
 * answer a press after a short delay, make allies fire a chosen skill, and clear all director
 * state. Init must run once to hook the stage, run and fixed-update events.
 */
namespace DravaRio
{
    using System.Collections.Generic;
    using EntityStates;
    using R2API.Networking;
    using R2API.Networking.Interfaces;
    using RoR2;
    using RoR2.CharacterAI;
    using UnityEngine;
    using UnityEngine.Networking;

    // Test commands: allavo_test summons an ally with the partner's body, who answers your
    // combo key; allavo_ally_cast makes allies cast a skill; allavo_reset clears the combo state.
    internal static class AllavoCommands
    {
        /// <summary>
        /// Maps a lowercase command word to a body name; allavo_test uses it to pick the master
        /// prefab, and allavo_ally_cast uses it to filter allies by character.
        /// </summary>
        static readonly Dictionary<string, string> names = new Dictionary<string, string>
        {
            { "naruto", "NarutoShippudenBody" }, { "sage", "NarutoSageBody" },
            { "sasuke", "SasukeShippudenBody" }, { "taka", "SasukeMangekyouBody" },
            { "minato", "MinatoBody" }, { "sixpaths", "NarutoSixPathsBody" },
            { "rinnegan", "SasukeRinneganBody" }, { "haku", "HakuBody" },
            { "zabuza", "ZabuzaBody" }, { "kabuto", "KabutoBody" },
            { "madara", "MadaraBody" }, { "hashirama", "HashiramaBody" },
        };

        [ConCommand(commandName = "allavo_test", flags = ConVarFlags.ExecuteOnServer, helpText = "allavo_test naruto|sage|sasuke|taka|minato|sixpaths|rinnegan|haku|zabuza|kabuto|madara|hashirama: an ally of that character by you, who answers your combo key")]
        static void Test(ConCommandArgs args)
        {
            var body = args.senderBody;
            // With no argument the key is empty, which has no entry, so the usage line is printed
            // instead.
            string key = args.Count > 0 ? args.GetArgString(0).ToLowerInvariant() : "";
            if (!body || !names.TryGetValue(key, out string name))
            {
                Debug.Log("allavo_test naruto|sage|sasuke|taka|minato|sixpaths|rinnegan|haku|zabuza|kabuto|madara|hashirama (in a run)");
                return;
            }
            var prefab = Allavo.OwnMasterPrefab(name);
            if (!prefab)
            {
                Debug.Log("allavo_test: " + name + " isn't loaded (is its mod installed?)");
                return;
            }
            var forward = Allavo.Level(body.inputBank ? body.inputBank.aimDirection : body.transform.forward, body.transform.forward);
            // The spawn point is 3 units ahead and 2 to the side: with forward (0,0,1), Cross(up,
            // forward) is (1,0,0), the right side in Unity's left-handed axes; the point then goes
            // through Allavo.Ground.
            var spawnAt = Allavo.Ground(body.footPosition + forward * 3f + Vector3.Cross(Vector3.up, forward) * 2f, 3f, 12f);
            // The summon ignores the team member limit and is forced onto the player team; the
            // callback attaches AllavoTestAlly before the body spawns, so the director and
            // AllyCast can recognise the ally from its first tick.
            var summon = new MasterSummon
            {
                masterPrefab = prefab,
                position = spawnAt,
                rotation = Quaternion.LookRotation(forward),
                summonerBodyObject = body.gameObject,
                ignoreTeamMemberLimit = true,
                teamIndexOverride = TeamIndex.Player,
                preSpawnSetupCallback = master => master.gameObject.AddComponent<AllavoTestAlly>().owner = body.master,
            };
            // Perform gives no master when the summon fails, and that case is only logged.
            var master = summon.Perform();
            Debug.Log(!master ? "allavo_test: it couldn't appear here"
                              : "allavo_test: " + name + " by " + body.GetUserName());
        }

        [ConCommand(commandName = "allavo_ally_cast", flags = ConVarFlags.ExecuteOnServer, helpText = "allavo_ally_cast primary|secondary|utility|special [here]: the allavo_test allies cast that skill at your crosshair (or at your feet)")]
        static void AllyCast(ConCommandArgs args)
        {
            var body = args.senderBody;
            // Missing a body or the skill argument returns silently, without the usage line.
            if (!body || args.Count < 1) return;
            SkillSlot slot;
            switch (args.GetArgString(0).ToLowerInvariant())
            {
                case "primary": slot = SkillSlot.Primary; break;
                case "secondary": slot = SkillSlot.Secondary; break;
                case "utility": slot = SkillSlot.Utility; break;
                case "special": slot = SkillSlot.Special; break;
                default: Debug.Log("allavo_ally_cast primary|secondary|utility|special [here]"); return;
            }
            // Extra words may come in any order: "here" aims at the sender's feet, "minions"
            // targets other allies, and a names key keeps only that character (the last one given
            // wins); unknown words are ignored.
            bool here = false, minions = false;
            string character = null;
            for (int i = 1; i < args.Count; i++)
            {
                string key = args.GetArgString(i).ToLowerInvariant();
                if (key == "here") here = true;
                else if (key == "minions") minions = true;
                else if (names.TryGetValue(key, out var name)) character = name;
            }
            var point = body.footPosition;
            // The aim ray is cast up to 200 units against world and precise entity colliders,
            // ignoring triggers; a miss uses the point 40 units along the ray.
            if (!here && body.inputBank)
            {
                var ray = body.inputBank.GetAimRay();
                point = Physics.Raycast(ray, out var hit, 200f, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore)
                      ? hit.point : ray.GetPoint(40f);
            }
            int made = 0;
            foreach (var master in CharacterMaster.readOnlyInstancesList)
            {
                // Both operands are Unity objects converted to bool, so ally is a bool that is
                // true only when the master is alive and carries AllavoTestAlly.
                var ally = master && master.GetComponent<AllavoTestAlly>();
                // With "minions" the test allies are excluded and only player-team masters without
                // a player controller are picked; otherwise only test allies are picked.
                var ally_body = minions
                    ? master && !ally && !master.playerCharacterMasterController
                      && master.teamIndex == TeamIndex.Player ? master.GetBody() : null
                    : (ally ? master.GetBody() : null);
                if (!ally_body) continue;
                if (character != null && Allavo.CharacterOf(ally_body) != character) continue;
                // Every matching body gets its own AllyCast component, so repeating the command
                // quickly stacks several casts on the same body.
                var cast = ally_body.gameObject.AddComponent<AllyCast>();
                cast.slot = slot;
                cast.point = point;
                made++;
            }
            Debug.Log($"allavo_ally_cast: {made} ally(s) cast their {slot} at {point}");
        }

        [ConCommand(commandName = "allavo_reset", flags = ConVarFlags.ExecuteOnServer, helpText = "allavo_reset: every pair can combine again, nobody waits")]
        static void Reset(ConCommandArgs args)
        {
            AllavoDirector.Reset();
            Debug.Log("allavo_reset: done");
        }
    }

    // The allavo_ally_cast test: aims at its point and fires the skill once,
    // through EntityStateMachine.SetInterruptState.
    public class AllyCast : MonoBehaviour
    {
        public SkillSlot slot;
        public Vector3 point;
        float age;
        bool cast;

        /// <summary>
        /// Each tick aims the body at the point, casts once after 0.1 s, and removes the component
        /// after 2 s or as soon as the body or its input bank is gone.
        /// </summary>
        void FixedUpdate()
        {
            var body = GetComponent<CharacterBody>();
            age += Time.fixedDeltaTime;
            if (!body || !body.inputBank || age > 2f)
            {
                Object.Destroy(this);
                return;
            }
            var to = point - body.inputBank.aimOrigin;
            // Points closer than 0.1 units (squared 0.01) to the aim origin keep the old
            // direction, because normalising a near-zero vector gives no usable direction.
            if (to.sqrMagnitude > 0.01f) body.inputBank.aimDirection = to.normalized;
            if (!cast && age > 0.1f)
            {
                cast = true;
                var skill = body.skillLocator ? body.skillLocator.GetSkill(slot) : null;
                // Without a skill in that slot, a skill def or a state type, no machine is looked
                // up, and the log reports NOT cast.
                var state_type = skill && skill.skillDef ? skill.skillDef.activationState.stateType : null;
                var machine = state_type != null
                    ? EntityStateMachine.FindByCustomName(body.gameObject, skill.skillDef.activationStateMachineName) : null;
                bool fired = false;
                if (machine)
                {
                    // A fresh instance of the skill's activation state is handed straight to the
                    // skill's own machine rather than going through the skill's activation, so
                    // fired only records that a state was created and handed over.
                    var state = System.Activator.CreateInstance(state_type) as EntityState;
                    if (state != null)
                    {
                        // BaseSkillState reads its GenericSkill from activatorSkillSlot, so it is
                        // set before the machine enters the state.
                        if (state is BaseSkillState base_skill) base_skill.activatorSkillSlot = skill;
                        machine.SetInterruptState(state, (InterruptPriority)9);
                        fired = true;
                    }
                }
                Debug.Log($"allavo_ally_cast: {Allavo.CharacterOf(body)} {slot} {(fired ? "cast" : "NOT cast")}");
            }
        }
    }

    // A allavo_test ally: follows whoever summoned it and is brought back when it strays too far.
    public class AllavoTestAlly : MonoBehaviour
    {
        const float leash = 22f;          // farther than this, it is brought back
        const float checkInterval = 1f;

        public CharacterMaster owner;
        CharacterMaster master;
        float timer;

        /// <summary>
        /// The master is cached once; the body is fetched on every check because it changes when
        /// the ally dies and respawns.
        /// </summary>
        void Awake() => master = GetComponent<CharacterMaster>();

        void FixedUpdate()
        {
            // Only the server moves allies, and it checks once per checkInterval second rather
            // than every tick.
            if (!NetworkServer.active || !master) return;
            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            timer = checkInterval;
            var self = master.GetBody();
            var by = owner ? owner.GetBody() : null;
            if (!self || !by) return;
            // Each AI is pointed back at the owner's current body, so after the owner respawns the
            // ally follows the new body.
            foreach (var ai in GetComponents<BaseAI>())
                if (ai.leader.gameObject != by.gameObject)
                    ai.leader.gameObject = by.gameObject;
            var machine = EntityStateMachine.FindByCustomName(self.gameObject, "Body");
            // No teleport while the ally's Body machine is outside its main state, for instance
            // mid-skill or mid-combo.
            if (machine && !machine.IsInMainState()) return;
            // The squared distance is compared with leash squared, 22 × 22 = 484.
            if ((self.corePosition - by.corePosition).sqrMagnitude > leash * leash)
            {
                // The ally lands 2.5 units to the right of the owner's facing, after
                // Allavo.Ground.
                var spot = Allavo.Ground(by.footPosition + Vector3.Cross(Vector3.up, by.transform.forward) * 2.5f, 3f, 12f);
                TeleportHelper.TeleportBody(self, spot);
            }
        }
    }

    // Watches bonded pairs for both key presses inside the window and hands the halves out.
    // Host-side.
    internal static class AllavoDirector
    {
        /// <summary>
        /// pairWindow and failWait are seconds on Now; maxDistance and targetRange are world units.
        /// </summary>
        public const float pairWindow = 1f;
        public const float maxDistance = 30f;
        public const float failWait = 15f;
        public const float targetRange = 40f;       // the combos' reach
        const float allyAnswerDelay = 0.3f;

        /// <summary>
        /// Press ignores every key press while this is false.
        /// </summary>
        public static bool combosEnabled;

        /// <summary>
        /// A press still waiting for a partner; its point becomes the combo's target if this press
        /// starts the combo.
        /// </summary>
        sealed class PendingPress
        {
            public CharacterMaster master;
            public CharacterBody body;
            public Vector3 point;
            public float time;
        }

        static readonly List<PendingPress> pending = new List<PendingPress>();
        /// <summary>
        /// Masters whose window expired unanswered cannot press again until this time; a successful
        /// start clears the entry.
        /// </summary>
        static readonly Dictionary<CharacterMaster, float> waitUntil = new Dictionary<CharacterMaster, float>();
        /// <summary>
        /// Pairs that have already combined, stored under Key; cleared when a stage begins on the
        /// server and on reset.
        /// </summary>
        static readonly HashSet<(CharacterMaster, CharacterMaster)> used = new HashSet<(CharacterMaster, CharacterMaster)>();
        static readonly List<(float, CharacterBody)> allyAnswers = new List<(float, CharacterBody)>();   // when, which bodies answer your combo key
        static readonly Dictionary<CharacterMaster, float> inTechniqueUntil = new Dictionary<CharacterMaster, float>();   // until when a master plays out a combo

        public static void Init()
        {
            Stage.onServerStageBegin += stage => used.Clear();
            Run.onRunStartGlobal += run => Reset();
            RoR2Application.onFixedUpdate += FixedUpdate;
        }

        public static void Reset()
        {
            pending.Clear();
            waitUntil.Clear();
            used.Clear();
            allyAnswers.Clear();
            inTechniqueUntil.Clear();
        }

        /// <summary>
        /// Fixed time, matching the fixed-update hook that expires windows.
        /// </summary>
        static float Now => Time.fixedTime;

        /// <summary>
        /// The pressing body must be alive, be a person of a registered character, not be busy and
        /// not be playing out a combo.
        /// </summary>
        static bool CanPress(CharacterBody body)
            => body && body.healthComponent && body.healthComponent.alive
            && Allavo.IsPerson(body.master) && Allavo.Registered(Allavo.CharacterOf(body))
            && !Allavo.Busy(body) && !InTechnique(body.master);

        static bool InTechnique(CharacterMaster master)
            => master && inTechniqueUntil.TryGetValue(master, out var until) && Now < until;

        // Pair key, either order.
        static (CharacterMaster, CharacterMaster) Key(CharacterMaster first, CharacterMaster second)
            => first.GetInstanceID() < second.GetInstanceID() ? (first, second) : (second, first);

        static bool CanCombine(CharacterBody first, CharacterBody second)
        {
            if (!Allavo.AreBonded(first, second) || !CanPress(first) || !CanPress(second)) return false;
            if (used.Contains(Key(first.master, second.master))) return false;
            // The bodies must be within 30 units of each other (squared 900).
            if ((first.corePosition - second.corePosition).sqrMagnitude > maxDistance * maxDistance) return false;
            // The bonded pair must also map to a combo whose parts exist.
            return Allavo.HasParts(AllavoCombos.For(Allavo.CharacterOf(first), Allavo.CharacterOf(second)));
        }

        // A body's key went down (server side). The point is where it was looking.
        public static void Press(CharacterBody body, Vector3 point)
        {
            if (!combosEnabled || !NetworkServer.active || !CanPress(body)) return;
            var master = body.master;
            if (waitUntil.TryGetValue(master, out var wait) && Now < wait) return;
            // A master with a press still pending cannot press again until that window ends or
            // pairs.
            foreach (var press in pending)
                if (press.master == master) return;          // one held key, one window
            // The charge effect appears for every accepted press, whether or not it pairs.
            ShowCharge(body);
            // The earliest matching press within the window wins; removing it inside the foreach
            // is only valid because the method returns right after.
            foreach (var press in pending)
                if (Now - press.time <= pairWindow && CanCombine(press.body, body))
                {
                    pending.Remove(press);
                    // The earlier presser is passed as first, and their aim point becomes the
                    // combo's target.
                    Start(press.body, press.point, body);
                    return;
                }
            pending.Add(new PendingPress { master = master, body = body, point = point, time = Now });
            // An unmatched press queues an answer from every bonded test ally that could combine
            // with it; FixedUpdate presses for the ally 0.3 s later.
            foreach (var ally in Allavo.Bonded(body))
                if (ally.master && ally.master.GetComponent<AllavoTestAlly>()
                    && CanCombine(body, ally))
                    allyAnswers.Add((Now + allyAnswerDelay, ally));   // test allies answer after a short delay
        }

        static void ShowCharge(CharacterBody body)
        {
            var prefab = Allavo.ChargeEffect(body);
            if (prefab)
                EffectManager.SpawnEffect(prefab, new EffectData { origin = body.footPosition, rootObject = body.gameObject }, true);
        }

        static void FixedUpdate()
        {
            if (!NetworkServer.active) return;
            // Iterating backwards keeps RemoveAt from skipping entries. For example, a press at t
            // = 10 with no partner by t > 11 blocks that master until about t = 26.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                var press = pending[i];
                if (!press.body || Now - press.time > pairWindow)
                {
                    if (press.master) waitUntil[press.master] = Now + failWait;
                    pending.RemoveAt(i);
                }
            }
            // Due answers are collected first because Press can call Start, which runs RemoveAll
            // on allyAnswers, and the list can't be changed while it is being walked.
            due.Clear();
            for (int i = allyAnswers.Count - 1; i >= 0; i--)
                if (Now >= allyAnswers[i].Item1)
                {
                    due.Add(allyAnswers[i].Item2);
                    allyAnswers.RemoveAt(i);
                }
            foreach (var body in due)
                if (body) Press(body, body.footPosition + Allavo.Level(body.transform.forward, Vector3.forward) * failWait);
        }

        static readonly List<CharacterBody> due = new List<CharacterBody>();

        static void Start(CharacterBody first, Vector3 point, CharacterBody second)
        {
            var combo = AllavoCombos.For(Allavo.CharacterOf(first), Allavo.CharacterOf(second));
            if (combo == null) return;
            // The point is pulled within the combos' reach; the two face toward it.
            var origin = first.footPosition;
            var facing = first.characterDirection ? first.characterDirection.forward : first.transform.forward;
            // Only the horizontal offset is measured. A point 100 units ahead and 5 up is pulled
            // to 40 units ahead, keeping the 5-unit rise, and then goes through Allavo.Ground.
            var to_point = point - origin;
            to_point.y = 0f;
            if (to_point.magnitude > targetRange)
                point = Allavo.Ground(origin + to_point.normalized * targetRange + Vector3.up * (point.y - origin.y),
                                      3f, 12f);
            // The offset sets the shared forward only when it is more than 2 units (squared 4);
            // nearer targets keep the first body's facing.
            var forward = Allavo.Level(to_point.sqrMagnitude > 4f ? to_point : facing, facing);

            used.Add(Key(first.master, second.master));
            waitUntil.Remove(first.master);
            waitUntil.Remove(second.master);
            // Both masters count as in a technique for the combo's duration plus the ally delay,
            // so neither can press again and a late ally answer is rejected.
            inTechniqueUntil[first.master] = Now + combo.duration + allyAnswerDelay;
            inTechniqueUntil[second.master] = Now + combo.duration + allyAnswerDelay;
            // Other pending presses and queued answers from either participant are dropped, along
            // with answers whose body is gone.
            pending.RemoveAll(press => press.master == first.master || press.master == second.master);
            allyAnswers.RemoveAll(answer => !answer.Item2 || answer.Item2 == first || answer.Item2 == second);
            foreach (var body in new[] { first, second })
                body.AddTimedBuff(RoR2.RoR2Content.Buffs.HiddenInvincibility, combo.duration + 0.4f);
            // The body matching combo.a plays the a half; if first isn't combo.a, second plays it,
            // whatever the order of the presses.
            var a_body = Allavo.Is(first, combo.a) ? first : second;
            var b_body = a_body == first ? second : first;
            Log.Info($"{combo.id}: {a_body.GetUserName()} and {b_body.GetUserName()}");
            // The message carries the combo index and network ids; receiving peers resolve them
            // and call Begin.
            new StartMessage(AllavoCombos.IndexOf(combo), AllavoNet.IdOf(a_body), AllavoNet.IdOf(b_body), point, forward)
                .Send(NetworkDestination.Clients);
        }

        // Every client (and the host, who sent it to them) starts its own half.
        public static void Begin(int comboIndex, CharacterBody a, CharacterBody b, Vector3 target, Vector3 forward)
        {
            // Both halves are tried on every peer, and BeginHalf keeps only the bodies this peer
            // has authority over.
            var combo = AllavoCombos.Get(comboIndex);
            if (combo == null) return;
            BeginHalf(combo, comboIndex, a, combo.a, b, target, forward);
            BeginHalf(combo, comboIndex, b, combo.b, a, target, forward);
        }

        static void BeginHalf(AllavoCombo combo, int comboIndex, CharacterBody body, string character,
                              CharacterBody partner, Vector3 target, Vector3 forward)
        {
            if (!body || !body.hasEffectiveAuthority) return;   // the host's copy of the other body isn't ours
            var main = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            var part = Allavo.CreatePart(combo, character);
            if (!main || part == null) return;
            // The part is filled in before it is handed over, so the state already has its partner
            // and target when it enters.
            part.comboIndex = comboIndex;
            part.partnerId = AllavoNet.IdOf(partner);
            part.target = target;
            part.forward = forward;
            // Death priority lets the part interrupt almost any running state; a refusal is only
            // logged with the current state.
            if (!main.SetInterruptState(part, InterruptPriority.Death))
                Log.Warning($"{combo.id}: {body.GetUserName()} couldn't start their half ({main.state})");
        }
    }
}
