// Dev tools behind the fv_ commands: a dump of this stage's economy (director credits, combat
// directors, card pools with their costs); a census of a stage in numbers (fv_census); the game's
// own blue portal spawned in front of the player (fv_shopportal); dumps of the game's portals and of a prefab's children.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;
using RoR2.Navigation;

namespace DravaRio.FinalValley {

    /// <summary>
    /// Each command reads live run and scene state (Run.instance, SceneInfo, the catalogs, the
    /// directors) or loads game assets through Addressables, then reports through Debug.Log.
    /// Nothing is kept between calls, and only fv_shopportal changes the world, by spawning one
    /// object. fv_economy and fv_census read largely the same sources: the first writes readable
    /// sentences, the second terse "[census]" lines that are easy to compare across stages. Both
    /// collect their text in a StringBuilder and then log it one non-empty line at a time. The dump
    /// commands load prefabs synchronously, and fv_dumpportal hands each portal's activation event
    /// to Calls.
    /// </summary>
    internal static class ValleyEconomy {

        [ConCommand(commandName = "fv_economy", flags = ConVarFlags.None,
            helpText = "Final Valley dev: fv_economy = this stage's economy: the difficulty coefficient and what makes it, the scene director's credits, the combat directors' rates and rewards, the interactable and monster cards with their costs")]
        private static void CCEconomy(ConCommandArgs args) {
            Run run = Run.instance;
            // Without a run there is no difficulty or stage to describe, so the command logs
            // nothing at all.
            if (!run) return;
            StringBuilder text = new StringBuilder();
            // The null check on this def below prints "?" in place of the scaling value rather
            // than throwing.
            DifficultyDef settings = DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty);
            SceneDef scene = SceneCatalog.mostRecentSceneDef;
            // The stopwatch is divided by 60 for minutes, so 750 seconds prints as "12.50 min".
            text.AppendLine("[FinalValley] economy of " + (scene ? scene.cachedName + " (" + scene.sceneType + ", order " + scene.stageOrder + ")" : "?") + ": difficulty " + run.selectedDifficulty + " scaling " + (settings != null ? settings.scalingValue.ToString("0.0") : "?") + ", players " + run.participatingPlayerCount + ", clock " + (run.GetRunStopwatch() / 60f).ToString("0.00") + " min, stages cleared " + run.stageClearCount + " -> coefficient " + run.difficultyCoefficient.ToString("0.000") + " (compensated " + run.compensatedDifficultyCoefficient.ToString("0.000") + ")");
            // The prices come from the run's own GetDifficultyScaledCost and so follow the current
            // coefficient; the formula in brackets is only text in the log.
            text.AppendLine("  prices now: small chest " + run.GetDifficultyScaledCost(25) + ", large " + run.GetDifficultyScaledCost(50) + ", legendary " + run.GetDifficultyScaledCost(400) + "  (cost = base x coefficient^1.25)");
            // Scenes whose SceneInfo has no ClassicStageInfo skip the credit line and both card
            // sections below.
            ClassicStageInfo stage = SceneInfo.instance ? SceneInfo.instance.GetComponent<ClassicStageInfo>() : null;
            if (stage) text.AppendLine("  stage credits: interactables " + stage.sceneDirectorInteractibleCredits + " (x(0.5+0.5/player)), monsters at the start " + stage.sceneDirectorMonsterCredits + " (x coefficient)");
            foreach (SceneDirector director in UnityEngine.Object.FindObjectsOfType<SceneDirector>())
                text.AppendLine("  scene director: exp reward coefficient " + director.expRewardCoefficient + ", elite bias " + director.eliteBias);
            // Resources.FindObjectsOfTypeAll also returns disabled components and prefab assets;
            // keeping only those whose scene is valid drops the assets but keeps disabled
            // directors in the scene, which are then marked "(off)".
            foreach (CombatDirector combat in Resources.FindObjectsOfTypeAll<CombatDirector>().Where(d => d && d.gameObject.scene.IsValid())) {
                // A null interval array counts as empty and leaves nothing after "waves every";
                // intervals 1–2 and 3.5–6 print as "1-2 s/3.5-6 s".
                text.AppendLine("  combat director " + combat.customName + " on " + combat.name + (combat.enabled ? "" : " (off)") + ": credit multiplier " + combat.creditMultiplier + ", exp " + combat.expRewardCoefficient + ", gold " + combat.goldRewardCoefficient + ", waves every " + string.Join("/", (combat.moneyWaveIntervals ?? new RangeFloat[0]).Select(w => w.min.ToString("0.#") + "-" + w.max.ToString("0.#") + " s")));
            }
            if (stage && stage.interactableCategories) {
                text.AppendLine("  interactable cards (credits, weight, gold):");
                foreach (var category in stage.interactableCategories.categories) {
                    text.Append("    " + category.name + " w" + category.selectionWeight.ToString("0.##") + ":");
                    // A null cards array is read as empty, and null cards are skipped through the
                    // null-conditional call.
                    foreach (var card in category.cards ?? new DirectorCard[0]) {
                        var spawn = card?.GetSpawnCard();
                        if (spawn) {
                            var prefab = spawn.prefab;
                            // Gold details are printed only when the spawned prefab has a
                            // PurchaseInteraction; cards without one show just credits and weight.
                            var purchase = prefab ? prefab.GetComponent<PurchaseInteraction>() : null;
                            text.Append(" " + spawn.name + " " + card.cost + "cr w" + card.selectionWeight
                                + (purchase ? " " + purchase.costType + " " + purchase.cost : "")
                                + (card.minimumStageCompletions > 0 ? " from stage " + (card.minimumStageCompletions + 1) : "") + ";");
                        }
                    }
                    // Ends the category's line even when none of its cards printed anything.
                    text.AppendLine();
                }
            }
            if (stage && stage.monsterSelection != null) {
                text.Append("  monster cards (credits):");
                for (int i = 0; i < stage.monsterSelection.Count; i++) {
                    // Each choice's value is the DirectorCard; its selection weight is not printed
                    // here.
                    var card = stage.monsterSelection.GetChoice(i).value;
                    var spawn = card?.GetSpawnCard();
                    // Every "csc" in the name is removed, so a card costing 28 with two required
                    // completions reads "Lemurian 28(s3+)".
                    if (spawn) text.Append(" " + spawn.name.Replace("csc", "") + " " + card.cost + (card.minimumStageCompletions > 0 ? "(s" + (card.minimumStageCompletions + 1) + "+)" : ""));
                }
                text.AppendLine();
            }
            // AppendLine may leave a '\r' after the split on '\n', which is trimmed; blank lines
            // are dropped, and each line becomes its own log entry.
            foreach (string line in text.ToString().Split('\n')) if (line.Trim().Length > 0) Debug.Log(line.TrimEnd('\r'));
        }

