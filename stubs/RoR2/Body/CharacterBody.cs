// Stand-in for RoR2's CharacterBody (the game): a body's stats, buffs, parts and flags, held as set.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using StandIn;

namespace RoR2
{
    public class CharacterBody : NetworkBehaviour
    {
        // NonLethal: damage leaves the body at 1 health at least (the rival boss holds it while bars remain).
        [Flags]
        public enum BodyFlags : uint { None = 0, IgnoreFallDamage = 1, ImmuneToExecutes = 16, NonLethal = 0x800000 }

        [Serializable]
        public class TimedBuff { public BuffIndex buffIndex; public float timer; }

        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList => instances;
        public static event Action<CharacterBody> onBodyStartGlobal;

        public BodyIndex bodyIndex = BodyIndex.None;
        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool isChampion, isElite;
        public bool isSprinting;
        public float baseMaxHealth = 100f, levelMaxHealth = 30f, baseDamage = 12f, levelDamage = 2.4f;
        public float baseMoveSpeed = 7f, baseCrit = 1f, level = 1f;
        public Transform coreTransform;
        public HurtBox mainHurtBox;
        public float radius = 1f;
        public Texture portraitIcon;

        public float maxHealth { get; private set; }
        public float damage { get; private set; }
        public float moveSpeed { get; private set; }
        public float crit { get; private set; }

        [NonSerialized] CharacterMaster _master;
        public GameObject masterObject { get => _master ? _master.gameObject : null; set => _master = value ? value.GetComponent<CharacterMaster>() : null; }
        public CharacterMaster master => _master;
        public Inventory inventory => _master ? _master.inventory : null;
        public bool isPlayerControlled => _master && _master.playerCharacterMasterController;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();

        // This machine is the host, so every body is run here.
        public bool hasEffectiveAuthority => NetworkServer.active || !NetworkClient.active;

        // A body stands on its own origin; its core is the core transform, or one radius up.
        public Vector3 footPosition => transform.position;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position + Vector3.up * radius;

        // Buff stacks by index, and the timers of timed stacks.
        int[] buffs = new int[0];
        List<TimedBuff> timedBuffs = new List<TimedBuff>();
        [NonSerialized] bool statsDirty = true;

        void Awake() => RecalculateStats();
        void OnEnable() { if (!instances.Contains(this)) instances.Add(this); }
        void OnDisable() => instances.Remove(this);
        void Start() => onBodyStartGlobal?.Invoke(this);

        void FixedUpdate()
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                var t = timedBuffs[i];
                t.timer -= Time.fixedDeltaTime;
                if (t.timer <= 0f) { timedBuffs.RemoveAt(i); RemoveBuff(t.buffIndex); }
            }
            if (statsDirty) RecalculateStats();
            // Held skill buttons fire their skills when ready.
            var input = inputBank;
            var skills = skillLocator;
            if (!input || !skills) return;
            if (input.skill1.down && skills.primary) skills.primary.ExecuteIfReady();
            if (input.skill2.down && skills.secondary) skills.secondary.ExecuteIfReady();
            if (input.skill3.down && skills.utility) skills.utility.ExecuteIfReady();
            if (input.skill4.down && skills.special) skills.special.ExecuteIfReady();
        }

        public int GetBuffCount(BuffIndex index) => index >= 0 && (int)index < buffs.Length ? buffs[(int)index] : 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;

        public void AddBuff(BuffIndex index)
        {
            if (index < 0) return;
            var def = BuffCatalog.GetBuffDef(index);
            if (buffs.Length <= (int)index) Array.Resize(ref buffs, (int)index + 1);
            if (def && !def.canStack && buffs[(int)index] > 0) return;
            buffs[(int)index]++;
            statsDirty = true;
        }
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }

        public void RemoveBuff(BuffIndex index)
        {
            if (GetBuffCount(index) <= 0) return;
            buffs[(int)index]--;
            statsDirty = true;
        }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }

        // A stacking buff gets one more stack with its own timer; a non-stacking one refreshes its timer.
        public void AddTimedBuff(BuffDef def, float duration)
        {
            if (!def || def.buffIndex < 0) return;
            if (!def.canStack)
                foreach (var t in timedBuffs)
                    if (t.buffIndex == def.buffIndex)
                    {
                        t.timer = Mathf.Max(t.timer, duration);
                        return;
                    }
            if (!def.canStack && HasBuff(def)) return;
            AddBuff(def.buffIndex);
            timedBuffs.Add(new TimedBuff { buffIndex = def.buffIndex, timer = duration });
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        // Level scaling plus BoostHp stacks (+10% health each); health gained or lost with the maximum follows it.
        public void RecalculateStats()
        {
            statsDirty = false;
            float oldMax = maxHealth;
            int boost = inventory && RoR2Content.Items.BoostHp ? inventory.GetItemCountPermanent(RoR2Content.Items.BoostHp) : 0;
            if (_master) level = _master.level;
            maxHealth = (baseMaxHealth + levelMaxHealth * (level - 1f)) * (1f + boost * 0.1f) * (_master ? _master.bossHealthMultiplier : 1f);
            damage = baseDamage + levelDamage * (level - 1f);
            moveSpeed = baseMoveSpeed * (isSprinting ? 1.45f : 1f);
            crit = baseCrit;
            var health = healthComponent;
            if (health && oldMax > 0f && health.alive && health.health >= 0f)
                health.Networkhealth = Mathf.Min(maxHealth, maxHealth > oldMax ? health.health + maxHealth - oldMax : health.health);
        }

        public bool RollCrit() => UnityEngine.Random.value * 100f < crit;

        public string GetDisplayName()
        {
            string token = baseNameToken;
            return string.IsNullOrEmpty(token) ? name.Replace("(Clone)", "") : Language.GetString(token);
        }

        public string GetUserName()
        {
            var user = _master && _master.playerCharacterMasterController ? _master.playerCharacterMasterController.networkUser : null;
            return user ? user.userName : GetDisplayName();
        }

        // Hooked by MMHOOK as On.RoR2.CharacterBody.OnSkillActivated.
        public void OnSkillActivated(GenericSkill skill) => global::On.RoR2.CharacterBody.Run(this, skill);
        /// <summary>
        /// Empty in this stub, so a call with no hook attached does nothing. The game's own
        /// OnSkillActivated does work of its own.
        /// </summary>
        internal void OnSkillActivated_Orig(GenericSkill skill) { }

    }
}
