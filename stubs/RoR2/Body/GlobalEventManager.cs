// Stand-in for RoR2's GlobalEventManager (the game): global damage, hit and death events.
using System;
using UnityEngine;

namespace RoR2
{
    public class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager current;

        // The game always has one; a missing one is made on a kept object.
        public static GlobalEventManager instance
        {
            get
            {
                if (!current)
                {
                    var go = new GameObject("GlobalEventManager");
                    DontDestroyOnLoad(go);
                    current = go.AddComponent<GlobalEventManager>();
                }
                return current;
            }
        }

        public static event Action<DamageReport> onCharacterDeathGlobal;
        public static event Action<DamageReport> onServerDamageDealt;

        void Awake() { if (!current) current = this; }
        void OnEnable() => current = this;
        void OnDestroy() { if (current == this) current = null; }

        // On-hit effects come from items; the stand-in holds none, so a hit triggers nothing more.
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }

        internal static void RaiseDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
        internal static void RaiseDeath(DamageReport report)
        {
            onCharacterDeathGlobal?.Invoke(report);
            // A dead body is gone: its master lets go of it, its model stays behind as a corpse
            // (unless it is kept), and the body is destroyed.
            var body = report.victimBody;
            if (!body) return;
            if (body.master) body.master.OnBodyDeath(body);
            var locator = body.modelLocator;
            var model = locator ? locator.modelTransform : null;
            if (model && !locator.dontReleaseModelOnDeath && model.IsChildOf(body.transform))
            {
                model.SetParent(null, true);
                model.gameObject.AddComponent<Corpse>();
            }
            Destroy(body.gameObject);
        }
    }
}
