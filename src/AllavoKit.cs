/*
 * Gives the mod's abilities one place to deal damage tagged with echo, find nearby partners and
 * enemies, heal, lengthen or renew buff timers, recharge skills and spawn the game's effects.
 * Damage, healing, buff and effect calls act only on the server. A recharge is sent from the
 * server to clients as a RechargeMessage, which looks the body up again on arrival and applies it
 * only where that body has authority. Init must run first so the echo tag and the message type
 * exist; it also hooks stage start and run end to empty the cooldown table that Ready fills.
 * Loaded prefabs are cached for the life of the process, misses included.
 */
using System.Collections.Generic;
using System.Reflection;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio;

/// <summary>
/// A few shorthand helpers for making more kit quickly.
/// </summary>
public static class AllavoKit
{
    /// <summary>
    /// The tag put on damage the kit deals itself, so hooks can tell it apart from other hits.
    /// </summary>
    public static DamageAPI.ModdedDamageType echo;

    /// <summary>
    /// Registers the echo tag and the recharge message, and clears the cooldown table on
    /// every new stage and at the end of a run.
    /// </summary>
    internal static void Init()
    {
        // Reserved once here. Every Blast and Strike adds this tag and IsEcho reads it, so all
        // three depend on Init having run.
        echo = DamageAPI.ReserveDamageType();

        // Registered so that clients can handle the RechargeMessage that Recharge sends.
        NetworkingAPI.RegisterMessageType<RechargeMessage>();

        // Empties the cooldown table so entries holding objects from a finished stage or run do
        // not linger or gate a new pair.
        Stage.onServerStageBegin += _ => last.Clear();
        Run.onRunDestroyGlobal += _ => last.Clear();
    }

    /// <summary>
    /// Did this many seconds pass since this same pair last went off - call from anything that
    /// fires a lot.
    /// </summary>
    public static bool Ready(object a, object b, string what, float gap)
    {
        // Gaps are measured in Time.fixedTime. The key is the pair plus a label, so the same two
        // objects keep separate cooldowns for different effects. Order matters: (a, b) and (b, a)
        // are separate entries.
        float now = Time.fixedTime;
        var key = (a, b, what);
        // Example: gap 1, last fired at 10.0, now 10.6. Since 0.6 < 1 the result is false and 10.0
        // stays stored; at 11.0 the difference is 1.0, not below the gap, so it fires and stores
        // 11.0.
        if (last.TryGetValue(key, out float at) && now - at < gap) return false;

        last[key] = now;
        // Once more than 2000 entries build up, those idle for over 30 seconds are dropped. A
        // dropped pair is simply ready again, which matches its cooldown as long as gaps stay
        // under 30 seconds.
        if (last.Count > 2000) Prune(now);
        return true;
    }

    private static void Prune(float now)
    {
        // Keys are collected first and removed afterwards, since a dictionary cannot be changed
        // while it is being enumerated.
        var dead = new List<(object a, object b, string what)>();
        foreach (var pair in last)
            if (now - pair.Value > 30f) dead.Add(pair.Key);
        foreach (var key in dead) last.Remove(key);
    }

    /// <summary>
    /// The partners of this character that are close enough to the point.
    /// </summary>
    public static List<CharacterBody> PartnersNear(CharacterBody body, string character,
        Vector3 point, float range)
    {
        var partners = Allavo.Partners(body, character);
        // Compares squared distances to avoid a square root. A partner exactly at range is kept,
        // because only strictly greater distances are removed.
        partners.RemoveAll(partner => (partner.corePosition - point).sqrMagnitude > range * range);
        return partners;
    }

    /// <summary>
    /// The first partner of this character close enough to the point, or null.
    /// </summary>
    public static CharacterBody PartnerNear(CharacterBody body, string character, Vector3 point, float range)
    {
        var near = PartnersNear(body, character, point, range);
        // First means first in the order Allavo.Partners gave, not nearest.
        return near.Count > 0 ? near[0] : null;
    }

