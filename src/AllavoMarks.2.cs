using R2API;
using RoR2;
using RoR2.CharacterSpeech;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    // What kinds of hit a Allavo combo's users can make.
    public static class AllavoMarks
    {
        // How long a "prolonged stun" combo keeps its crowd down.
        public const float longStunDuration = 2f;

        public static DamageAPI.ModdedDamageType longStun;
        public static DamageAPI.ModdedDamageType wind;
        public static DamageAPI.ModdedDamageType finisher;
        public static DamageAPI.ModdedDamageType enton;

        // The crit hits of the two sharingan combos.
        public static DamageAPI.ModdedDamageType sharinganCrit;

        internal static void Init()
        {
            longStun = DamageAPI.ReserveDamageType();
            wind = DamageAPI.ReserveDamageType();
            finisher = DamageAPI.ReserveDamageType();
            enton = DamageAPI.ReserveDamageType();
            sharinganCrit = DamageAPI.ReserveDamageType();

            // The long stuns are put on here rather than in the attack, so each hit on
            // each body is seen.
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        // Tags every hit of the attack with the given mark.
        public static void Mark( BlastAttack attack, DamageAPI.ModdedDamageType mark ) => DamageAPI.AddModdedDamageType( attack, mark );

        public static void Mark( OverlapAttack attack, DamageAPI.ModdedDamageType mark ) => DamageAPI.AddModdedDamageType( attack, mark );

        public static bool Has( DamageInfo damageInfo, DamageAPI.ModdedDamageType mark )
            => damageInfo != null && DamageAPI.HasModdedDamageType( damageInfo, mark );

        private static void OnServerDamageDealt( DamageReport report )
        {
            if( !NetworkServer.active || report?.damageInfo == null || !report.victim || !report.victim.alive )
                return;

            if( DamageAPI.HasModdedDamageType( report.damageInfo, longStun ) )
                SetStateOnHurt.SetStunOnObject( report.victim.gameObject, longStunDuration );
        }
    }
}
