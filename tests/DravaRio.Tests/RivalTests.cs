// Rivals, the multi-phase rival boss, the Allavo item tier and scrap, and the Ichiraku stand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DravaRio.Ichiraku;
using HarmonyLib;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace DravaRio.Tests
{
    // What the tests of this file share: a calling mod's rival and mastery, a run in the valley's duel, hits.
    static class RivalPlay
    {
        const BindingFlags Statics = BindingFlags.Static | BindingFlags.NonPublic;
        static GameObject Golem => MasterCatalog.FindMasterPrefab("GolemMaster");

        // As a sibling mod does: the game's Golem registered as the Moon's rival of the example's pair, and the
        // player's character (NarutoSixPaths) paying its mastery on the given side; undone after the action.
        public static void WithMoonRival(bool masteryNaruto, Func<CharacterMaster, int, int> pay, Action action)
        {
            AllavoRivals.Register(AllavoValley.SixPaths, false, Golem);
            AllavoRivals.RegisterMastery(Allavo.NarutoSixPaths, masteryNaruto, pay);
            try { action(); }
            finally
            {
                ((List<AllavoRivals.Rival>)typeof(AllavoRivals).GetField("rivals", Statics).GetValue(null)).RemoveAll(r => r.masterPrefab == Golem);
                ((IDictionary)typeof(AllavoRivals).GetField("masteries", Statics).GetValue(null)).Remove(Allavo.NarutoSixPaths);
                TheGame.Run("run_end");
            }
        }

        // The valley by night and its duel, until the rival has come; what was printed.
        public static string MoonDuel()
        {
            TheGame.StartRun();
            return TheGame.Valley("moon") + TheGame.Run("fv_duel") + TheGame.Printed(() => TheGame.Wait(4f));
        }

        public static AllavoRivalBoss Boss => Object.FindObjectsOfType<AllavoRivalBoss>().SingleOrDefault();

        // The biggest hit there is, once a frame, until `until` or the frames run out.
        public static void Pound(HealthComponent health, int frames, Func<bool> until)
        {
            for (int i = 0; i < frames && !until(); i++)
            {
                if (health) health.TakeDamage(new DamageInfo { damage = 1e6f });
                TheGame.Frames(1);
            }
        }

        // The Allavo tier's items (a sibling mod assigns its own; here two of the game's), for the action; then as they were.
        public static void WithTierItems(Action<ItemDef, ItemDef> action)
        {
            var knurl = ItemCatalog.allItemDefs.First(d => d.name == "Knurl");
            var gland = ItemCatalog.allItemDefs.First(d => d.name == "BeetleGland");
            var tierField = typeof(ItemDef).GetField("_itemTierDef", BindingFlags.Instance | BindingFlags.NonPublic);
            var was = (tierField.GetValue(knurl), tierField.GetValue(gland));
            AllavoTier.Assign(knurl);
            AllavoTier.Assign(gland);
            try { action(knurl, gland); }
            finally
            {
                AllavoTier.items.Remove(knurl);
                AllavoTier.items.Remove(gland);
                tierField.SetValue(knurl, was.Item1);
                tierField.SetValue(gland, was.Item2);
                TheGame.Run("run_end");
            }
        }
    }

    [Collection("Game")]
    public class RivalTests
    {
        // The last line the mod printed.
        static string Said(string printed) => printed.Split('\n').Select(l => l.TrimEnd('\r')).Last(l => l.StartsWith("[Allavo]"));

        [Fact]
        public void RivalsArePickedForTheirSideListedAndCommanded()
        {
            Assert.Contains("rival SixPaths (tier 2) Naruto, the Sun: QuaneniaNarutoSixPathsMonsterMaster", TheGame.Run("allavo_rivals"));
            Assert.Contains("no rival alive", TheGame.Run("allavo_rival"));
            RivalPlay.WithMoonRival(true, (m, n) => n, () =>
            {
                Assert.Contains("the Moon's rival: SixPaths (tier 2, GolemMaster)", RivalPlay.MoonDuel());
                var boss = RivalPlay.Boss;
                Assert.Contains("rival GolemBody(Clone): phase 1 of 2, health 250/250", TheGame.Run("allavo_rival"));
                // Bars are clamped to 2..3; a guard is shown as set, "off" clears it; an unknown word only reports.
                Assert.Contains("phase 1 of 3", TheGame.Run("allavo_rival bars 5"));
                Assert.EndsWith("phase 1 of 3, health 250/250, guard 0.50", Said(TheGame.Run("allavo_rival guard 0.5")));
                Assert.Equal(0.5f, boss.guard);
                Assert.EndsWith("phase 1 of 3, health 250/250", Said(TheGame.Run("allavo_rival guard off")));
                Assert.Equal(-1f, boss.guard);
                Assert.EndsWith("phase 1 of 3, health 250/250", Said(TheGame.Run("allavo_rival foo")));
                // The change starts once, for a rival not yet changing.
                Assert.Contains("1 rival(s) changing", TheGame.Run("allavo_rival_change"));
                Assert.True(boss.changing);
                Assert.Contains("0 rival(s) changing", TheGame.Run("allavo_rival_change"));
            });
        }

        [Fact]
        public void ARivalsDeathPaysTheOtherSidesMasteryAndTellsTheChat()
        {
            foreach (bool naruto in new[] { true, false })
            {
                var paid = new List<(CharacterMaster, int)>();
                RivalPlay.WithMoonRival(naruto, (master, levels) => { paid.Add((master, levels)); return levels; }, () =>
                {
                    RivalPlay.MoonDuel();
                    var boss = RivalPlay.Boss;
                    string chat = TheGame.Printed(() => RivalPlay.Pound(boss.body.healthComponent, 3000, () => !boss));
                    Assert.False(boss);
                    // The Moon's rival pays Naruto's side only.
                    if (naruto)
                    {
                        Assert.Equal(new[] { (TheGame.Player.master, AllavoRivals.rewardLevels) }, paid);
                        Assert.Contains("[Chat] <style=cIsUtility>Player beat their rival!</style> Their mastery rises <style=cIsDamage>5 levels</style>.", chat);
                    }
                    else
                    {
                        Assert.Empty(paid);
                        Assert.DoesNotContain("beat their rival", chat);
                    }
                });
            }
        }
    }

    [Collection("Game")]
    public class RivalBossTests
    {
        [Fact]
        public void ItHoldsAtOneHealthChangesRefillsAndThenCanFall()
        {
            RivalPlay.WithMoonRival(true, (m, n) => n, () =>
            {
                RivalPlay.MoonDuel();
                var boss = RivalPlay.Boss;
                var health = boss.body.healthComponent;
                int phaseTwo = 0;
                boss.onPhaseTwo += _ => phaseTwo++;
                RivalPlay.Pound(health, 1000, () => boss.changing);
                // Its first bar spent: it stays at 1 health, immune, changing.
                Assert.True(boss.changing);
                Assert.Equal(1f, health.health);
                health.TakeDamage(new DamageInfo { damage = 1e6f });
                Assert.Equal(1f, health.health);
                Assert.True(boss.body.HasBuff(RoR2Content.Buffs.Immune));
                // The change ends by its timer (no transition state), then the bar refills over fillTime.
                TheGame.Wait(boss.changeTime + boss.fillTime + 0.2f);
                Assert.Equal((2, false, 1), (boss.phase, boss.changing, phaseTwo));
                Assert.Equal(health.fullHealth, health.health);
                Assert.False(boss.body.HasBuff(RoR2Content.Buffs.Immune));
                // Its last bar: now it can fall.
                RivalPlay.Pound(health, 3000, () => !boss);
                Assert.False(boss);
            });
        }

        [Fact]
        public void ItsSecondBarTakesTheHealthAndNameItsModGivesIt()
        {
            RivalPlay.WithMoonRival(true, (m, n) => n, () =>
            {
                RivalPlay.MoonDuel();
                var boss = RivalPlay.Boss;
                var health = boss.body.healthComponent;
                // As a rival's mod sets it: its second life twice as long, under another name.
                boss.phaseTwoHealth = 2f;
                boss.phaseTwoNameToken = "RIVAL_SECOND_FORM";
                TheGame.Run("allavo_rival_change");
                TheGame.Wait(boss.changeTime + boss.fillTime + 0.2f);
                Assert.Equal((2, 500f, 500f, "RIVAL_SECOND_FORM"), (boss.phase, health.fullHealth, health.health, boss.body.baseNameToken));
            });
        }

        static readonly List<INetMessage> sent = new List<INetMessage>();
        static void Record(INetMessage message) => sent.Add(message);

        [Fact]
        public void ItsGuardIsSentToTheClientsAndShownThere()
        {
            var harmony = new Harmony("tests.rival.guard");
            harmony.Patch(AccessTools.Method(typeof(R2API.Networking.NetworkingAPI), "Send"), prefix: new HarmonyMethod(typeof(RivalBossTests), nameof(Record)));
            RivalPlay.WithMoonRival(true, (m, n) => n, () =>
            {
                try
                {
                    RivalPlay.MoonDuel();
                    var boss = RivalPlay.Boss;
                    sent.Clear();
                    TheGame.Run("allavo_rival guard 0.5");
                    var message = sent.Single(m => m.GetType().Name == "RivalGuardMessage");
                    TheGame.Run("allavo_rival guard off");
                    // A client reads the message off the wire and shows the guard it carries.
                    var writer = new NetworkWriter();
                    message.Serialize(writer);
                    var received = (INetMessage)Activator.CreateInstance(message.GetType());
                    received.Deserialize(new NetworkReader(writer.ToArray()));
                    NetworkServer.active = false;
                    try { received.OnReceived(); }
                    finally { NetworkServer.active = true; }
                    Assert.Equal(0.5f, boss.guard);
                    Assert.Equal((Color32)boss.guardColor, (Color32)new Color(1f, 0.78f, 0.22f));
                }
                finally { harmony.UnpatchAll("tests.rival.guard"); }
            });
        }

        [Fact]
        public void AHitIsCappedAndASteadyBeatingThrottled()
        {
            RivalPlay.WithMoonRival(true, (m, n) => n, () =>
            {
                RivalPlay.MoonDuel();
                var health = RivalPlay.Boss.body.healthComponent;
                // One hit takes at most 5% of the bar.
                health.TakeDamage(new DamageInfo { damage = 1e6f });
                Assert.Equal(250f - 12.5f, health.health, 3);
                // After a second of blows, each one lands far weaker, but never under a tenth.
                RivalPlay.Pound(health, 60, () => false);
                float before = health.health;
                health.TakeDamage(new DamageInfo { damage = 1e6f });
                Assert.InRange(before - health.health, 1.25f - 1e-3f, 6f);
            });
        }

        [Fact]
        public void ItIsPutBackWhereItLastStoodWhenItFallsOutOfTheArena()
        {
            TheGame.StartRun();
            try
            {
                // The Sun's rival: the example's Naruto, standing on ground.
                TheGame.Run("fv_valley sun");
                TheGame.Run("fv_duel");
                TheGame.Wait(4f);
                var body = RivalPlay.Boss.body;
                var motor = body.characterMotor;
                var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
                ground.transform.position = body.footPosition + Vector3.down;
                ground.AddComponent<BoxCollider>().size = new Vector3(20f, 2f, 20f);
                var stood = body.footPosition;
                TheGame.Frames(3);
                // Thrown far off and down, with nothing under it.
                motor.isGrounded = false;
                body.transform.position = stood + new Vector3(500f, -300f, 0f);
                motor.velocity = Vector3.down * 10f;
                TheGame.Wait(0.1f);
                Assert.True(body.footPosition.y < stood.y - 40f);
                TheGame.Wait(0.2f);
                Assert.Equal(stood + Vector3.up * 0.5f, body.footPosition);
                Assert.Equal(Vector3.zero, motor.velocity);
                Object.Destroy(ground);
            }
            finally { TheGame.Run("run_end"); }
        }
    }

    [Collection("Game")]
    public class RivalDuelTests
    {
        [Fact]
        public void ThePillarsSealShowsItsPageAndTheRivalFightsToTheValleysBossTrack()
        {
            try
            {
                TheGame.StartRun();
                TheGame.Run("fv_valley sun");
                var page = Object.FindObjectsOfType<GenericInspectInfoProvider>().Single().InspectInfo.Info;
                Assert.Equal(("QUANENIA_FINALVALLEY_DUEL_NAME", "QUANENIA_FINALVALLEY_LORE"), (page.TitleToken, page.FlavorToken));
                Assert.NotNull(page.Visual);
                var valley = SceneCatalog.mostRecentSceneDef;
                Assert.Same(valley.mainTrack, MusicController.instance.currentTrack);
                TheGame.Run("fv_duel");
                TheGame.Wait(4f);
                Assert.Same(valley.bossTrack, MusicController.instance.currentTrack);
            }
            finally { TheGame.Run("run_end"); }
        }
    }

    [Collection("Game")]
    public class RivalTierTests
    {
        [Fact]
        public void TheTierAndItsScrapAreContentWithTheirColours()
        {
            var tier = ItemTierCatalog.GetItemTierDef((ItemTier)7042);
            Assert.Same(AllavoTier.def, tier);
            Assert.False(tier.canScrap || tier.canRestack || tier.canRebirth);
            var scrap = ItemCatalog.allItemDefs.Single(d => d.name == "AllavoScrap");
            Assert.Same(AllavoTier.scrap, scrap);
            Assert.Equal((ItemTier)7042, scrap.tier);
            Assert.True(scrap.ContainsTag(ItemTag.Scrap));
            Assert.Equal("Allavo Scrap", Language.GetString(scrap.nameToken));
            Assert.True(PickupCatalog.FindPickupIndex(scrap.itemIndex).isValid);
            // The hooks answer the tier's two colour slots, and leave the others as they are.
            Assert.Equal(new Color32(186, 128, 255, 255), ColorCatalog.GetColor(tier.colorIndex));
            Assert.Equal(new Color32(104, 62, 170, 255), ColorCatalog.GetColor(tier.darkColorIndex));
            Assert.Equal("BA80FF", ColorCatalog.GetColorHexString(tier.colorIndex));
            Assert.Equal("683EAA", ColorCatalog.GetColorHexString(tier.darkColorIndex));
            // The game's boss art and scrap in the tier's colours: the icons' gradient (halfway from orange to violet at
            // their bottom left), the highlight and the scrap's model in the text colour, the droplet's particles violet
            // then orange and its light violet.
            Assert.Equal("RGBA(0.794, 0.447, 0.571, 1.000)", ((Texture2D)tier.bgIconTexture).GetPixel(0, 0).ToString());
            Assert.Equal("RGBA(0.794, 0.447, 0.571, 1.000)", scrap.pickupIconSprite.texture.GetPixel(0, 0).ToString());
            Assert.Equal(new Color32(186, 128, 255, 255), (Color32)tier.highlightPrefab.GetComponent<RoR2.UI.HighlightRect>().highlightColor);
            Assert.Equal(new Color32(186, 128, 255, 255), (Color32)scrap.pickupModelPrefab.GetComponent<Renderer>().sharedMaterial.color);
            var violet = new Color32(150, 92, 255, 255);
            Assert.Equal(new[] { violet, new Color32(255, 136, 36, 255) },
                tier.dropletDisplayPrefab.GetComponentsInChildren<ParticleSystem>(true).Select(p => (Color32)p.main.startColor.color));
            Assert.Equal(violet, (Color32)tier.dropletDisplayPrefab.GetComponent<Light>().color);
        }

        [Fact]
        public void ARunWithTheExpansionOnCanDropTheScrapAndTheTiersItems()
        {
            RivalPlay.WithTierItems((knurl, gland) =>
            {
                TheGame.StartRun(expansion: true);
                Assert.Contains(AllavoTier.scrap.itemIndex, Run.instance.availableItems);
                Assert.Contains(knurl.itemIndex, Run.instance.availableItems);
                // Off (the default), the scrap stays out.
                TheGame.StartRun();
                Assert.DoesNotContain(AllavoTier.scrap.itemIndex, Run.instance.availableItems);
            });
        }
    }

    [Collection("Game")]
    public class RivalIchirakuTests
    {
        static GameObject Station(string name) => Object.FindObjectsOfType<PickupPickerController>().Select(p => p.gameObject).Single(g => g.name.StartsWith(name));
        static int Carts => Object.FindObjectsOfType<PickupPickerController>().Count(p => p.name.StartsWith("IchirakuCart"));

        [Fact]
        public void AfterTheValleyTheCartComesToAStageWhereSomeoneCarriesAllavo()
        {
            RivalPlay.WithTierItems((knurl, gland) =>
            {
                // Not without a visit to the valley first.
                TheGame.StartRun();
                TheGame.Player.master.inventory.GiveItemPermanent(AllavoTier.scrap);
                Assert.DoesNotContain("Ichiraku at", TheGame.Scene("skymeadow"));
                // After the valley: nobody carries anything Allavo yet, so it stays due for a later stage.
                TheGame.StartRun();
                TheGame.Run("fv_valley sun");
                Assert.DoesNotContain("Ichiraku at", TheGame.Scene("skymeadow"));
                Assert.Equal(0, Carts);
                TheGame.Player.master.inventory.GiveItemPermanent(knurl);
                string printed = TheGame.Scene("skymeadow");
                Assert.Contains("[Chat] <style=cIsUtility>You smell ramen somewhere nearby...</style>", printed);
                Assert.Equal(1, Carts);
                Assert.Single(Object.FindObjectsOfType<PickupPickerController>(), p => p.name.StartsWith("IchirakuPot"));
                // Once only.
                Assert.DoesNotContain("Ichiraku at", TheGame.Scene("skymeadow"));
            });
        }

        [Fact]
        public void TheCartTradesOnceAndThePotTurnsAnItemIntoScrap()
        {
            RivalPlay.WithTierItems((knurl, gland) =>
            {
                var hands = TheGame.StartRun().GetComponent<Interactor>();
                var inventory = TheGame.Player.master.inventory;
                Assert.Contains("kz_pick: no Ichiraku panel open", TheGame.Run("kz_pick 0"));
                Assert.Contains("Ichiraku at (0.00, 0.00, 8.00) pot at (-4.30, 0.00, 8.60)", TheGame.Run("kz_ichiraku"));
                GameObject cart = Station("IchirakuCart"), pot = Station("IchirakuPot");
                // With nothing Allavo to trade or to cook, both stations are greyed.
                Assert.Equal(Interactability.ConditionsNotMet, cart.GetComponent<PickupPickerController>().GetInteractability(hands));
                Assert.False(hands.AttemptInteraction(pot));

                // Teuchi: one scrap pays for one of the tier's items.
                inventory.GiveItemPermanent(AllavoTier.scrap);
                Assert.True(hands.AttemptInteraction(cart));
                var menu = cart.GetComponent<PickupPickerController>().options.Select(o => ItemCatalog.GetItemDef(PickupCatalog.GetPickupDef(o.pickup.pickupIndex).itemIndex)).ToList();
                Assert.Equal(new[] { gland, knurl }.OrderBy(d => d.name), menu.OrderBy(d => d.name));
                TheGame.Run("kz_pick 0");
                Assert.Equal(0, inventory.GetItemCountPermanent(AllavoTier.scrap));
                Assert.Equal(1, inventory.GetItemCountPermanent(menu[0]));
                Assert.False(cart.GetComponent<NetworkUIPromptController>().inUse);
                // Served once: the next visit hears Teuchi's line and no panel opens.
                inventory.GiveItemPermanent(AllavoTier.scrap);
                string refused = TheGame.Printed(() => hands.AttemptInteraction(cart));
                Assert.Contains("[Chat] <style=cIsUtility>Teuchi:</style> One trade per customer, there's a queue!", refused);
                Assert.False(cart.GetComponent<NetworkUIPromptController>().inUse);

                // The pot: the item goes into the broth, one scrap comes out.
                Assert.True(hands.AttemptInteraction(pot));
                TheGame.Run("kz_pick 0");
                Assert.Equal(0, inventory.GetItemCountPermanent(menu[0]));
                Assert.Equal(2, inventory.GetItemCountPermanent(AllavoTier.scrap));
            });
        }

        [Fact]
        public void TeuchiTakesAnotherItemAsPaymentButNeverTheOneOrdered()
        {
            RivalPlay.WithTierItems((knurl, gland) =>
            {
                var hands = TheGame.StartRun().GetComponent<Interactor>();
                var inventory = TheGame.Player.master.inventory;
                TheGame.Run("kz_ichiraku");
                var cart = Station("IchirakuCart");
                // One knurl and no scrap: the knurl can't pay for itself, so only the gland is on the menu.
                inventory.GiveItemPermanent(knurl);
                Assert.True(hands.AttemptInteraction(cart));
                Assert.Equal(new[] { PickupCatalog.FindPickupIndex(gland.itemIndex) }, cart.GetComponent<PickupPickerController>().options.Select(o => o.pickup.pickupIndex));
                TheGame.Run("kz_pick 0");
                Assert.Equal((0, 1), (inventory.GetItemCountPermanent(knurl), inventory.GetItemCountPermanent(gland)));
            });
        }
    }
}
