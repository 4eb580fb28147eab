/*
 * Hooks skill activation so the server queues a pending check for each mod character's skill whose
 * activation state lies outside the base game. A second hook on state changes clears a check when
 * its machine enters the expected state or any state from this mod's assembly. Update must be
 * called regularly from elsewhere. It drops checks whose body or machine is gone; once the grace
 * period has passed for a living body, it counts a miss and logs the player, the skill and the
 * states that were entered instead. The pending list, the repeat table and the counters are shared
 * statics, reset when a run ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio {

  // On the server, checks that a mod skill's activation makes its machine enter the skill's state there, and
  // warns within two seconds when it does not.
  internal static class AllavoNetWatch {
    private const float grace = 2f;   // the span a skill's state is given to be entered
    private const float quiet = 30f;  // how long a repeat of the same fault for the same player and skill goes unsaid

    private class Pending {
      public CharacterBody body;
      public EntityStateMachine machine;
      public string skill;
      public Type expected;
      public float time;
      public readonly List<string> entered = new List<string>();
    }

    private static readonly List<Pending> pending = new List<Pending>();
    private static readonly Dictionary<string, float> reported = new Dictionary<string, float>();
    private static int ok, missed;

    public static void Init() {
      On.RoR2.CharacterBody.OnSkillActivated += (orig, self, skill) => {
        // A null skill skips the original activation as well as the watch.
        if (!skill) return;
        orig(self, skill);
        // A failure in the watch is logged and swallowed, so the activation itself is never undone
        // by it.
        try { Watch(self, skill); } catch (Exception e) { Log.Warning("[NetWatch] " + e.Message); }
      };
      On.RoR2.EntityStateMachine.SetState += (orig, self, newState) => {
        // The check runs before orig, so the type seen is the state about to be entered; with
        // nothing pending the hook costs a single count test.
        if (pending.Count > 0 && newState != null) Entering(self, newState.GetType());
        orig(self, newState);
      };
      Run.onRunDestroyGlobal += _ => {
        // The summary prints only when at least one check was settled either way during the run;
        // entries dropped for a missing body or machine are not counted.
        if (ok + missed > 0) Log.Info("[NetWatch] run over: " + ok + " mod skills reached the server, " + missed + " did not");
        pending.Clear(); reported.Clear(); ok = 0; missed = 0;
      };
    }

    // <summary>'allavo_netwatch_test' on the server: makes the next check expect a state that never comes, so
    // the warning can be seen to fire.</summary>
    [ConCommand(commandName = "allavo_netwatch_test", flags = ConVarFlags.ExecuteOnServer, helpText = "Makes the NetWatch expect a state that never comes (a [NetWatch] warning must follow)")]
    private static void TestCommand(ConCommandArgs args) {
      CharacterBody body = args.senderBody;
      if (!body) return;
      // If the body has no machine named Weapon, Update drops the entry without a warning. Any
      // state from this mod's assembly entered on that machine within the grace period also clears
      // it, because Entering accepts those.
      pending.Add(new Pending {
        body = body, machine = EntityStateMachine.FindByCustomName(body.gameObject, "Weapon"), skill = "NetWatchTest", expected = typeof(AllavoNetWatch), time = Time.time
      });
    }

    private static void Watch(CharacterBody body, GenericSkill skill) {
      // Only the server watches, and only bodies for which Allavo.CharacterOf returns a value.
      if (!NetworkServer.active || !body || !skill || !skill.skillDef || Allavo.CharacterOf(body) == null) return;
      Type expected = skill.skillDef.activationState.stateType;
      if (expected == null || expected.Assembly == typeof(CharacterBody).Assembly) return; // vanilla states are not watched
      EntityStateMachine machine = EntityStateMachine.FindByCustomName(body.gameObject, skill.skillDef.activationStateMachineName);
      if (!machine) return;
      pending.Add(new Pending { body = body, machine = machine, skill = skill.skillDef.skillName, expected = expected, time = Time.time });
    }

    private static void Entering(EntityStateMachine machine, Type state) {
      // The loop walks backward so RemoveAt does not skip the next entry; one state change settles
      // every pending check on the same machine.
      for (int i = pending.Count - 1; i >= 0; i--) {
        Pending p = pending[i];
        if (p.machine != machine) continue;
        // The expected state, or any state of this mod, counts as reached; anything else is noted for the warning.
        if (state == p.expected || state.Assembly == typeof(AllavoNetWatch).Assembly) { ok++; pending.RemoveAt(i); }
        else p.entered.Add(state.Name);
      }
    }

    public static void Update() {
      if (pending.Count == 0) return;
      for (int i = pending.Count - 1; i >= 0; i--) {
        Pending p = pending[i];
        if (!p.body || !p.machine) { pending.RemoveAt(i); continue; }
        // For example, a skill activated at 10.0 s is still waiting at 11.5 s; at 12.0 s its entry
        // is removed and judged.
        if (Time.time - p.time < grace) continue;
        pending.RemoveAt(i);
        if (!p.body.healthComponent || !p.body.healthComponent.alive) continue; // a dead body's skill is not this fault

        missed++;
        string who = p.body.master && p.body.master.playerCharacterMasterController && p.body.master.playerCharacterMasterController.networkUser
          ? p.body.master.playerCharacterMasterController.networkUser.userName : p.body.GetDisplayName();
        // Repeats are keyed by player name, or display name for a non-player, plus skill. A repeat
        // miss 20 s after the last warning is counted but not logged; one at 31 s is logged again.
        string key = who + "/" + p.skill;
        float last;
        if (reported.TryGetValue(key, out last) && Time.time - last < quiet) continue;
        reported[key] = Time.time;
        // The ok and missed totals include misses whose warnings were suppressed.
        Log.Warning("[NetWatch] " + who + "'s " + p.skill + " (" + p.body.name.Replace("(Clone)", "") + ") was activated, but the server's " + p.machine.customName + " machine never entered " + p.expected.Name + " in " + grace + " s (it entered: " + (p.entered.Count > 0 ? string.Join(", ", System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(p.entered))) : "nothing") + "). The skill runs for its owner only. " + ok + " ok / " + missed + " missed so far this run");
      }
    }
  }
}
