/*
 * Runs a multi-bar boss on the server. FixedUpdate moves the death drop table aside, sends the
 * guard, tallies recent damage, keeps the body on ground, and starts a change once health falls to
 * 1 while bars remain. BeginChange pins health to 1, adds Immune and enters the transition state;
 * PhaseTwo, called by that state or by the timeout, raises max health, and the refill in
 * FixedUpdate ends in Unguard. Incoming hits are capped and scaled down against the decaying
 * damage tally, and two messages replay phase and guard on clients through Shown and ShownGuard.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
namespace DravaRio {
        // The bar has one life: `phaseTwoHealth` past its first form's 1.0,
        // or past `phaseThreeHealth` per step when it is asked to keep
        // going. Spent bars run the change. Far between, the lead wears off
        // the pity: the raw hit scales up while `AllavoRivalBoss` reads the
        // rival's pace and feeds this damage's beat into it.
        public class AllavoRivalBoss : MonoBehaviour, IOnIncomingDamageServerReceiver {
                // The shortcut again: one more bar takes at least this long.
                public const float shortestBar = 30f;
                // How far back the lead is tallied.
                const float guardMemory = 4f;
                // The boost never falls to a scratch, however long the lead wears on.
                const float guardFloor = 0.1f;
                // One hit never takes more than this, whatever it carried.
                const float biggestBlow = 0.05f;
                // The tally of recent damage, as a share of one life.
                float recentLoss;

                /// <summary>
                /// Scales the free damage allowance in OnIncomingDamageServer. Values under 1 count
                /// as 1, so it can only loosen the throttle: 2 doubles how much recent loss passes
                /// unscaled.
                /// </summary>
                public float paceBoost = 1f;
                /// <summary>
                /// Looked up once by reflection from a non-public field. When the field is missing
                /// this stays null and ForgetBiggestLife does nothing.
                /// </summary>
                static readonly FieldInfo memoriesField = typeof(BossGroup)
                        .GetField("bossMemories", BindingFlags.Instance | BindingFlags.NonPublic);
                /// <summary>
                /// -1 marks no reading yet. Any full health of at least 1 differs from -1 by more
                /// than 0.5, so the first Pace always takes its reset branch and tallies nothing
                /// from a stale baseline.
                /// </summary>
                float lastHealth = -1f;
                float lastFull = -1f;
                public int phase { get; private set; } = 1;
                // The guard, shown to everyone: negative clears it, else
                // a share of one life to hold off and the color it shows in.
                public float guard { get; private set; } = -1f;
                public Color guardColor { get; private set; } = new Color(1f, 0.78f, 0.22f);
                /// <summary>
                /// Start values for SendGuard's comparisons. guardColorSent starts as the default
                /// color, so the first server tick always sends the initial -1 and its color.
                /// </summary>
                float guardSent = -1f;
                float guardSentAt = -10f;
                /// <summary>
                /// Queued on the Body state machine when the first change starts; from phase 2 on,
                /// transitionStateThree is used instead (see ChangeState). Left empty, the change
                /// ends by the changeTime timer.
                /// </summary>
                public EntityStates.SerializableEntityStateType transitionState;
                public string phaseTwoNameToken;
                public string phaseTwoSubtitleToken;
                // The next life, and when it is asked to keep going.
                public float phaseTwoHealth = 1f;
                /// <summary>
                /// Total bars. Changes happen only while phase &lt; phaseCount, so 2 gives one
                /// change and 3 gives two.
                /// </summary>
                public int phaseCount = 2;
                public float phaseThreeHealth = 1f;
                public EntityStates.SerializableEntityStateType transitionStateThree;
                public string phaseThreeNameToken;
                public string phaseThreeSubtitleToken;
                /// <summary>
                /// Seconds before PhaseTwo is forced when no transition state is set. longestChange
                /// is the timeout when one is set, and fillTime is how long the refill to full
                /// health takes.
                /// </summary>
                public float changeTime = 2f;
                public float longestChange = 20f;
                public float fillTime = 1.2f;
                // Told to a client: the ones the host reads, but a guard the client
                // came to late would show a beat the hit it clears never does.
                public void SetGuard(float share, Color color) {
                        // Server only. Any negative share becomes -1 and others are clamped into
                        // 0..1, so 1.4 becomes 1; the next FixedUpdate's SendGuard forwards it.
                        if (!NetworkServer.active) return;
                        guard = share < 0f ? -1f : Mathf.Clamp01(share);
                        guardColor = color;
                }

                internal void ShownGuard(float share, Color color) {
                        guard = share;
                        guardColor = color;
                }

                /// <summary>
                /// Skips a send when the share (within 0.001) and the color are unchanged. A share
                /// strictly between 0 and 1 with the same color is held back for 0.1 s after the
                /// last send, with guardFloor reused as seconds, while clears, full guards and
                /// color changes go out at once. A held value is still sent on the first tick past
                /// the interval.
                /// </summary>
                void SendGuard() {
                        if (Mathf.Abs(guard - guardSent) < 0.001f && guardColor == guardColorSent) return;
                        if (guard > 0f && guard < 1f && guardSent >= 0f && guardColor == guardColorSent
                            && Time.time - guardSentAt < guardFloor) return;
                        guardSent = guard;
                        guardColorSent = guardColor;
                        guardSentAt = Time.time;
                        if (body == null) return;
                        new RivalGuardMessage(AllavoNet.IdOf(body), guard, guardColor)
                                .Send(R2API.Networking.NetworkDestination.Clients);
                }

                Color guardColorSent;

                /// <summary>
                /// onBeforeChange fires before health is pinned and the state is entered. onChange
                /// fires from Shown on entering a change, on the server and on each client;
                /// onPhaseTwo and onPhaseThree fire once per newly entered phase.
                /// </summary>
                public event Action<AllavoRivalBoss> onChange;
                public event Action<AllavoRivalBoss> onBeforeChange;
                public event Action<AllavoRivalBoss> onPhaseTwo;
                public event Action<AllavoRivalBoss> onPhaseThree;

                /// <summary>
                /// Set from the body's DeathRewards on each tick it has a table, or by
                /// SetRewardTable; a null table never overwrites it.
                /// </summary>
                public PickupDropTable rewardTable { get; private set; }
                HealthComponent health;
                // The rewards sit in the dying form's DeathRewards while it dies.
                public void SetRewardTable(PickupDropTable table) {
                        if (table) rewardTable = table;
                }

                public CharacterBody body { get; private set; }
                /// <summary>
                /// True from BeginChange until PhaseTwo's Shown(next, false). While it is set, Pace
                /// tallies nothing and no new change starts.
                /// </summary>
                public bool changing { get; private set; }

                    // Waits for a spent bar to be read: the boss panel only reads it again
                    // when the group changes hands.
                float changeTimer;
                // 0 once unguarded: the form's DeathRewards is the boss's when it dies.
                float filling;
                // How long with no ground under it counts as lost.
                const float lostAfter = 0.15f;
                /// <summary>
                /// Caches the body and health; FixedUpdate bails out when health was not found. The
                /// 0x800000 bit ORed in here is cleared by Unguard only after the last phase's
                /// refill.
                /// </summary>
                void Awake() {
                        body = GetComponent<CharacterBody>();
                        health = GetComponent<HealthComponent>();
                        // The arena point its leash measures from is its own.
                        if (body) body.bodyFlags |= (CharacterBody.BodyFlags)0x800010;
                        // Never taken by the knockup dummy while changing.
                        var models = GetComponent<ModelLocator>();
                        if (models) models.dontReleaseModelOnDeath = true;
                }
                /// <summary>
                /// Last foot position seen standing on ground. hasSafe stays false until the first
                /// grounded tick, and until then KeepInside never moves the body.
                /// </summary>
                Vector3 lastSafe;
                bool hasSafe;
                float lostFor;

                /// <summary>
                /// Every enabled boss, added and removed by OnEnable and OnDisable, so the list
                /// never holds a disabled one.
                /// </summary>
                internal static readonly List<AllavoRivalBoss> instances = new List<AllavoRivalBoss>();

                void OnEnable() {
                        instances.Add(this);
                }

                void OnDisable() {
                        instances.Remove(this);
                }

                void FixedUpdate() {
                        if (!NetworkServer.active || !health) return;
                        // The drop table is moved into rewardTable and cleared on DeathRewards
                        // every tick, so a table assigned later is caught on the next tick.
                        var deaths = GetComponent<DeathRewards>();
                        if (deaths && deaths.bossDropTable) {
                                rewardTable = deaths.bossDropTable;
                                deaths.bossDropTable = null;
                        }
                        SendGuard();
                        Pace();
                        KeepInside();
                        // Right after PhaseTwo health is still 1, so without the filling check the
                        // next tick would start another change during the refill.
                        if (phase < phaseCount && !changing && filling <= 0f && health.alive
                            && health.health <= 1f) BeginChange();
                        if (changing) {
                                changeTimer += Time.fixedDeltaTime;
                                var toward = ChangeState;
                                // One that asked to be called on time keeps its own clock: a
                                // shorter one convicts it of falling over instead. Bodies
                                // without a state machine never get here to ask.
                                float wait = toward.stateType != null ? longestChange : changeTime;
                                // With no transition state, changeTime 2 and a 0.02 s step,
                                // PhaseTwo runs on the 100th tick. With a state set, the wait
                                // lasts up to longestChange; a state calling PhaseTwo earlier sets
                                // changing false and stops this timer.
                                if (changeTimer >= wait) {
                                        if (toward.stateType != null) Log.Warning("rival " + name
                                                + ": its change never called PhaseTwo, the next phase comes anyway");
                                        PhaseTwo();
                                }
                        }
                        if (filling > 0f) {
                                // The refill spreads full health over fillTime: at a 0.02 s step
                                // and fillTime 1.2, each tick adds 1/60 of full health. The last
                                // step is trimmed to what remains, and Unguard then sets health
                                // exactly to full.
                                var step = Mathf.Min(filling, Time.fixedDeltaTime);
                                filling -= step;
                                health.Networkhealth = Mathf.Min(health.fullHealth,
                                    health.health + health.fullHealth * step / Mathf.Max(0.01f, fillTime));
                                if (filling <= 0f) Unguard();
                        }
                }

                // Where the body last stood with ground under it, the last fight
                // included. Nothing under it for long goes back there.
                void KeepInside() {
                        // Casts 500 units down from 1.5 above the feet, against world geometry
                        // only. Ground resets the timer, and a grounded motor refreshes lastSafe.
                        // With no ground, the body is moved only after its feet stay below floor
                        // for lostAfter seconds. Example: an arena pool at y 0 gives floor -10, so
                        // a body at y -12 over nothing goes back after 0.15 s; without an arena,
                        // floor is 40 below lastSafe.
                        var motor = body ? body.characterMotor : null;
                        if (!motor || !health.alive) return;
                        Vector3 foot = body.footPosition;

                        bool ground = Physics.Raycast(foot + Vector3.up * 1.5f, Vector3.down, 500f,
                            LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                        // Down past the arena floor, the falling position is tracked
                        // at the arena's own height.
                        var arena = AllavoArena.current;
                        float floor = arena != null && arena.poolRadius > 0f
                                ? arena.pool.y - 10f
                                : lastSafe.y - 40f;
                        if (ground) {
                                lostFor = 0f;
                                if (motor.isGrounded) { lastSafe = foot; hasSafe = true; }
                                return;
                        }
                        if (!hasSafe || foot.y > floor) { lostFor = 0f; return; }

                        lostFor += Time.fixedDeltaTime;
                        if (lostFor < lostAfter) return; //a ledge, not a loss
                        lostFor = 0f;
                        Log.Warning($"rival {name}: no ground under it at {foot:0.0}, put back at {lastSafe:0.0}");
                        // TeleportHelper rewinds the motor too: a SetPosition in
                        // its wake breaks replication on a character body.
                        TeleportHelper.TeleportBody(body, lastSafe + Vector3.up * 0.5f);
                        // Zeroed so the speed built up while falling does not carry on from the
                        // restored spot.
                        motor.velocity = Vector3.zero;
                }

                /// <summary>
                /// Ends the refill: health is set exactly to full and the Immune added by
                /// BeginChange is removed. Only on the last phase is the bit set in Awake cleared,
                /// so earlier phases keep it.
                /// </summary>
                void Unguard() {
                        health.Networkhealth = health.fullHealth;
                        if (body.HasBuff(RoR2Content.Buffs.Immune)) body.RemoveBuff(RoR2Content.Buffs.Immune);
                        // The bar stays while the life after the last pours out:
                        // the boss panel reads it again once the group changes hands.
                        if (phase >= phaseCount) body.bodyFlags &= ~(CharacterBody.BodyFlags)0x800000;
                }

                /// <summary>
                /// Phase 1 uses transitionState; phase 2 and later use transitionStateThree.
                /// </summary>
                EntityStates.SerializableEntityStateType ChangeState => phase >= 2 ? transitionStateThree : transitionState;

                /// <summary>
                /// Keeps recentLoss as a decaying sum of health lost per tick, as a share of full
                /// health. Each tick multiplies it by e^(-dt/4), so a loss counts about 37% after 4
                /// s. Drops during a change or refill are not tallied, and a change in full health
                /// over 0.5 only resets the baseline for that tick.
                /// </summary>
                void Pace() {
                        var full = Mathf.Max(1f, health.fullHealth);
                        recentLoss *= Mathf.Exp(-Time.fixedDeltaTime / guardMemory);
                        // Each life fought is the same stroke: read against the
                        // new one's fraction, the same swing would outgrow it.
                        if (Mathf.Abs(full - lastFull) > 0.5f) { lastFull = full; lastHealth = health.health; return; }
                        if (lastHealth >= 0f && !changing && filling <= 0f
                            && health.health < lastHealth)
                                recentLoss += (lastHealth - health.health) / full;
                        lastHealth = health.health;
                }

// The bar the boss draws is eased toward its largest observation of this
// boss's max health: the audience's strokes have to stand above the boost,
// or the bar ignores the rest of them and the draws stop too. One the
// team wears off between strokes, or an earlier life's.
static void ForgetBiggestLife(BossGroup group) {
        // Zeroes maxObservedMaxHealth on every boss memory of the group through reflection. Each
        // element is written back into the array, so the change sticks even when the elements are
        // value types. A missing field stops the loop, and any exception is logged and swallowed.
        if (memoriesField == null || !group) return;
        try {
                var memories = memoriesField.GetValue(group) as Array;
                if (memories == null) return;
                for (int i = 0; i < memories.Length; i++) {
                        var memory = memories.GetValue(i);
                        if (memory == null) continue;
                        var biggest = memory.GetType().GetField(
                                "maxObservedMaxHealth", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                        if (biggest == null) return;
                        biggest.SetValue(memory, 0f);
                        memories.SetValue(memory, i);
                }
        } catch (Exception e) { Log.Warning("rival: the boss bar's memory: " + e.Message); }
}

                // Unnamed on the server: the host's own stroke full-strength is the shape
                // that reaches the bar, and its listener is damaging the host.
                public void OnIncomingDamageServer(DamageInfo damageInfo) {
                        // Changes damageInfo.damage in place before the hit lands. Every hit is
                        // first capped at 5% of full health, counting full health as at least 1,
                        // so 500 on a 10000 bar.
                        if (damageInfo == null || !health) return;
                        // A beat measures against the life it strikes, and one that
                        // clears grows by its own fraction: bigger laws the whole run.
                        damageInfo.damage = Mathf.Min(damageInfo.damage,
                                Mathf.Max(1f, health.fullHealth) * biggestBlow);
                        // If recentLoss exceeds the free allowance, damage is multiplied by
                        // (allowance/recentLoss)^2, never below guardFloor. Loss at twice the
                        // allowance gives 0.25; at four times it gives 0.0625, which is raised to
                        // 0.1.
                        float freeLoss = 0.13333334f * Mathf.Max(1f, paceBoost);
                        if (recentLoss <= freeLoss) return;
                        float k = freeLoss / recentLoss;
                        damageInfo.damage *= Mathf.Max(guardFloor, k * k);
                }
                /// <summary>
                /// Also checks server, remaining bars, body and life, so repeated calls while
                /// changing do nothing. After the hooks, the timer resets, health is pinned to at
                /// most 1, Immune is added and the transition state is queued; Shown(phase, true)
                /// then sets changing and fires onChange before clients are told.
                /// </summary>
                public void BeginChange() {
                        if (!NetworkServer.active || phase >= phaseCount || changing
                            || !body || !health.alive) return;
                        // The hooks' own work first: their attacks halve while a body is
                        // changing, THEN one is asked to begin - not the other way round.
                        try { onBeforeChange?.Invoke(this); }
                        catch (Exception e) { Log.Error($"rival {name}: before its change: {e}"); }
                        changeTimer = 0f;
                        if (health.health > 1f) health.Networkhealth = 1f; //one bar left
                        body.AddBuff(RoR2Content.Buffs.Immune);
                        var toward = ChangeState;
                        if (toward.stateType != null) {
                                var states = EntityStateMachine.FindByCustomName(
                                    gameObject, "Body");
                                if (states) states.SetNextState(EntityStateCatalog.InstantiateState(ref toward));
                        }
                        Log.Info($"rival {name}: bar {phase} of {phaseCount} is spent, it changes");
                        Shown(phase, true);
                        new RivalPhaseMessage(AllavoNet.IdOf(body), phase, true)
                                .Send(NetworkDestination.Clients);
                }

                /// <summary>
                /// Advances one phase. Only a next phase of 3 uses phaseThreeHealth; every other
                /// uses phaseTwoHealth. Max health grows only when that multiplier exceeds 1, by
                /// topping up BoostHp stacks.
                /// </summary>
                public void PhaseTwo() {
                        if (!NetworkServer.active || phase >= phaseCount || !body) return;
                        int next = phase + 1;
                        float to = next == 3 ? phaseThreeHealth : phaseTwoHealth;
                        if (to > 1f && body.inventory) {
                                // Added up the way the aspect stacks them, so the
                                // stat sheet reads back exactly what was meant.
                                int have = body.inventory.GetItemCountPermanent(RoR2Content.Items.BoostHp);
                                // The formula treats each stack as +10%. With none held and a
                                // target of 2, want is (2-1)*10 = 10. Holding 10 (x2) with a
                                // target of 1.5 gives (3-1)*10 = 20, so 10 more are given. Stacks
                                // are never removed when want is lower.
                                int want = Mathf.RoundToInt((((1f + have * 0.1f) * to) - 1f) * 10f);
                                if (want > have) body.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, want - have);
                        }
                        // Health is 1 here. filling makes FixedUpdate refill it over fillTime and
                        // blocks a new change until then; a fillTime of 0 or less goes straight to
                        // Unguard below.
                        filling = fillTime;
                        Log.Info($"rival {name}: phase {next} of {phaseCount}");
                        Shown(next, false);
                        new RivalPhaseMessage(AllavoNet.IdOf(body), next, false)
                                .Send(NetworkDestination.Clients);
                        if (fillTime <= 0f) Unguard();
                }

                // One form at a time: each phase's BossGroup is the bar for its own.
                internal void Shown(int newPhase, bool nowChanging) {
                        // Applies a phase and changing pair on the server and on clients alike.
                        // onChange fires only on the switch into changing. Renaming, stat refresh
                        // and phase events happen only when the phase newly becomes 2 or 3, so a
                        // repeated message changes nothing, and BeginChange's same-phase call
                        // returns after onChange. Empty tokens leave the current name or subtitle.
                        bool started = nowChanging && !changing;
                        bool secondLife = newPhase == 2 && phase != 2;
                        bool thirdLife = newPhase == 3 && phase != 3;
                        phase = newPhase;
                        changing = nowChanging;
                        if (started) onChange?.Invoke(this);
                        if (!secondLife && !thirdLife) return;
                        string nameToken = thirdLife ? phaseThreeNameToken : phaseTwoNameToken;
                        string subtitle = thirdLife ? phaseThreeSubtitleToken : phaseTwoSubtitleToken;
                        if (!string.IsNullOrEmpty(nameToken)) body.baseNameToken = nameToken;
                        if (!string.IsNullOrEmpty(subtitle)) body.subtitleNameToken = subtitle;
                        body.MarkAllStatsDirty();
                        if (thirdLife) onPhaseThree?.Invoke(this);
                        else onPhaseTwo?.Invoke(this);
                        // The widget reads its boss's observed maximum to ease its
                        // display toward it - which would leave the bar full and
                        // drain away instead of starting at full: reset every
                        // group this body's squad belongs to.
                        var master = body.master;
                        // Only groups whose combat squad contains this body's master are reset, so
                        // other bosses' bars are untouched; a body without a master resets none.
                        foreach (var group in InstanceTracker.GetInstancesList<BossGroup>()) {
                                if (master && group.combatSquad && group.combatSquad.ContainsMember(master)) {
                                        group.ResetBossBar();
                                        ForgetBiggestLife(group);
                                }
                        }
                }
                }

/// <summary>
/// Carries the body's network id, the phase and the changing flag; Deserialize reads them in the
/// same order Serialize writes them.
/// </summary>
internal class RivalPhaseMessage : INetMessage, ISerializableObject {
        NetworkInstanceId bodyId;
        int phase;
        bool changing;
        public RivalPhaseMessage() { }
        public RivalPhaseMessage(NetworkInstanceId bodyId, int phase, bool changing) {
                this.bodyId = bodyId; this.phase = phase; this.changing = changing;
        }
        public void Serialize(NetworkWriter writer) {
                writer.Write(bodyId); writer.Write(phase); writer.Write(changing);
        }
        public void Deserialize(NetworkReader reader) {
                bodyId = reader.ReadNetworkId(); phase = reader.ReadInt32(); changing = reader.ReadBoolean();
        }
        public void OnReceived() {
                // The server already applied the state when it sent this. Clients find the body by
                // its id and replay the state through Shown, including its renaming and events.
                if (NetworkServer.active) return;
                var body = AllavoNet.FindBody(bodyId);
                var boss = body ? body.GetComponent<AllavoRivalBoss>() : null;
                if (boss) boss.Shown(phase, changing);
        }
}

// The guard as the clients see it: the host's own holds it in effect,
// each hit read against its own tallies, and dpstracker reads what the
// host shows - which holds off nothing.
internal class RivalGuardMessage : INetMessage, ISerializableObject {
        /// <summary>
        /// Same shape as the phase message but with the guard share and a Color32, so the color
        /// travels at byte precision.
        /// </summary>
        NetworkInstanceId bodyId;
        float share;
        Color32 color;
        public RivalGuardMessage() { }
        public RivalGuardMessage(NetworkInstanceId bodyId, float share, Color color) {
                this.bodyId = bodyId; this.share = share; this.color = color;
        }
        public void Serialize(NetworkWriter writer) {
                writer.Write(bodyId); writer.Write(share); writer.Write(color);
        }
        public void Deserialize(NetworkReader reader) {
                bodyId = reader.ReadNetworkId(); share = reader.ReadSingle(); color = reader.ReadColor32();
        }
        public void OnReceived() {
                // The host set its own guard through SetGuard. Clients store the share as sent,
                // without clamping.
                if (NetworkServer.active) return;
                var body = AllavoNet.FindBody(bodyId);
                var boss = body ? body.GetComponent<AllavoRivalBoss>() : null;
                if (boss) boss.ShownGuard(share, color);
        }
}
}
