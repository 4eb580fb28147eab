// Stand-in for RoR2's expansions and run rules (the game): ExpansionDef/ExpansionCatalog, RuleDef/RuleChoiceDef/RuleCatalog/RuleBook, PreGameRuleVoteController.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2.ExpansionManagement
{
    /// <summary>
    /// Gives each expansion an index and an On/Off rule, collects those rules in a catalog with
    /// global indexes, and turns lobby votes into a rule book whose chosen choices decide which
    /// expansions are enabled.
    /// </summary>
    public enum ExpansionIndex { None = -1 }

    public class ExpansionDef : ScriptableObject
    {
        public ExpansionIndex expansionIndex = ExpansionIndex.None;
        public string nameToken, descriptionToken;
        public Sprite iconSprite, disabledIconSprite;
        // The rule choice that switches this expansion on (set when the rule catalog is built).
        public RuleChoiceDef enabledChoice;
    }

    public static class ExpansionCatalog
    {
        static ExpansionDef[] defs = new ExpansionDef[0];
        public static IReadOnlyList<ExpansionDef> expansionDefs => defs;

        // Hookable (On.RoR2.ExpansionManagement.ExpansionCatalog.SetExpansions); the order given is the catalog's order.
        public static void SetExpansions(ExpansionDef[] newExpansionDefs) =>
            On.RoR2.ExpansionManagement.ExpansionCatalog.CallSetExpansions(SetExpansionsBody, newExpansionDefs);

        static void SetExpansionsBody(ExpansionDef[] newExpansionDefs)
        {
            foreach (var d in defs) if (d) d.expansionIndex = ExpansionIndex.None;
            defs = (newExpansionDefs ?? new ExpansionDef[0]).Where(d => d).Distinct().ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].expansionIndex = (ExpansionIndex)i;
        }

    }
}

namespace RoR2
{
    public class RuleChoiceDef
    {
        public RuleDef ruleDef;
        public string localName, globalName, tooltipNameToken, tooltipBodyToken;
        public int localIndex, globalIndex = -1;
        public Sprite sprite;
        public AssetReference spriteReference;
        public ExpansionDef requiredExpansionDef;
    }

    public class RuleDef
    {
        public readonly string globalName;
        public string displayToken;
        public int globalIndex = -1;
        public int defaultChoiceIndex;
        public readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();

        public RuleDef(string globalName, string displayToken) { this.globalName = globalName; this.displayToken = displayToken; }

        public RuleChoiceDef AddChoice(string choiceName)
        {
            var choice = new RuleChoiceDef { ruleDef = this, localName = choiceName, globalName = globalName + "." + choiceName, localIndex = choices.Count };
            choices.Add(choice);
            return choice;
        }

        public RuleChoiceDef defaultChoice => defaultChoiceIndex >= 0 && defaultChoiceIndex < choices.Count ? choices[defaultChoiceIndex] : null;

        // The On/Off rule of an expansion (On by default); hookable (On.RoR2.RuleDef.FromExpansion).
        public static RuleDef FromExpansion(ExpansionDef expansionDef) => On.RoR2.RuleDef.CallFromExpansion(FromExpansionBody, expansionDef);

        static RuleDef FromExpansionBody(ExpansionDef expansionDef)
        {
            var rule = new RuleDef("Expansions." + expansionDef.name, expansionDef.nameToken);
            var on = rule.AddChoice("On");
            on.sprite = expansionDef.iconSprite;
            on.tooltipNameToken = expansionDef.nameToken;
            on.tooltipBodyToken = expansionDef.descriptionToken;
            on.requiredExpansionDef = expansionDef;
            var off = rule.AddChoice("Off");
            off.sprite = expansionDef.disabledIconSprite;
            off.tooltipNameToken = expansionDef.nameToken;
            expansionDef.enabledChoice = on;
            rule.defaultChoiceIndex = on.localIndex;
            return rule;
        }
    }

    // Every rule of a run (one per expansion here), with global indexes for rules and choices.
    public static class RuleCatalog
    {
        static readonly List<RuleDef> rules = new List<RuleDef>();
        static readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();
        public static IReadOnlyList<RuleDef> allRuleDefs => rules;
        public static int ruleCount => rules.Count;

