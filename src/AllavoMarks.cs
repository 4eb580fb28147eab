/*
 * Reserves five modded damage types, lets blast and overlap attacks be tagged with them, and lets
 * damage be tested for them. A server damage hook stuns a living victim for two seconds whenever
 * the damage carries the long-stun mark. Init must run before Mark or Has are used, because the
 * fields are unset until then.
 */
using R2API;
using RoR2;
using UnityEngine.Networking;

namespace DravaRio {

  // Damage types of our own.
  public static class AllavoMarks {
    public const float longStunDuration = 2f;

    public static DamageAPI.ModdedDamageType longStun;
    public static DamageAPI.ModdedDamageType wind;
    public static DamageAPI.ModdedDamageType finisher;
    public static DamageAPI.ModdedDamageType enton;
    public static DamageAPI.ModdedDamageType sharinganCrit;

    internal static void Init() {
      longStun = DamageAPI.ReserveDamageType();
      wind = DamageAPI.ReserveDamageType();
      finisher = DamageAPI.ReserveDamageType();
      enton = DamageAPI.ReserveDamageType();
      sharinganCrit = DamageAPI.ReserveDamageType();

      // Calling Init twice would reserve a fresh set of types and hook the handler a second time.
      GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
    }

    public static void Mark(BlastAttack attack, DamageAPI.ModdedDamageType mark) => DamageAPI.AddModdedDamageType(attack, mark);
    public static void Mark(OverlapAttack attack, DamageAPI.ModdedDamageType mark) => DamageAPI.AddModdedDamageType(attack, mark);
    public static bool Has(DamageInfo damageInfo, DamageAPI.ModdedDamageType mark) => damageInfo != null && DamageAPI.HasModdedDamageType(damageInfo, mark);

    private static void OnServerDamageDealt(DamageReport report) {
      // Only the server applies the stun, and missing or dead victims are skipped.
      if (!NetworkServer.active || report?.damageInfo == null || !report.victim || !report.victim.alive) return;
      if (DamageAPI.HasModdedDamageType(report.damageInfo, longStun))
        SetStateOnHurt.SetStunOnObject(report.victim.gameObject, longStunDuration);
    }
  }
}