        [ConCommand(commandName = "fv_census", flags = ConVarFlags.None,
            helpText = "Final Valley dev: fv_census = one stage in numbers: credits, every interactable by kind with its price, how spread they are, the monsters (elites by tier, gold, health, where), the nodes")]
        private static void CCCensus(ConCommandArgs args) {
            Run run = Run.instance;
            if (!run) return;
            var text = new StringBuilder();
            SceneDef scene = SceneCatalog.mostRecentSceneDef;
            ClassicStageInfo stage = SceneInfo.instance ? SceneInfo.instance.GetComponent<ClassicStageInfo>() : null;
            Transform teleporter = TeleporterInteraction.instance ? TeleporterInteraction.instance.transform : null;
            text.AppendLine("[census] scene " + (scene ? scene.cachedName : "?") + " order " + (scene ? scene.stageOrder : 0) + " cleared " + run.stageClearCount + " loops " + run.loopClearCount + " diff " + run.selectedDifficulty + " players " + run.participatingPlayerCount + " clockmin " + (run.GetRunStopwatch() / 60f).ToString("0.0") + " coef " + run.difficultyCoefficient.ToString("0.00") + " comp " + run.compensatedDifficultyCoefficient.ToString("0.00") + " ambient " + run.ambientLevel.ToString("0.0"));
            // The raw monster credits are multiplied by the current coefficient: 100 credits at
            // coefficient 2.5 prints 250.
            if (stage) text.AppendLine("[census] credits interact " + stage.sceneDirectorInteractibleCredits + " monster " + stage.sceneDirectorMonsterCredits + " (monster x coef = " + (stage.sceneDirectorMonsterCredits * run.difficultyCoefficient).ToString("0") + ")");
            foreach (SceneDirector director in UnityEngine.Object.FindObjectsOfType<SceneDirector>())
                text.AppendLine("[census] scenedirector exp " + director.expRewardCoefficient + " bias " + director.eliteBias + " dist " + director.spawnDistanceMultiplier);
            // Adds elite bias and the credits each director has spent so far to what fv_economy
            // shows.
            foreach (CombatDirector combat in Resources.FindObjectsOfTypeAll<CombatDirector>().Where(d => d && d.gameObject.scene.IsValid()))
                text.AppendLine("[census] combat " + combat.customName + "/" + combat.name + " credit " + combat.creditMultiplier + " exp " + combat.expRewardCoefficient + " gold " + combat.goldRewardCoefficient + " bias " + combat.eliteBias + " spent " + combat.totalCreditsSpent.ToString("0") + " waves " + string.Join("/", (combat.moneyWaveIntervals ?? new RangeFloat[0]).Select(w => w.min.ToString("0.#") + "-" + w.max.ToString("0.#"))));
            // Scene interactables by kind, with the price where there is one.
            var spots = new List<Vector3>(); var kinds = new Dictionary<string, int>(); var prices = new Dictionary<string, int>();
            // Stripping "(Clone)" groups instances under their prefab name; the price kept for a
            // kind is the last positive one seen, and every call records a position for the spread
            // figures.
            Action<string, Vector3, int> count = (name, at, price) => { name = name.Replace("(Clone)", ""); kinds.TryGetValue(name, out int n); kinds[name] = n + 1; if (price > 0) prices[name] = price; spots.Add(at); };
            foreach (PurchaseInteraction purchase in UnityEngine.Object.FindObjectsOfType<PurchaseInteraction>())
                if (purchase.GetComponentInParent<MultiShopController>() == null && !purchase.name.Contains("Terminal")) count(purchase.name, purchase.transform.position, purchase.costType == CostTypeIndex.Money ? purchase.cost : 0);
            // A multishop counts as one interactable at its own position, priced by its networked
            // cost.
            foreach (MultiShopController shop in UnityEngine.Object.FindObjectsOfType<MultiShopController>()) count(shop.name, shop.transform.position, shop.Networkcost);
            // Barrels are counted for spread and kind but never carry a price.
            foreach (BarrelInteraction barrel in UnityEngine.Object.FindObjectsOfType<BarrelInteraction>()) count(barrel.name, barrel.transform.position, 0);
            // Kinds are sorted by how many there are, for example "12 Chest1 $25, 4 Barrel1".
            text.AppendLine("[census] interactables " + spots.Count + ": " + string.Join(", ", kinds.OrderByDescending(k => k.Value).Select(k => k.Value + " " + k.Key + (prices.ContainsKey(k.Key) ? " $" + prices[k.Key] : ""))));
            // Spread: where they all are, and how far apart (40 m buckets as a density picture).
            var graph = SceneInfo.instance ? SceneInfo.instance.groundNodes : null;
            if (graph) {
                // Only ground nodes open to the Human hull are taken as the walkable map.
                var nodes = graph.GetActiveNodesForHullMask(HullMask.Human); var nodeAt = new List<Vector3>();
                // Nodes whose position cannot be read are skipped rather than counted at the
                // origin.
                foreach (NodeGraph.NodeIndex node in nodes) if (graph.GetNodePosition(node, out Vector3 at)) nodeAt.Add(at);
                if (nodeAt.Count > 0) {
                    // Cells are 40 m squares in x and z with height ignored: a node at (85, 3,
                    // -10) lands in cell "2,-1".
                    var buckets = new HashSet<string>(nodeAt.Select(p => Mathf.FloorToInt(p.x / 40f) + "," + Mathf.FloorToInt(p.z / 40f)));
                    var covered = new HashSet<string>(spots.Select(p => Mathf.FloorToInt(p.x / 40f) + "," + Mathf.FloorToInt(p.z / 40f)));
                    // Interactable cells are kept only where a node cell exists, so objects off
                    // the ground graph do not raise the covered count.
                    covered.IntersectWith(buckets);
                    float meanNearest = 0f;
                    // Every spot is compared with every other spot; spots at exactly the same
                    // position are not each other's neighbour, and a lone spot adds nothing,
                    // keeping infinity out of the sum.
                    foreach (Vector3 a in spots) { float nearest = float.PositiveInfinity; foreach (Vector3 b in spots) if (b != a) nearest = Mathf.Min(nearest, Vector3.Distance(a, b)); if (nearest < float.PositiveInfinity) meanNearest += nearest; }
                    // The box is the nodes' extent in x, z and y; the last figure is interactables
                    // times ten over cells, so 30 interactables over 150 cells prints 2.0.
                    text.AppendLine("[census] map nodes " + nodeAt.Count + " box " + (nodeAt.Max(p => p.x) - nodeAt.Min(p => p.x)).ToString("0") + "x" + (nodeAt.Max(p => p.z) - nodeAt.Min(p => p.z)).ToString("0") + "x" + (nodeAt.Max(p => p.y) - nodeAt.Min(p => p.y)).ToString("0") + " cells40 " + buckets.Count + " withsomething " + covered.Count + " meannearest " + (spots.Count > 1 ? meanNearest / spots.Count : 0f).ToString("0") + " per10kcells " + (spots.Count * 10f / Mathf.Max(1, buckets.Count)).ToString("0.0"));
                }
            }
            // Monsters on the team: one line each for champions, plus kinds and elites.
            var monsters = CharacterMaster.readOnlyInstancesList.Where(m => m && m.teamIndex == TeamIndex.Monster && m.GetBody()).ToArray();
            // A monster counts as elite when its equipment's passive buff is an elite buff, named
            // without "bdElite"; every other monster is "plain".
            Func<CharacterMaster, string> elite = m => { var equip = EquipmentCatalog.GetEquipmentDef(m.inventory.currentEquipmentIndex); return equip && equip.passiveBuffDef && equip.passiveBuffDef.isElite ? equip.passiveBuffDef.name.Replace("bdElite", "") : "plain"; };
            // Gold and health are summed as long values; the level is read from the first monster
            // only, and the teleporter distance is an average over all monsters, 0 when there is
            // no teleporter.
            text.AppendLine("[census] monsters " + monsters.Length + " gold " + monsters.Sum(m => (long)m.money) + " health " + monsters.Sum(m => (long)m.GetBody().healthComponent.fullCombinedHealth) + " level " + (monsters.Length > 0 ? monsters[0].GetBody().level : 0f).ToString("0") + " maxdamage " + (monsters.Length > 0 ? monsters.Max(m => m.GetBody().damage) : 0f).ToString("0") + " elites " + string.Join(",", monsters.GroupBy(elite).OrderByDescending(g => g.Count()).Select(g => g.Count() + " " + g.Key)) + " fromtp " + (teleporter && monsters.Length > 0 ? monsters.Average(m => Vector3.Distance(m.GetBody().corePosition, teleporter.position)) : 0f).ToString("0"));
            // Champions get a line each, with health, damage and level rounded to whole numbers.
            foreach (CharacterMaster champion in monsters.Where(m => m.GetBody().isChampion))
                text.AppendLine("[census] champion " + champion.GetBody().name.Replace("Body(Clone)", "") + " elite " + elite(champion) + " health " + champion.GetBody().healthComponent.fullCombinedHealth.ToString("0") + " damage " + champion.GetBody().damage.ToString("0") + " level " + champion.GetBody().level.ToString("0"));
            // Kinds are grouped by body name without "Body(Clone)" and sorted most common first.
            text.AppendLine("[census] kinds: " + string.Join(", ", monsters.GroupBy(m => m.GetBody().name.Replace("Body(Clone)", "")).OrderByDescending(g => g.Count()).Select(g => g.Count() + " " + g.Key)));
            if (stage && stage.monsterSelection != null) {
                var deck = new List<string>();
                // A trailing "!" marks a card whose IsAvailable returns false on this stage, for
                // example one whose required completions are not yet met.
                for (int i = 0; i < stage.monsterSelection.Count; i++) { var card = stage.monsterSelection.GetChoice(i).value; var spawn = card?.GetSpawnCard(); if (spawn) deck.Add(spawn.name.Replace("csc", "") + ":" + card.cost + (card.minimumStageCompletions > 0 ? "(s" + (card.minimumStageCompletions + 1) + "+)" : "") + (card.IsAvailable() ? "" : "!")); }
                text.AppendLine("[census] deck: " + string.Join(" ", deck));
            }
            // Null or spawnless cards become empty strings, which show only as extra spaces in the
            // joined list.
            if (stage && stage.interactableCategories) foreach (var category in stage.interactableCategories.categories) text.AppendLine("[census] deckinteract " + category.name + " w" + category.selectionWeight.ToString("0.##") + ": " + string.Join(" ", (category.cards ?? new DirectorCard[0]).Select(c => c == null || !c.GetSpawnCard() ? "" : c.GetSpawnCard().name.Replace("isc", "") + ":" + c.cost + "w" + c.selectionWeight)));
            // Logged the same way as fv_economy, one entry per non-empty line.
            foreach (string line in text.ToString().Split('\n')) if (line.Trim().Length > 0) Debug.Log(line.TrimEnd('\r'));
        }