        public static void Build()
        {
            // Only expansion rules are built here; the game's rule catalog also has rules for
            // difficulty, artifacts, items and equipment.
            rules.Clear();
            choices.Clear();
            foreach (var expansion in ExpansionCatalog.expansionDefs)
            {
                var rule = RuleDef.FromExpansion(expansion);
                if (rule == null) continue;
                rule.globalIndex = rules.Count;
                rules.Add(rule);
                foreach (var choice in rule.choices) { choice.ruleDef = rule; choice.globalIndex = choices.Count; choices.Add(choice); }
            }
        }

        public static RuleDef GetRuleDef(int ruleIndex) => ruleIndex >= 0 && ruleIndex < rules.Count ? rules[ruleIndex] : null;

    }

    // One chosen choice per rule (each rule starts at its default).
    public class RuleBook
    {
        readonly Dictionary<RuleDef, RuleChoiceDef> chosen = new Dictionary<RuleDef, RuleChoiceDef>();

        public void ApplyChoice(RuleChoiceDef choice) { if (choice?.ruleDef != null) chosen[choice.ruleDef] = choice; }

        public RuleChoiceDef GetRuleChoice(RuleDef rule) =>
            rule == null ? null : chosen.TryGetValue(rule, out var c) ? c : rule.defaultChoice;
        public bool IsChoiceActive(RuleChoiceDef choice) => choice != null && GetRuleChoice(choice.ruleDef) == choice;

        // An expansion without a rule is on; otherwise its On choice must be the chosen one.
        public bool IsExpansionEnabled(ExpansionDef expansion)
        {
            if (!expansion || expansion.enabledChoice == null || expansion.enabledChoice.ruleDef == null) return true;
            return IsChoiceActive(expansion.enabledChoice);
        }
    }

    // A lobby player's votes: one choice (or none) per rule.
    public class PreGameRuleVoteController : MonoBehaviour
    {
        /// <summary>
        /// A plain MonoBehaviour in this stub, so votes stay local; in the game this controller is
        /// a NetworkBehaviour and its votes are synced.
        /// </summary>
        static readonly List<PreGameRuleVoteController> instances = new List<PreGameRuleVoteController>();
        public static IReadOnlyList<PreGameRuleVoteController> instancesList => instances;

        public NetworkIdentity networkUserNetworkIdentity;
        int[] votes = new int[0];

        void Awake() { instances.Add(this); Fit(); }
        void OnDestroy() => instances.Remove(this);
        void Start() => On.RoR2.PreGameRuleVoteController.CallStart(self => { self.Fit(); }, this);

        void Fit() { if (votes.Length != RuleCatalog.ruleCount) { var v = Enumerable.Repeat(-1, RuleCatalog.ruleCount).ToArray(); for (int i = 0; i < Math.Min(v.Length, votes.Length); i++) v[i] = votes[i]; votes = v; } }

        // Votes choice choiceValue (local index) of rule ruleIndex; -1 withdraws the vote. Hookable.
        public void SetVote(int ruleIndex, int choiceValue) =>
            On.RoR2.PreGameRuleVoteController.CallSetVote((self, r, c) => self.SetVoteBody(r, c), this, ruleIndex, choiceValue);

        void SetVoteBody(int ruleIndex, int choiceValue)
        {
            Fit();
            var rule = RuleCatalog.GetRuleDef(ruleIndex);
            if (rule == null) return;
            votes[ruleIndex] = choiceValue >= 0 && choiceValue < rule.choices.Count ? choiceValue : -1;
        }

        public bool IsChoiceVoted(RuleChoiceDef choice)
        {
            Fit();
            return choice?.ruleDef != null && choice.ruleDef.globalIndex >= 0 && choice.ruleDef.globalIndex < votes.Length
                && votes[choice.ruleDef.globalIndex] == choice.localIndex;
        }

        // The lobby's outcome: per rule the most voted choice (ties to the lower index), else the default.
        public static RuleBook CreateRuleBookFromVotes()
        {
            var book = new RuleBook();
            foreach (var rule in RuleCatalog.allRuleDefs)
            {
                var counts = new int[rule.choices.Count];
                foreach (var c in instances) { c.Fit(); int v = c.votes[rule.globalIndex]; if (v >= 0 && v < counts.Length) counts[v]++; }
                int best = -1;
                for (int i = 0; i < counts.Length; i++) if (counts[i] > 0 && (best < 0 || counts[i] > counts[best])) best = i;
                if (best >= 0) book.ApplyChoice(rule.choices[best]);
            }
            return book;
        }
    }
}
