// Stand-in for RoR2's HealthComponent and HurtBox (the game): health held per body, damage applied with the game's events.
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health = -1f;
        public CharacterBody body => GetComponent<CharacterBody>();

        public float fullHealth => body ? body.maxHealth : Mathf.Max(health, 1f);
        public float fullCombinedHealth => fullHealth;
        public bool alive => health > 0f;
        public float Networkhealth { get => health; set => health = value; }

        // Until set, a component starts at full health.
        void Start() => Fill();
        void Fill() { if (health < 0f) health = fullHealth; }

        // Damage on the server: receivers may change it first; HiddenInvincibility or Immune rejects it, ignored fall damage is dropped.
        public void TakeDamage(DamageInfo damageInfo)
        {
            Fill();
            if (damageInfo == null || !alive) return;
            foreach (var receiver in GetComponents<IOnIncomingDamageServerReceiver>()) receiver.OnIncomingDamageServer(damageInfo);
            var b = body;
            if (b && (b.HasBuff(RoR2Content.Buffs.HiddenInvincibility) || b.HasBuff(RoR2Content.Buffs.Immune)))
                damageInfo.rejected = true;
            if (damageInfo.rejected) return;
            if ((damageInfo.damageType.damageType & DamageType.FallDamage) != 0 && b
                && ((b.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0 || b.HasBuff(JunkContent.Buffs.IgnoreFallDamage)))
                return;

            float before = health;
            float dealt = Mathf.Max(0f, damageInfo.damage * (damageInfo.crit ? 2f : 1f));
            float floor = (damageInfo.damageType.damageType & DamageType.NonLethal) != 0
                || (b && (b.bodyFlags & CharacterBody.BodyFlags.NonLethal) != 0) ? 1f : 0f;
            health = Mathf.Max(Mathf.Min(floor, before), before - dealt);
            var report = new DamageReport(damageInfo, this, dealt, before);
            GlobalEventManager.RaiseDamageDealt(report);
            if (health <= 0f) GlobalEventManager.RaiseDeath(report);
        }

        // Adds up to full health; gives what was really added.
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            Fill();
            if (!alive || amount <= 0f) return 0f;
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
    }

    public class HurtBoxGroup : MonoBehaviour { }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour { }
}