        [ConCommand(commandName = "fv_shopportal", flags = ConVarFlags.ExecuteOnServer,
            helpText = "Final Valley dev: fv_shopportal = the game's blue portal to the Bazaar in front of you")]
        private static void CCShopPortal(ConCommandArgs args) {
            // The sender's body is needed for the position; a sender with no body gets no portal
            // and no log line.
            CharacterBody body = args.senderBody;
            if (!body || !DirectorCore.instance || !Run.instance) return;
            // The spawn card is loaded synchronously, so the command blocks until the asset is
            // ready.
            var iscShopPortal = Addressables.LoadAssetAsync<InteractableSpawnCard>(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_PortalShop.iscShopPortal_asset).WaitForCompletion();
            // Height is zeroed so the portal goes ahead on the level; aiming straight up or down
            // leaves a zero vector, and the portal then goes at the player's feet.
            Vector3 ahead = body.inputBank ? body.inputBank.aimDirection : body.transform.forward; ahead.y = 0f;
            Vector3 where = body.footPosition + ahead.normalized * 8f;
            // A ray from 10 m above, reaching 80 m down on the world layer, drops the spot onto
            // the ground; on a miss the point stays 8 m ahead at foot height.
            if (Physics.Raycast(where + Vector3.up * 10f, Vector3.down, out RaycastHit hit, 80f, LayerIndex.world.mask)) where = hit.point;
            // Direct placement puts the object at exactly that point; the generator is seeded from
            // the stage RNG, which uses up one of its values, and a failed load leaves the portal
            // null.
            GameObject portal = iscShopPortal ? DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(iscShopPortal, new DirectorPlacementRule { placementMode = DirectorPlacementRule.PlacementMode.Direct, position = where }, new Xoroshiro128Plus(Run.instance.stageRng.nextUlong))) : null;
            UnityEngine.Debug.Log("[FinalValley] " + (portal ? "the blue portal at " + where : "no blue portal"));
        }

        [ConCommand(commandName = "fv_dumpportal", flags = ConVarFlags.None,
            helpText = "Final Valley dev: fv_dumpportal = the game's portals (blue, gold, celestial): what their interaction calls and their way out's settings")]
        private static void CCDumpPortal(ConCommandArgs args) {
            // The blue, gold and celestial portal prefabs, in that order.
            foreach (string key in new[] { RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_PortalShop.PortalShop_prefab, RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_PortalGoldshores.PortalGoldshores_prefab, RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_PortalMS.PortalMS_prefab }) {
                GameObject prefab = Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
                // A key that fails to load is skipped silently.
                if (!prefab) continue;
                // Lists every component on the root by type name; missing script references print
                // "null".
                UnityEngine.Debug.Log("[FinalValley] portal " + prefab.name + ": " + string.Join(", ", prefab.GetComponents<Component>().Select(c => c ? c.GetType().Name : "null")));
                var interaction = prefab.GetComponent<GenericInteraction>();
                // Only the root's GenericInteraction is inspected; interactions on children are
                // not dumped.
                if (interaction) Calls("  onActivation", interaction.onActivation);
                var exit = prefab.GetComponent<SceneExitController>();
                // Each public instance field is printed by reflection; SceneDef values show their
                // cached name, and anything else is shown as the value itself.
                if (exit) UnityEngine.Debug.Log("  exit: " + string.Join(", ", typeof(SceneExitController).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).Select(f => f.Name + "=" + ((f.GetValue(exit) as SceneDef)?.cachedName ?? f.GetValue(exit)))));
            }
        }

        [ConCommand(commandName = "fv_dumpprefab", flags = ConVarFlags.None,
            helpText = "Final Valley dev: fv_dumpprefab <RoR2BepInExPack field, e.g. PortalGoldshores_prefab> = that prefab's children: their place, components, renderers' bounds")]
        private static void CCDumpPrefab(ConCommandArgs args) {
            // The first argument goes through ValleyMonsters.Key; with no argument, or a null key,
            // nothing is loaded.
            string key = args.Count > 0 ? ValleyMonsters.Key(args[0]) : null;
            GameObject prefab = key != null ? Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion() : null;
            // Echoes the argument given, or "(none given)", so an unknown name is visible in the
            // log.
            if (!prefab) { Debug.Log("[FinalValley] no prefab " + (args.Count > 0 ? args[0] : "(none given)")); return; }
            // Inactive children are included, and the root itself comes first at depth 0.
            foreach (Transform child in prefab.GetComponentsInChildren<Transform>(true)) {
                // Depth is the number of parent steps up to the prefab root, indenting two spaces
                // per level.
                int depth = 0; for (Transform up = child; up != prefab.transform; up = up.parent) depth++;
                var renderer = child.GetComponent<Renderer>();
                // Transform is left out of the component list because every child has one; bounds
                // and material appear only for children with a Renderer.
                Debug.Log(new string(' ', depth * 2) + child.name + (child.gameObject.activeSelf ? "" : " (off)") + " at " + child.localPosition.ToString("0.00") + " rot " + child.localEulerAngles.ToString("0") + " scale " + child.localScale.ToString("0.00") + ": " + string.Join(", ", child.GetComponents<Component>().Where(c => c && !(c is Transform)).Select(c => c.GetType().Name)) + (renderer ? " bounds " + renderer.bounds.size.ToString("0.0") + " mat " + (renderer.sharedMaterial ? renderer.sharedMaterial.name + "/" + renderer.sharedMaterial.shader.name : "none") : ""));
            }
        }

        // UnityEvent targets and method names, for the dump command.
        private static void Calls(string label, UnityEngine.Events.UnityEventBase unityEvent) {
            // Only persistent calls set up on the asset are counted; listeners added from code at
            // runtime do not appear.
            int count = unityEvent.GetPersistentEventCount();
            for (int i = 0; i < count; i++) {
                var target = unityEvent.GetPersistentTarget(i);
                // A missing target prints "null" but the method name is still shown.
                Debug.Log(label + " [" + i + "] " + (target ? target.GetType().Name + " (" + target.name + ")" : "null") + "." + unityEvent.GetPersistentMethodName(i));
            }
            // An event with no persistent calls still gets one line, so an empty event is told
            // apart from an absent interaction.
            if (count == 0) Debug.Log(label + ": no persistent calls");
        }
    }
}