    /// <summary>
    /// Is this close enough to that?
    /// </summary>
    public static bool Within(CharacterBody a, CharacterBody b, float range)
        => a && b && (a.corePosition - b.corePosition).sqrMagnitude <= range * range;

    /// <summary>
    /// Was this hit dealt by the kit itself?
    /// </summary>
    public static bool IsEcho(DamageInfo damageInfo)
        => damageInfo != null && DamageAPI.HasModdedDamageType(damageInfo, echo);

    /// <summary>
    /// Is this the damage of something left running rather than a blow landing.
    /// </summary>
    public static bool IsDot(DamageInfo damageInfo)
        => damageInfo != null && (damageInfo.damageType.damageType & DamageType.DoT) != 0;

    /// <summary>
    /// Did this damage come from that kind of thing.
    /// </summary>
    public static bool From(DamageInfo damageInfo, DamageSource source)
        => damageInfo != null && (damageInfo.damageType.damageSource & source) != 0;

    /// <summary>
    /// Is this body burning - ours or anyone's.
    /// </summary>
    public static bool Burning(CharacterBody body)
        => body
           && (body.HasBuff(RoR2Content.Buffs.OnFire)
               || (DLC1Content.Buffs.StrongerBurn && body.HasBuff(DLC1Content.Buffs.StrongerBurn)));

    /// <summary>
    /// Is this body being held in place by something.
    /// </summary>
    public static bool Rooted(CharacterBody body)
        => body && body.HasBuff(RoR2Content.Buffs.Entangle);

    /// <summary>
    /// Is this body here to be hit.
    /// </summary>
    public static bool Alive(CharacterBody body)
        => body && body.healthComponent && body.healthComponent.alive;

    /// <summary>
    /// The team of this body, or the players' team when it has none.
    /// </summary>
    public static TeamIndex TeamOf(CharacterBody body)
        => body && body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;

