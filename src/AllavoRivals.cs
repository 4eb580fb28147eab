/*
 * Keeps a registry of rival bosses, one per pair and side, and a registry of per-character mastery
 * callbacks. On the server, the death of a rival boss is matched to its entry by master index.
 * Every player whose character is on the other side is then paid through that character's
 * callback, and the gain is announced in chat. The class also registers the rival network messages
 * and sets the reward texts on load and on language change. Console commands list the registered
 * rivals and let you inspect or push the live rival bosses.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using static DravaRio.AllavoBook;

namespace DravaRio
{
    //the Final Valley's rivals the mods bring, one per pair and side, and what beating one pays: every player on a character of the
    //other side gets levels of mastery, through what its mod registered for it (RegisterMastery).
    public static class AllavoRivals
    {
        /// <summary>
        /// tier is the pair's place in AllavoValley.pairOrder, or one past its end for an unknown
        /// pair. naruto holds the side.
        /// </summary>
        public sealed class Rival { public string pair; public bool naruto; public GameObject masterPrefab; public int tier; }
        public const int rewardLevels = 5;
        const string rewardToken = "QUANENIA_ALLAVO_RIVAL_REWARD";

        static readonly List<Rival> rivals = new List<Rival>();
        /// <summary>
        /// naruto records the side a character plays on. addLevels receives the player's master and
        /// a level count, and its return is what gets logged and announced.
        /// </summary>
        sealed class Mastery { public bool naruto; public Func<CharacterMaster, int, int> addLevels; }
        static readonly Dictionary<string, Mastery> masteries = new Dictionary<string, Mastery>();

        public static IReadOnlyList<Rival> All => rivals;

        internal static void Init()
        {
            NetworkingAPI.RegisterMessageType<RivalPhaseMessage>();
            NetworkingAPI.RegisterMessageType<RivalGuardMessage>();
            AllavoGuardBar.Init();
            GlobalEventManager.onCharacterDeathGlobal += OnCharacterDeath;
            // Texts runs on load and on every language change, so the reward tokens exist in
            // whichever language is current.
            Language.onCurrentLanguageChanged += Texts;
            RoR2Application.onLoad += Texts;               //and on first load
        }

        public static void RegisterMastery(string character, bool naruto, Func<CharacterMaster, int, int> addLevels)
        {
            // A null name or callback is ignored. Registering a character again replaces its
            // earlier entry.
            if (character != null && addLevels != null) masteries[character] = new Mastery { naruto = naruto, addLevels = addLevels };
        }

        //server: a rival fell; every player using a character of the OTHER side gets paid (they beat their rival)
        static void OnCharacterDeath(DamageReport report)
        {
            // Only deaths of bodies carrying AllavoRivalBoss count, and only on the server, so the
            // reward is paid once.
            if (!NetworkServer.active || report == null || !report.victimBody || !report.victimBody.GetComponent<AllavoRivalBoss>()) return;
            var rival = Of(report.victimMaster);
            if (rival == null) return;
            foreach (var player in PlayerCharacterMasterController.instances)
            {
                var master = player ? player.master : null;
                var character = CharacterOf(master);
                // A Sasuke-side rival (naruto false) pays players whose registered mastery is on
                // the Naruto side, and the other way round. Characters with no registration get
                // nothing.
                if (character == null || !masteries.TryGetValue(character, out var mastery) || mastery.naruto == rival.naruto) continue;
                int levels = 0;
                // A throwing callback leaves levels at 0, so the player is logged but no chat line
                // is sent.
                try { levels = mastery.addLevels(master, rewardLevels); } catch (Exception e) { DravaRio.Log.Error($"rival reward for {character}: {e}"); }
                DravaRio.Log.Info($"rival {rival.pair} {(rival.naruto ? "Naruto" : "Sasuke")} beaten: {character} +{levels} mastery");
                // The subject's name fills {0} of the reward text and the level count fills {1}.
                if (levels > 0) Chat.SendBroadcastChat(new Chat.SubjectFormatChatMessage { subjectAsNetworkUser = player.networkUser, baseToken = rewardToken, paramTokens = new[] { levels.ToString() } });
            }
        }

        static string CharacterOf(CharacterMaster master)
        {
            if (!master) return null;
            var body = master.GetBody();
            // A live body gives the current character. When the body is gone, as after death, the
            // master's body prefab is used instead.
            return body ? Allavo.NameOf(body.bodyIndex) : Allavo.NameOf(master.bodyPrefab);
        }

        static void Texts()
        {
            // Without a current language nothing is set. Each token gets one of the two versions
            // handed to AllavoBook.Pick.
            var language = Language.currentLanguage;
            if (language == null) return;
            language.SetStringByToken("QUANENIA_ALLAVO_RIVAL_REWARD_2P", AllavoBook.Pick("<style=cIsUtility>¡Has vencido a tu rival!</style> Tu maestría sube <style=cIsDamage>{1} niveles</style>.", "<style=cIsUtility>You beat your rival!</style> Your mastery rises <style=cIsDamage>{1} levels</style>."));
            language.SetStringByToken(rewardToken, AllavoBook.Pick("<style=cIsUtility>¡{0} ha vencido a su rival!</style> Su maestría sube <style=cIsDamage>{1} niveles</style>.", "<style=cIsUtility>{0} beat their rival!</style> Their mastery rises <style=cIsDamage>{1} levels</style>."));
        }

        //a mod's boss, as the game's master: the pair it belongs to (AllavoValley.pairOrder), the side it fights on
        //(true: Naruto, the Sun; false: Sasuke, the Moon) and the master a fight of this rival spawns
        public static void Register(string pair, bool naruto, GameObject masterPrefab)
        {
            // A rival without a master prefab is not registered at all.
            if (!masterPrefab) { Log.Error($"rivals: {pair} {(naruto ? "Naruto" : "Sasuke")} has no master"); return; }
            int tier = Array.IndexOf(AllavoValley.pairOrder, pair);
            // An unknown pair gets a tier equal to pairOrder's length, so it ranks after every
            // known pair: with four pairs it becomes tier 4.
            if (tier < 0) { Log.Warning($"rivals: no pair \"{pair}\" ({masterPrefab.name}), counted above the rest"); tier = AllavoValley.pairOrder.Length; }
            // Registering the same pair and side again replaces the earlier rival rather than
            // adding a second one.
            rivals.RemoveAll(each => each.pair == pair && each.naruto == naruto);
            rivals.Add(new Rival { pair = pair, naruto = naruto, masterPrefab = masterPrefab, tier = tier });
        }

        //a rival of the side, at random; null while there is none
        public static Rival Pick(bool naruto, Xoroshiro128Plus rng)
        {
            var side = rivals.FindAll(each => each.naruto == naruto);
            // With the run's generator, the choice follows its seed; without one, Unity's global
            // random is used. Both exclude the upper bound, so the index runs from 0 to Count − 1.
            return side.Count > 0 ? side[rng != null ? rng.RangeInt(0, side.Count) : UnityEngine.Random.Range(0, side.Count)] : null;
        }

        /// <summary>
        /// Matched by master index, so any master spawned from a registered prefab counts. Returns
        /// null for a null master or when nothing matches.
        /// </summary>
        public static Rival Of(CharacterMaster master) => master ? rivals.Find(each => MasterCatalog.FindMasterIndex(each.masterPrefab) == master.masterIndex) : null;

        //  allavo_rivals             everything registered: pair, side, the masters' names
        //  allavo_rival_change       every rival not yet in its last phase spends its bar at once and changes into the next
        //  allavo_rival [bars n | guard share | guard off]    every rival alive: its phase, its bars, and its guard
        [ConCommand(commandName = "allavo_rivals", flags = ConVarFlags.None, helpText = "allavo_rivals: the Final Valley's rivals the mods brought (pair, side, master)")]
        static void List(ConCommandArgs args)
        {
            if (rivals.Count == 0) Debug.Log("[Allavo] no rivals registered");
            foreach (var rival in rivals)
                Debug.Log($"[Allavo] rival {rival.pair} (tier {rival.tier}) {(rival.naruto ? "Naruto, the Sun" : "Sasuke, the Moon")}: {rival.masterPrefab.name}");
        }

        [ConCommand(commandName = "allavo_rival_change", flags = ConVarFlags.ExecuteOnServer, helpText = "allavo_rival_change: every rival not yet in its last phase spends its bar at once and changes into the next")]
        static void Change(ConCommandArgs args)
        {
            int changed = 0;
            // Only rivals below their last phase and not already changing are started, so running
            // the command twice does not start a change twice.
            foreach (var rival in AllavoRivalBoss.instances)
                if (rival.phase < rival.phaseCount && !rival.changing) { rival.BeginChange(); changed++; }
            Debug.Log($"[Allavo] {changed} rival(s) changing");
        }

        [ConCommand(commandName = "allavo_rival", flags = ConVarFlags.ExecuteOnServer, helpText = "allavo_rival: each rival alive (its phase, its bars, its guard); allavo_rival bars <2|3> = how many bars they have from now (lab: a branch's three); allavo_rival guard <share|off> = the bar under theirs")]
        static void CCRival(ConCommandArgs args)
        {
            string what = args.Count > 0 ? args[0].ToLowerInvariant() : "";
            foreach (var rival in AllavoRivalBoss.instances)
            {
                // Bars are clamped between the larger of 2 and the current phase, and 3: asking
                // for 5 gives 3, and asking for 2 while in phase 3 gives 3. A guard share that
                // isn't a number, such as off, passes −1 to SetGuard, and the guard colour is
                // kept.
                if (what == "bars" && args.Count > 1 && int.TryParse(args[1], out var bars))
                    rival.phaseCount = Mathf.Clamp(bars, Mathf.Max(2, rival.phase), 3);
                else if (what == "guard" && args.Count > 1)
                    rival.SetGuard(float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var share) ? share : -1f, rival.guardColor);
                var health = rival.body ? rival.body.healthComponent : null;
                // Every rival alive is reported whatever the arguments were. A guard below 0 is
                // left out of the line.
                Debug.Log($"[Allavo] rival {rival.name}: phase {rival.phase} of {rival.phaseCount}{(rival.changing ? " (changing)" : "")}, health "
                          + (health ? $"{health.health:0}/{health.fullHealth:0}" : "-")
                          + (rival.guard >= 0f ? $", guard {rival.guard:0.00}" : ""));
            }
            // With no rival alive, the loop prints nothing and only this line appears.
            if (AllavoRivalBoss.instances.Count == 0) Debug.Log("[Allavo] no rival alive");
        }
    }
}
