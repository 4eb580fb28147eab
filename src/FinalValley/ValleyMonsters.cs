/*
 * Builds the spawn pools that the valley's monsters come from. A pool for one stage order is made
 * by reflecting over the game's asset path classes to find each stage's monster pool key, loading
 * those pools through Addressables and merging their non-champion cards into one selection.
 * ForStage caches that result for each stage order and set of enabled expansions, and falls back
 * to Pool, which is built once from the roster. Stage-start and run-start events keep
 * lastStageOrder current for SealStageOrder. Every asset load blocks until it completes.
 */
using HG;
using RoR2;
using RoR2.ExpansionManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace DravaRio.FinalValley
{
    // The valley's monsters: a fixed roster whose cards are taken from the vanilla
    // stages' monster selections (a plain card when none has them, a missing spawn
    // card skipped), or a stage's own monsters by its order in the loop.
    internal static class ValleyMonsters
    {
        /// <summary>
        /// Each entry holds a spawn card name and the category it goes in when no vanilla card is
        /// found for it; its order also sets the order of Pool's categories.
        /// </summary>
        private static readonly string[][] monsters = new[]
        {
            new[] { "cscTitanGolemPlains", Champions },
            new[] { "cscVagrant", Champions },
            new[] { "cscBeetleQueen", Champions },
            new[] { "cscGolem", Minibosses },
            new[] { "cscLemurianBruiser", Minibosses },
            new[] { "cscGreaterWisp", Minibosses },
            new[] { "cscBison", Minibosses },
            new[] { "cscBeetle", Basic },
            new[] { "cscLemurian", Basic },
            new[] { "cscLesserWisp", Basic },
            new[] { "cscJellyfish", Basic },
            new[] { "cscHermitCrab", Basic },
            new[] { "cscMiniMushroom", Basic },
        };
        private const string Champions = "Champions";
        private const string Minibosses = "Minibosses";
        private const string Basic = "Basic Monsters";
        // the selections searched for the roster's cards, the Titanic Plains' first: its categories' weights are kept
        private static readonly string[] sources = new[]
        {
            "dccsGolemplainsMonsters", "dccsBlackBeachMonsters", "dccsFoggySwampMonsters", "dccsGooLakeMonsters",
            "dccsFrozenWallMonsters", "dccsWispGraveyardMonsters", "dccsDampCaveMonsters", "dccsShipgraveyardMonsters",
            "dccsRootJungleMonsters", "dccsSkyMeadowMonsters",
        };
        /// <summary>
        /// MemberwiseClone is protected, so it is reached by reflection; it makes shallow copies,
        /// so changing a copy's weight or minimum stage leaves the game's own card as it was.
        /// </summary>
        private static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// Holds the roster pool once Pool has built it, and is null until then.
        /// </summary>
        private static DccsPool pool;
        // the order (1-5) of the last stage started in this run, zero before any
        internal static int lastStageOrder;
        // each stage order's monster pool, by the run's enabled expansions
        private static readonly Dictionary<string, DccsPool> byStage = new Dictionary<string, DccsPool>();

        internal static void Init()
        {
            // Non-stage scenes and orders outside 1 to 5 leave the value unchanged, so it keeps
            // the last regular stage played.
            Stage.onStageStartGlobal += stage =>
            {
                SceneDef def = stage ? stage.sceneDef : null;
                if (def && def.sceneType == SceneType.Stage && def.stageOrder >= 1 && def.stageOrder <= 5) lastStageOrder = def.stageOrder;
            };
            // A new run starts over, so SealStageOrder falls back to the clear count until a stage
            // begins.
            Run.onRunStartGlobal += run => lastStageOrder = 0;
        }

        // the stage order whose monsters the valley brings: the last stage played,
        // otherwise the one the cleared stage count points at
        internal static int SealStageOrder { get { return lastStageOrder > 0 ? lastStageOrder : (Run.instance ? (Run.instance.stageClearCount % 5) + 1 : 1); } }

        // the monster pool of one stage order, built once per order and enabled
        // expansions; the valley's own pool when it has none or fails
        internal static DccsPool ForStage(int order)
        {
            // Without a run, no expansions are listed and the key is just the order, such as "2|".
            Run run = Run.instance;
            string expansions = run ? string.Join(",", ExpansionCatalog.expansionDefs.Where(e => e && run.IsExpansionEnabled(e)).Select(e => e.name)) : "";
            string key = order + "|" + expansions;
            // The check on own rebuilds an entry whose Unity object has been destroyed.
            if (byStage.TryGetValue(key, out DccsPool own) && own) return own;
            try { own = BuildForStage(order); }
            catch (Exception e) { Log.Error("the stage " + order + " monsters failed, the valley's own instead: " + e); own = null; }
            // A failed or empty build stores Pool under the key, so that order is not tried again
            // in this session.
            if (!own) own = Pool;
            byStage[key] = own;
            return own;
        }

        // each stage's "dp...Monsters" pool key from the game's asset paths, with the
        // stage scene its folder belongs to
        private static IEnumerable<KeyValuePair<SceneDef, string>> StagePools()
        {
            Type[] types;
            // GetTypes can fail when some types cannot load; the types that did load are still
            // used.
            try { types = typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (Type type in types.Where(t => t.Namespace == typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common).Namespace))
            {
                // Only names of exactly three parts that begin with "RoR2" count, and the last
                // part is the folder, such as "Common" from "RoR2_Base_Common".
                string[] words = type.Name.Split('_');
                if (words.Length != 3 || words[0] != "RoR2") continue;
                string folder = words[2];
                foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Static))
                {
                    // Keeps keys shaped like "dp…Monsters_asset" and drops those that start with
                    // "dpIT".
                    if (!member.Name.StartsWith("dp") || !member.Name.EndsWith("Monsters_asset") || member.Name.StartsWith("dpIT")) continue;
                    // The key can be a static field or a static property, and is read either way.
                    string key = (member as FieldInfo) != null ? ((member as FieldInfo).GetValue(null) as string) : ((member as PropertyInfo)?.GetValue(null) as string);
                    SceneDef sceneDef = SceneFor(folder);
                    // Keys whose folder matches no scene are dropped; the iterator is lazy, so the
                    // reflection runs again on each enumeration.
                    if (key != null && sceneDef) yield return new KeyValuePair<SceneDef, string>(sceneDef, key);
                }
            }
        }

        // the scene of an asset folder: by its name, otherwise the first stage whose name starts with it
        private static SceneDef SceneFor(string folder)
        {
            // An exact scene name wins; otherwise the first stage in catalog order whose name
            // starts with the folder is used.
            SceneDef direct = SceneCatalog.FindSceneDef(folder);
            if (direct) return direct;
            foreach (SceneDef sd in SceneCatalog.allSceneDefs)
                if (sd && sd.sceneType == SceneType.Stage && sd.cachedName.StartsWith(folder)) return sd;
            return null;
        }

        // a pool category's selections: those always included, plus the conditional ones
        // whose expansions are enabled, or the no-condition ones when none is
        private static IEnumerable<DirectorCardCategorySelection> Entries(DccsPool.Category category)
        {
            Run run = Run.instance;
            // An entry is kept only when all its required expansions are enabled, with null ones
            // ignored; without a run, any real requirement fails.
            DccsPool.ConditionalPoolEntry[] conditional = (category.includedIfConditionsMet ?? new DccsPool.ConditionalPoolEntry[0])
                .Where(e => e != null && e.dccs && (e.requiredExpansions ?? new ExpansionDef[0]).All(x => !x || (run && run.IsExpansionEnabled(x)))).ToArray();
            // Always-included selections come first; the fallback entries are used only when no
            // conditional entry is left.
            return (category.alwaysIncluded ?? new DccsPool.PoolEntry[0]).Concat(conditional.Length > 0 ? conditional : (category.includedIfNoConditionsMet ?? new DccsPool.PoolEntry[0]))
                .Where(e => e != null && e.dccs).Select(e => e.dccs);
        }

        // a stage order's monster pool: every non-champion card of that order's stages
        // (expansion stages only when enabled, family categories skipped), cloned at
        // weight 1, in their categories at the first weight found for each; null when
        // there is none
        private static DccsPool BuildForStage(int order)
        {
            Run run = Run.instance;
            Dictionary<string, KeyValuePair<string, DirectorCard>> found = new Dictionary<string, KeyValuePair<string, DirectorCard>>();
            Dictionary<string, float> weights = new Dictionary<string, float>();
            List<string> choices = new List<string>();
            foreach (KeyValuePair<SceneDef, string> entry in StagePools())
            {
                SceneDef sceneDef = entry.Key;
                // StagePools yields one pair per key, so a stage with several pools is read for
                // each of them.
                if (sceneDef.sceneType != SceneType.Stage || sceneDef.stageOrder != order) continue;
                // Without a run, the expansion check is skipped and expansion stages are included.
                if (sceneDef.requiredExpansion && run && !run.IsExpansionEnabled(sceneDef.requiredExpansion)) continue;
                DccsPool asset = Addressables.LoadAssetAsync<DccsPool>(entry.Value).WaitForCompletion();
                if (!asset || asset.poolCategories == null) continue;
                // The stage names are used only for the log line.
                choices.Add(sceneDef.cachedName);
                foreach (DccsPool.Category category in asset.poolCategories)
                {
                    if (IsFamily(category)) continue;
                    foreach (DirectorCardCategorySelection dccs in Entries(category))
                        foreach (DirectorCardCategorySelection.Category cat in dccs.categories ?? new DirectorCardCategorySelection.Category[0])
                        {
                            // Champions are left out, so a stage pool has no boss category.
                            if (cat.name == Champions) continue;
                            // The first weight seen for a category name wins: Basic Monsters at 4
                            // in one stage and 3 in a later one stays 4.
                            if (!weights.ContainsKey(cat.name)) weights[cat.name] = cat.selectionWeight;
                            foreach (DirectorCard card in cat.cards ?? new DirectorCard[0])
                            {
                                string name = NameOf(card);
                                // A monster is taken from the first card found for it, and later
                                // stages' cards for it are ignored.
                                if (name == null || found.ContainsKey(name)) continue;
                                DirectorCard own = (DirectorCard)clone.Invoke(card, null);
                                // Weight 1 gives every monster in a category the same chance,
                                // whatever weight its stage gave it.
                                own.selectionWeight = 1;
                                found[name] = new KeyValuePair<string, DirectorCard>(cat.name, own);
                            }
                        }
                }
            }
            // Null sends ForStage to Pool.
            if (found.Count == 0) return null;
            DirectorCardCategorySelection monsters = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            monsters.name = "dccsFinalValleyMonstersStage" + order;
            // HideAndDontSave keeps the built object from being unloaded or saved with a scene.
            monsters.hideFlags = HideFlags.HideAndDontSave;
            // Cards are grouped by the category they were found in, each group under the first
            // weight found for that name, or 1.
            monsters.categories = found.Values.GroupBy(v => v.Key).Select(g => new DirectorCardCategorySelection.Category
            {
                name = g.Key,
                selectionWeight = weights.TryGetValue(g.Key, out float w) ? w : 1f,
                cards = g.Select(v => v.Value).ToArray(),
            }).ToArray();
            DccsPool pools = ScriptableObject.CreateInstance<DccsPool>();
            pools.name = "dpFinalValleyMonstersStage" + order;
            pools.hideFlags = HideFlags.HideAndDontSave;
            pools.poolCategories = new[] { new DccsPool.Category
            {
                name = "Standard", categoryWeight = 1f,
                alwaysIncluded = new[] { new DccsPool.PoolEntry { dccs = monsters, weight = 1f } },
                includedIfConditionsMet = new DccsPool.ConditionalPoolEntry[0],
                includedIfNoConditionsMet = new DccsPool.PoolEntry[0],
            } };
            // The log shows each card's minimum stage count plus one, so a card with a minimum of
            // 2 shows as "(s3+)".
            Log.Info("the valley's monsters for stage " + order + " (" + string.Join(", ", choices) + "): " + string.Join("; ", monsters.categories.Select(c => c.name + " " + c.selectionWeight + ": " + string.Join(", ", c.cards.Select(card => NameOf(card).Replace("csc", "") + (card.minimumStageCompletions > 0 ? " (s" + (card.minimumStageCompletions + 1) + "+)" : ""))))));
            return pools;
        }

        // The valley's own pool: the roster's cards (no minimum stages; taken from other
        // stages at the Titanic Plains' most common weight of their category) in one
        // category, beside the Titanic Plains' family categories; that pool itself if
        // building fails.
        internal static DccsPool Pool { get { if (!pool) { try { pool = Build(); } catch (Exception e) { Log.Error("the Final Valley's monster pool failed, Titanic Plains' instead: " + e); pool = Load<DccsPool>("dpGolemplainsMonsters"); } } return pool; } }

        private static DccsPool Build()
        {
            // Once every roster name has a card, the search stops.
            HashSet<string> monstersDefs = new HashSet<string>(monsters.Select(m => m[0]));
            // per monster: its category and its card
            Dictionary<string, KeyValuePair<string, DirectorCard>> found = new Dictionary<string, KeyValuePair<string, DirectorCard>>();
            Dictionary<string, float> weights = new Dictionary<string, float>();
            Dictionary<string, int> commonWeights = new Dictionary<string, int>();
            foreach (string source in sources)
            {
                DirectorCardCategorySelection asset = Load<DirectorCardCategorySelection>(source);
                if (!asset) continue;
                // Only the first source sets category weights, and its cards keep their own
                // weights.
                bool firstSource = source == sources[0];
                foreach (DirectorCardCategorySelection.Category category in asset.categories)
                {
                    DirectorCard[] cards = category.cards ?? new DirectorCard[0];
                    if (firstSource && !weights.ContainsKey(category.name))
                    {
                        weights[category.name] = category.selectionWeight;
                        // The most common card weight in that category: cards weighted 1, 1 and 2
                        // give 1, and on a tie the weight seen first wins.
                        if (cards.Length > 0) commonWeights[category.name] = cards.GroupBy(c => c.selectionWeight).OrderByDescending(g => g.Count()).First().Key;
                    }
                    foreach (DirectorCard card in cards)
                    {
                        string name = NameOf(card);
                        if (name == null || !monstersDefs.Contains(name) || found.ContainsKey(name)) continue;
                        DirectorCard own = (DirectorCard)clone.Invoke(card, null);
                        if (!firstSource)
                        {
                            // A card from a later source takes that common weight for its category
                            // name, or 1 when the first source has no such category or that
                            // category has no cards.
                            own.selectionWeight = commonWeights.TryGetValue(category.name, out int w) ? w : 1;
                        }
                        // Zero makes every roster monster able to spawn from the start.
                        own.minimumStageCompletions = 0;
                        found[name] = new KeyValuePair<string, DirectorCard>(category.name, own);
                    }
                }
                if (found.Count == monstersDefs.Count) break;
            }
            foreach (string[] monster in monsters)
                if (!found.ContainsKey(monster[0]))
                {
                    // A plain card is built only from a spawn card that loads; its category is the
                    // roster's, not a source's.
                    SpawnCard spawn = Load<SpawnCard>(monster[0]);
                    if (!spawn) continue;
                    found[monster[0]] = new KeyValuePair<string, DirectorCard>(monster[1], new DirectorCard { spawnCard = spawn, selectionWeight = 1, spawnDistance = DirectorCore.MonsterSpawnDistance.Standard });
                    Log.Info("monster " + monster[0] + ": no vanilla card, a plain one in " + monster[1]);
                }
            DirectorCardCategorySelection selection = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            selection.name = "dccsFinalValleyMonsters";
            selection.hideFlags = HideFlags.HideAndDontSave;
            // These weights apply only to category names the first source lacks; any other
            // unmatched name gets 1.
            Dictionary<string, float> defaults = new Dictionary<string, float> { { Champions, 2f }, { Minibosses, 2f }, { Basic, 4f } };
            // A category a card was found in can differ from the roster's, so groups follow the
            // found categories in roster order.
            selection.categories = monsters.Where(m => found.ContainsKey(m[0])).GroupBy(m => found[m[0]].Key)
                .Select(g => new DirectorCardCategorySelection.Category { name = g.Key, selectionWeight = weights.TryGetValue(g.Key, out float w) || defaults.TryGetValue(g.Key, out w) ? w : 1f, cards = g.Select(m => found[m[0]].Value).ToArray() }).ToArray();
            // its family categories kept, the others' weight given to the roster's
            DccsPool plains = Load<DccsPool>("dpGolemplainsMonsters");
            List<DccsPool.Category> categories = new List<DccsPool.Category>();
            // Adds up the weights of the non-family categories that Standard replaces: 0.5 and 0.3
            // would give Standard 0.8.
            float replacedWeight = 0f;
            if (plains)
                foreach (DccsPool.Category category in plains.poolCategories)
                {
                    if (IsFamily(category)) categories.Add(category);
                    else replacedWeight += category.categoryWeight;
                }
            // Standard goes first and gets 0.98 when the fallback pool did not load or had no
            // other categories.
            categories.Insert(0, new DccsPool.Category
            {
                name = "Standard",
                categoryWeight = replacedWeight > 0 ? replacedWeight : 0.98f,
                alwaysIncluded = new[] { new DccsPool.PoolEntry { dccs = selection, weight = 1 } },
                includedIfConditionsMet = new DccsPool.ConditionalPoolEntry[0],
                includedIfNoConditionsMet = new DccsPool.PoolEntry[0],
            });
            DccsPool pools = ScriptableObject.CreateInstance<DccsPool>();
            pools.name = "dpFinalValleyMonsters";
            pools.hideFlags = HideFlags.HideAndDontSave;
            pools.poolCategories = categories.ToArray();
            // Lists each category with its weight and cards, and any minimum stage count that is
            // above zero.
            string now = string.Join("; ", selection.categories.Select(c => c.name + " " + c.selectionWeight + ": " + string.Join(", ", c.cards.Select(card => NameOf(card) + " w" + card.selectionWeight + (card.minimumStageCompletions > 0 ? " from " + card.minimumStageCompletions : "")))));
            Log.Info("monsters: " + now + " | pool: " + string.Join(", ", pools.poolCategories.Select(c => c.name + " " + c.categoryWeight)));
            return pools;
        }

        // the addressable key of a game asset path name, read once from the asset path classes
        internal static string Key(string name)
        {
            // The map is built on the first call and reused after that.
            if (keys == null)
            {
                keys = new Dictionary<string, string>();
                Type[] types;
                try { types = typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common).Assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types.Where(t => t.Namespace == typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common).Namespace))
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                        if (field.FieldType == typeof(string) && !keys.ContainsKey(field.Name)) keys[field.Name] = (string)field.GetValue(null);
                    foreach (PropertyInfo prop in type.GetProperties(BindingFlags.Public | BindingFlags.Static))
                        if (prop.PropertyType == typeof(string) && !keys.ContainsKey(prop.Name)) keys[prop.Name] = (string)prop.GetValue(null);
                }
            }
            return keys.TryGetValue(name, out string key) ? key : null;
        }

        private static T Load<T>(string name) where T : UnityEngine.Object
        {
            // Names are given without the suffix, so "_asset" is added here to match the path
            // member names.
            string key = Key(name + "_asset");
            // WaitForCompletion blocks the calling thread until the asset has loaded.
            if (key != null) return Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
            Log.Warning("no addressable " + name);
            return null;
        }

        /// <summary>
        /// A null card, or one without a spawn card, gives null, and callers skip it.
        /// </summary>
        private static string NameOf(DirectorCard card) { SpawnCard spawn = card?.GetSpawnCard(); return spawn ? spawn.name : null; }

        // a category holding a monster family selection
        private static bool IsFamily(DccsPool.Category category)
        {
            // Any entry whose selection is a family selection, in any of the three lists, marks
            // the category as a family one.
            Func<IEnumerable<DccsPool.PoolEntry>, bool> family = entries => entries != null && entries.Any(e => e != null && e.dccs is FamilyDirectorCardCategorySelection);
            return family(category.alwaysIncluded) || family(category.includedIfConditionsMet) || family(category.includedIfNoConditionsMet);
        }

        /// <summary>
        /// Maps path member names to addressable keys; it stays null until Key is first called.
        /// </summary>
        private static Dictionary<string, string> keys;
    }
}