    /// <summary>
    /// The living bodies close to the point that are enemies of the one named, nearest first.
    /// </summary>
    public static List<CharacterBody> Enemies(CharacterBody of, Vector3 point, float radius)
    {
        var found = new List<CharacterBody>();
        // Set up as a sphere around the point. An angle filter of 180 degrees about the up
        // direction accepts every direction, line of sight is ignored, and results are sorted by
        // distance. A body with no team counts as a player through TeamOf, so its enemies are the
        // players' enemies.
        var search = new BullseyeSearch
        {
            teamMaskFilter = TeamMask.GetEnemyTeams(TeamOf(of)),
            filterByLoS = false,
            searchOrigin = point,
            searchDirection = Vector3.up,
            sortMode = BullseyeSearch.SortMode.Distance,
            maxDistanceFilter = radius,
            maxAngleFilter = 180f
        };
        search.RefreshCandidates();

        // A body can have several hurt boxes. The set keeps only the first, and so nearest, hurt
        // box of each health component, so each body appears once.
        var bodies = new HashSet<HealthComponent>();
        foreach (var hurtBox in search.GetResults())
            if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive
                && hurtBox.healthComponent.body && bodies.Add(hurtBox.healthComponent))
                found.Add(hurtBox.healthComponent.body);
        return found;
    }

    /// <summary>
    /// A blast we deal, tagged as an echo. <c>coefficient</c> is the share of our own damage
    /// it deals; <c>proc</c> its proc coefficient; <c>push</c> the force away from the centre.
    /// Server only.
    /// </summary>
    public static BlastAttack.Result Blast(CharacterBody by, Vector3 at, float radius,
        float coefficient, Vector3 force, DamageType type = DamageType.Generic, float proc = 1f,
        float push = 0f)
    {
        // Returns an empty result off the server or without an attacker, so hit counts are only
        // meaningful on the server.
        if (!NetworkServer.active || !by) return default;

        // Damage is the coefficient times the attacker's current damage stat. With falloff off,
        // 2.5 on a body with 12 damage gives 30 at every distance. The crit is rolled once for the
        // whole blast. Push acts away from the centre, while force is added as-is to every hit.
        var blast = new BlastAttack
        {
            attacker = by.gameObject,
            inflictor = by.gameObject,
            teamIndex = TeamOf(by),
            attackerFiltering = AttackerFiltering.NeverHitSelf,
            position = at,
            radius = radius,
            falloffModel = BlastAttack.FalloffModel.None,
            baseDamage = coefficient * by.damage,
            baseForce = push,
            bonusForce = force,
            crit = by.RollCrit(),
            damageType = type,
            procCoefficient = proc
        };
        // Tagging before Fire makes every hit of this blast carry echo, so damage hooks can
        // recognise it with IsEcho and skip reacting to it again.
        DamageAPI.AddModdedDamageType(blast, echo);
        return blast.Fire();
    }

    /// <summary>
    /// A direct hit on one body, tagged as an echo, with the usual on-hit events raised for it.
    /// Server only.
    /// </summary>
    public static void Strike(CharacterBody by, CharacterBody victim, float coefficient,
        Vector3 force, DamageType type = DamageType.Generic, float proc = 1f)
    {
        // Alive also rules out a null victim or one without a health component, which TakeDamage
        // and the event calls below use.
        if (!NetworkServer.active || !by || !Alive(victim)) return;

        // Aimed at the victim's centre and main hurt box. Damage is worked out as in Blast, with
        // no falloff.
        var damageInfo = new DamageInfo
        {
            attacker = by.gameObject,
            inflictor = by.gameObject,
            damage = coefficient * by.damage,
            crit = by.RollCrit(),
            position = victim.corePosition,
            force = force,
            procCoefficient = proc,
            damageType = type,
            damageColorIndex = DamageColorIndex.Default,
            inflictedHurtbox = victim.mainHurtBox
        };
        DamageAPI.AddModdedDamageType(damageInfo, echo);
        // TakeDamage only applies the damage. The two event calls after it raise on-hit and
        // on-any-hit effects as a landed blow would, using the same damage info, so they see the
        // echo tag too.
        victim.healthComponent.TakeDamage(damageInfo);
        GlobalEventManager.instance.OnHitEnemy(damageInfo, victim.gameObject);
        GlobalEventManager.instance.OnHitAll(damageInfo, victim.gameObject);
    }

    /// <summary>
    /// Static buffer reused and overwritten by every Line call; at most 128 colliders are seen per
    /// call, and any beyond that are not struck.
    /// </summary>
    private static readonly Collider[] lineHits = new Collider[128];

    /// <summary>
    /// Whatever a line sent along the ground catches that isn't on our team, struck once each.
    /// Returns how many were struck.
    /// </summary>
    public static int Line(CharacterBody by, Vector3 from, Vector3 direction,
        float length, float radius, float coefficient, Vector3 push,
        DamageType type = DamageType.Generic)
    {
        if (!NetworkServer.active || !by) return 0;

        // A near-zero direction falls back to world forward so the capsule still has a length.
        direction = direction.sqrMagnitude > 0.0001f ? direction.normalized : Vector3.forward;
        // The capsule spans length units along the direction with the given radius, tests only the
        // precise entity layer, and includes trigger colliders.
        var caught = Physics.OverlapCapsuleNonAlloc(from, from + direction * length, radius,
            lineHits, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);

        var bodies = new HashSet<HealthComponent>();
        var team = TeamOf(by);
        int struck = 0;
        for (int i = 0; i < caught; i++)
        {
            var hurtBox = lineHits[i] ? lineHits[i].GetComponent<HurtBox>() : null;
            var health = hurtBox ? hurtBox.healthComponent : null;
            // Skips colliders without a hurt box, dead or bodiless health, the attacker itself,
            // and any body already struck through another of its hurt boxes.
            if (!health || !health.alive || !health.body || health.body == by
                || !bodies.Add(health)) continue;
            // Teammates are left alone; a body with no team component is struck.
            if (health.body.teamComponent && health.body.teamComponent.teamIndex == team) continue;

            // Strike gets its default proc coefficient of 1, and push is used as a fixed force,
            // not one pointing away from the line.
            Strike(by, health.body, coefficient, push, type);
            struck++;
        }
        return struck;
    }

    /// <summary>
    /// Heals a share of full health, with the medkit glow if asked. Returns what was healed.
    /// </summary>
    public static float Heal(CharacterBody body, float fraction, bool glow = true)
    {
        // A zero or negative fraction heals nothing. The amount asked is a share of full health,
        // e.g. 0.1 of 500 asks for 50; the value returned is what the health component's Heal
        // reports.
        if (!NetworkServer.active || !Alive(body) || fraction <= 0f) return 0f;

        var healed = body.healthComponent.Heal(body.healthComponent.fullHealth * fraction,
            default, true);
        // GameEffect caches the prefab, so the glow is loaded only once. If the prefab is missing,
        // the heal still happens without a glow.
        var glowing = glow ? GameEffect("MedkitHealEffect") : null;
        if (glowing)
            EffectManager.SpawnEffect(glowing, new EffectData
            {
                origin = body.corePosition,
                rootObject = body.gameObject
            }, true);
        return healed;
    }

    /// <summary>
    /// Takes seconds off the recharge of one of this body's skills, on whichever machine
    /// controls it. Server only.
    /// </summary>
    public static void Recharge(CharacterBody body, SkillSlot slot, float seconds)
    {
        // The server does not recharge directly. It sends the body's network id, the slot as an
        // int and the seconds to clients, and each receiver decides in RechargeHere.
        if (!NetworkServer.active || !body || seconds <= 0f) return;

        new RechargeMessage(AllavoNet.IdOf(body), (int)slot, seconds).Send(NetworkDestination.Clients);
    }

    /// <summary>
    /// Runs the recharge where the body has authority, if the skill isn't already full.
    /// </summary>
    internal static void RechargeHere(CharacterBody body, SkillSlot slot, float seconds)
    {
        // Every client gets the message, so the authority check limits the recharge to the machine
        // that runs this body's skills. A body that was not found ends here as null.
        if (!body || !body.hasEffectiveAuthority || !body.skillLocator) return;

        var skill = body.skillLocator.GetSkill(slot);
        // Only a skill below its maximum stock is recharged.
        if (skill && skill.stock < skill.maxStock) skill.RunRecharge(seconds);
    }

    /// <summary>
    /// Looked up once by name, public or not, because Stretch and Renew need the body's list of
    /// timed buffs. If the field is not found this is null, and those methods do nothing.
    /// </summary>
    static readonly System.Reflection.FieldInfo timedBuffsField
        = typeof(CharacterBody).GetField("timedBuffs", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

    /// <summary>
    /// Puts seconds onto every running timer of a buff rather than starting a new one.
    /// </summary>
    public static void Stretch(CharacterBody body, BuffDef buff, float seconds)
    {
        if (!NetworkServer.active || !buff || buff.buffIndex == BuffIndex.None) return;

        var buffs = Timed(body);
        if (buffs == null) return;

        // Every timer of that buff gains the same seconds: timers at 2 and 5 with 3 added become 5
        // and 8. No timer is created when none is running.
        foreach (var held in buffs)
            if (held.buffIndex == buff.buffIndex) held.timer += seconds;
    }

    /// <summary>
    /// Sets every running timer of a buff to at least this many seconds, and returns how many
    /// timers there were - none when the buff isn't running.
    /// </summary>
    public static int Renew(CharacterBody body, BuffDef buff, float seconds)
    {
        if (!NetworkServer.active || !buff || buff.buffIndex == BuffIndex.None) return 0;

        var buffs = Timed(body);
        if (buffs == null) return 0;

        int counted = 0;
        foreach (var held in buffs)
            if (held.buffIndex == buff.buffIndex)
            {
                // Only ever raises a timer. Timers at 2 and 9 renewed to 5 become 5 and 9; both
                // count, so the result is 2.
                held.timer = Mathf.Max(held.timer, seconds);
                counted++;
            }
        return counted;
    }

    /// <summary>
    /// The body's timed buffs, read by reflection, or null.
    /// </summary>
    private static List<CharacterBody.TimedBuff> Timed(CharacterBody body)
    {
        if (!body) return null;
        // The cast gives null if the field holds anything other than this list type.
        return timedBuffsField?.GetValue(body) as List<CharacterBody.TimedBuff>;
    }

    /// <summary>
    /// Cooldown times for Ready, keyed by the two objects and the label; the objects are compared
    /// by their own equality.
    /// </summary>
    private static readonly Dictionary<(object, object, string), float> last = new();
    /// <summary>
    /// Prefabs by full path, including nulls for paths not found, so a missing one is warned about
    /// once and not looked up again.
    /// </summary>
    private static readonly Dictionary<string, GameObject> loaded = new();

    /// <summary>
    /// An effect from the game's own effects.
    /// </summary>
    public static GameObject GameEffect(string name)
        => Load("Prefabs/Effects/" + name);

    /// <summary>
    /// One of the game's temporary visual effects.
    /// </summary>
    public static GameObject GameVisual(string name)
        => Load("Prefabs/TemporaryVisualEffects/" + name);

    /// <summary>
    /// Loads a prefab of the game's once and caches it, warning when it isn't found.
    /// </summary>
    private static GameObject Load(string path)
    {
        if (loaded.TryGetValue(path, out var prefab)) return prefab;

        // A load that throws is treated the same as one that finds nothing.
        try { prefab = LegacyResourcesAPI.Load<GameObject>(path); }
        catch (System.Exception) { prefab = null; }
        
        if (!prefab) Log.Warning($"kit: the game's {path} wasn't found");
        loaded[path] = prefab;
        return prefab;
    }

    /// <summary>
    /// Spawns an effect for everyone. Server only.
    /// </summary>
    public static void Effect(GameObject prefab, Vector3 at, float scale = 1f,
        Quaternion? rotation = null, Vector3? start = null)
    {
        if (!prefab || !NetworkServer.active) return;

        // Without a rotation the effect uses identity. Start is set only when given, for effects
        // that run from a start point to the origin.
        EffectData effect = new()
        {
            origin = at,
            scale = scale,
            rotation = rotation ?? Quaternion.identity
        };
        if (start.HasValue) effect.start = start.Value;
        // The true argument has the effect transmitted to clients as well.
        EffectManager.SpawnEffect(prefab, effect, true);
    }
}

internal class RechargeMessage : INetMessage
{
    private NetworkInstanceId body;
    private int slot;
    private float seconds;

    /// <summary>
    /// Used when a message is read; Deserialize then fills the fields.
    /// </summary>
    public RechargeMessage() { }

    public RechargeMessage(NetworkInstanceId body, int slot, float seconds)
    {
        this.body = body;
        this.slot = slot;
        this.seconds = seconds;
    }

    /// <summary>
    /// Written and read in the same order: id, slot, seconds. Changing one side without the other
    /// breaks reading.
    /// </summary>
    public void Serialize(NetworkWriter writer)
    {
        writer.Write(body);
        writer.Write(slot);
        writer.Write(seconds);
    }

    public void Deserialize(NetworkReader reader)
    {
        body = reader.ReadNetworkId();
        slot = reader.ReadInt32();
        seconds = reader.ReadSingle();
    }

    /// <summary>
    /// The body is looked up again from its id on the receiving machine; RechargeHere returns early
    /// if that finds nothing.
    /// </summary>
    public void OnReceived()
        => AllavoKit.RechargeHere(AllavoNet.FindBody(body), (SkillSlot)slot, seconds);
}
