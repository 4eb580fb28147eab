/*
 * Tests the plug-in's self-contained helpers against the one game booted by the shared fixture:
 * leap routes with and without a world collider in the way, bilingual book text and bond lookup,
 * tutorial pages, arena zones, and combo lookup. Tests that change shared state undo it in a
 * finally block, so later tests see the world without the wall and English text.
 */
using System.Linq;
using DravaRio;
using RoR2;
using UnityEngine;
using Xunit;

namespace DravaRio.Tests
{
    [Collection("Game")]
    public class LeafTests
    {
        [Fact]
        public void LeapArcsOverOpenGroundAndRoutesOverAWall()
        {
            var open = AllavoLeap.Plan(new Vector3(0, 0, 0), new Vector3(40, 0, 0));
            Assert.Equal(new Vector3(0, 0, 0), open.At(0f));
            Assert.Equal(new Vector3(40, 0, 0), open.At(1f));
            // 40 across: the arc rises 30 percent of it at the middle
            Assert.Equal(12f, open.At(0.5f).y, 3);
            // Halfway through the leap the body is also halfway across, x 20 of 40.
            Assert.Equal(20f, open.At(0.5f).x, 3);

            // The wall is a 4 wide, 40 tall box centred at x 20, between the two ends; its top is
            // at y 40 (20 + 40 / 2).
            var wall = new GameObject("wall") { layer = LayerIndex.world.intVal };
            var box = wall.AddComponent<BoxCollider>();
            box.center = new Vector3(20, 20, 0);
            box.size = new Vector3(4, 40, 10);
            try
            {
                var over = AllavoLeap.Plan(new Vector3(0, 0, 0), new Vector3(40, 0, 0));
                Assert.Equal(new Vector3(40, 0, 0), over.To);
                // Samples 101 points, t 0 to 1 in steps of 0.01, and the bound leaves 0.1 of slack
                // for a peak that falls between samples.
                float highest = Enumerable.Range(0, 101).Max(i => over.At(i / 100f).y);
                // the route climbs 6 above the wall's top
                Assert.True(highest >= 45.9f, "highest " + highest);
            }
            finally { Object.DestroyImmediate(wall); }
        }

        [Fact]
        public void BookFollowsLanguageAndFindsBondsEitherWay()
        {
            Assert.True(AllavoBook.ShownGift("SasukeShippudenBody", out var gift));
            try
            {
                // The current language is global to the game, so the finally returns it to
                // English.
                Language.SetCurrentLanguage("es");
                Assert.Equal(gift.Item1.es, gift.Item1.Now);
                Language.SetCurrentLanguage("en");
                Assert.Equal(gift.Item1.en, gift.Item1.Now);
            }
            finally { Language.SetCurrentLanguage("en"); }
            var bond = AllavoBook.Of("NarutoShippudenBody", "SasukeShippudenBody");
            Assert.NotNull(bond);
            Assert.Same(bond, AllavoBook.Of("SasukeShippudenBody", "NarutoShippudenBody"));
            // A body paired with itself has no bond.
            Assert.Null(AllavoBook.Of("NarutoShippudenBody", "NarutoShippudenBody"));
        }

        [Fact]
        public void TutorialPagesEndWithTheWallRow()
        {
            Assert.True(AllavoTutorialBook.Has("NarutoShippudenBody"));
            Assert.False(AllavoTutorialBook.Has("CommandoBody"));
            Assert.Null(AllavoTutorialBook.Of("CommandoBody"));
            // Each character that has a page must end it with a Wall row.
            foreach (var id in Allavo.characters.Where(AllavoTutorialBook.Has))
                Assert.Equal(TutorialRow.Wall, AllavoTutorialBook.Of(id).lines.Last().kind);
        }

        [Fact]
        public void ArenaTellsPoolFloorAndBelow()
        {
            var arena = new AllavoArena { center = Vector3.zero, radius = 26f, pool = new Vector3(0, 0, 50), poolRadius = 20f };
            Assert.True(arena.InPool(new Vector3(15, 5, 50)));
            // The same point 31 up is out, so the pool test also bounds height, not only the 15 of
            // horizontal distance.
            Assert.False(arena.InPool(new Vector3(15, 31, 50)));
            Assert.False(new AllavoArena().InPool(Vector3.zero));
            // 26.5 from the centre still counts as floor with a radius of 26.
            Assert.True(arena.OnFloor(new Vector3(26.5f, 0, 0)));
            Assert.False(arena.OnFloor(new Vector3(0, -7, 0)));
            Assert.True(arena.Below(new Vector3(500, -31, 0)));
            Assert.False(arena.Below(new Vector3(0, -29, 0)));
        }

        [Fact]
        public void CombosFoundEitherWayAndIndexRoundTrips()
        {
            var combo = AllavoCombos.For("NarutoShippudenBody", "SasukeShippudenBody");
            Assert.NotNull(combo);
            Assert.Same(combo, AllavoCombos.For("SasukeShippudenBody", "NarutoShippudenBody"));
            Assert.Same(combo, AllavoCombos.Get(AllavoCombos.IndexOf(combo)));
            // An index equal to the count, one past the last combo, gives null.
            Assert.Null(AllavoCombos.Get(AllavoCombos.all.Count));
            Assert.Null(AllavoCombos.For("NarutoShippudenBody", "NarutoShippudenBody"));
        }
    }
}
