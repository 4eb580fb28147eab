/*
 * Defines every two-character combo as data, along with the geometry its effects share. Each
 * private factory fills one AllavoCombo with an id, the a and b strings that For compares, a
 * duration, an optional radius and damageCoefficient, a string-keyed numbers table of beat times
 * and sizes, and a timed array of AllavoCamera shots. The static list all calls each factory once
 * before the class is first used, and a combo's index is its place in that list. Lookups go
 * through For by the two names, or through Get and IndexOf by index. The placement helpers read a
 * combo's numbers by key and turn a target point and a forward direction into world points or
 * times, so every caller of a helper gets the same spot.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio
{
    /// <summary>
    /// The combos allavo knows, and the order each one reads its numbers in.
    ///
    /// This is the one place the numbers are ASSIGNED. Everything else asks for
    /// them by name, so a change to a move is a change of a value here and nowhere
    /// else.
    /// </summary>
    public static class AllavoCombos
    {
        /// <summary>
        /// The 22 ids, one per factory and one per entry in all; each factory copies its constant
        /// into combo.id. The order of these constants differs from the list order, and only the
        /// list order sets indices.
        /// </summary>
        public const string RasenganChidori = "RasenganChidori";
        public const string EntonRasenShuriken = "EntonRasenShuriken";
        public const string RasenTarengan = "RasenTarengan";
        public const string HawkCrossCut = "HawkCrossCut";
        public const string TeamSevenFuma = "TeamSevenFuma";
        public const string Goemon = "Goemon";
        public const string DoubleRasengan = "DoubleRasengan";
        public const string HiraishinRasenShuriken = "HiraishinRasenShuriken";
        public const string LightningCage = "LightningCage";
        public const string BlackKunai = "BlackKunai";
        // The clones Tarengan leaves behind.
        public const int tarenganClones = 8;
        /// <summary>
        /// IceDragon's combo is the last entry of all, index 21, even though its id is declared
        /// among the first group.
        /// </summary>
        public const string IceDragon = "IceDragon";
        // The Six Paths combos.
        public const string IndraAshura = "IndraAshura";
        public const string NineBeasts = "NineBeasts";
        public const string KuramaKumite = "KuramaKumite";
        public const string WindAndFire = "WindAndFire";
        public const string Eclipse = "Eclipse";
        public const string YinYang = "YinYang";
        public const string ChibakuKirin = "ChibakuKirin";
        public const string KagutsuchiBlade = "KagutsuchiBlade";
        public const string ShadowSwap = "ShadowSwap";
        public const string SwapShuriken = "SwapShuriken";
        public const string OutOfTime = "OutOfTime";
        /// <summary>
        /// Eight fits NineCloneSpot's 45-degree step: indices 0 to 7 go once around the full
        /// circle, and index 8 would land on index 0's angle again.
        /// </summary>
        public const int nineClones = 8;
        /// <summary>
        /// Nine orbs at EclipseOrb's 40-degree step start at 0, 40, … 320 degrees and fill the
        /// circle evenly.
        /// </summary>
        public const int orbCount = 9;
        /// <summary>
        /// Four clones at SwapCloneStand's 1.5-unit step stand at narutoSide + 1.5, 3.0, 4.5 and
        /// 6.0; with ShadowSwap's narutoSide of 0.8 that is 2.3, 3.8, 5.3 and 6.8 to the right.
        /// </summary>
        public const int swapClones = 4;

        /// <summary>
        /// Finds the combo for two names by a linear scan of all, in list order. Each entry is
        /// tested both ways round, so For(x, y) and For(y, x) return the same combo. No two entries
        /// share an unordered pair, and none pairs a name with itself, so at most one entry can
        /// match. Passing the same name twice gives null, and null also means the pair has no
        /// combo.
        /// </summary>
        public static AllavoCombo For(string first, string second)
        {
            foreach (AllavoCombo combo in all)
            {
                // String == compares by content, so names must match exactly, including case.
                if (combo.a == first && combo.b == second) return combo;
                if (combo.a == second && combo.b == first) return combo;
            }
            return null;
        }

        // Ids travel. An index must resolve to the same combo on every build, so
        // the list is APPEND-ONLY.
        public static AllavoCombo Get(int index)
        {
            // Indices below 0, or at or above all.Count, give null instead of an exception; with
            // 22 entries, 0 to 21 are valid. An index read from elsewhere can therefore be checked
            // with one null test.
            if (index < 0 || index >= all.Count) return null;
            return all[index];
        }

        // -------------------------------------------------------- placements

        // Each placement is one function, used by the Effect that creates the
        // thing and the Beat that checks it.

        /// <summary>Where Tarengan's copies open, in a fan ahead of you.</summary>
        public static Vector3 TarenganCloneSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // With fanArc 150 the angle runs from −75 at i = 0 to +75 at i = 7, in steps of 150 /
            // 7 ≈ 21.4 degrees. The 1f in the divisor keeps the division in floating point. An i
            // outside 0..7 would extend the fan past its ends.
            float arc = combo["fanArc"];
            float angle = -arc * 0.5f + arc * i / (AllavoCombos.tarenganClones - 1f);
            // The flat direction from Allavo.Level is negated before it is turned, so the fan is
            // centred on the side of the target that −flat points to. The angle is negated too, so
            // i = 0 is turned by +75 and i = 7 by −75.
            Vector3 flat = Quaternion.AngleAxis(-angle, Vector3.up)
                * -Allavo.Level(forward, Vector3.forward);
            // Each copy sits fanRadius (6) from the target before Allavo.Ground, which is called
            // with the same 3 and 6 arguments as in every placement here.
            return Allavo.Ground(target + flat * combo["fanRadius"], 3f, 6f);
        }

        /// <summary>
        /// Cut k points cutStep × k degrees from flat forward, plus 90 more on odd k, then runs
        /// cutRadius out and is grounded. With HawkCrossCut's cutStep of 112.5: k = 0 → 0, k = 1 →
        /// 202.5, k = 2 → 225, k = 3 → 427.5 (67.5 after a full turn). Unlike TarenganCloneSpot,
        /// forward is not negated here. Only HawkCrossCut's numbers define cutStep.
        /// </summary>
        public static Vector3 HawkCutEnd(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            Vector3 flat = Quaternion.AngleAxis(
                combo["cutStep"] * k + (k % 2 == 1 ? 90f : 0f), Vector3.up)
                * Allavo.Level(forward, Vector3.forward);
            return Allavo.Ground(target + flat * combo["cutRadius"], 3f, 6f);
        }

        /// <summary>A grounded point on a ring around the target, turned from forward.</summary>
        static Vector3 Round(Vector3 target, Vector3 forward, float radius, float degrees)
        {
            // Shared ring placement. In Unity's axes a positive angle turns flat forward toward
            // its right, so 0 is straight along forward, 90 is to its right and 180 is behind. The
            // result is radius from the target and then grounded. Turned does the same turn
            // without the offset or the grounding.
            Vector3 flat = Quaternion.AngleAxis(degrees, Vector3.up)
                * Allavo.Level(forward, Vector3.forward);
            return Allavo.Ground(target + flat * radius, 3f, 6f);
        }

        /// <summary>Where shuriken i stops.</summary>
        public static Vector3 ShurikenStop(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // Angles start at −135 and step by 90, so i = 0..3 give −135, −45, 45 and 135:
            // behind-left, ahead-left, ahead-right and behind-right, none on the forward axis. i =
            // 4 would repeat −135 as 225. HiraishinRasenShuriken supplies stopRadius 8 and
            // stopCount 4.
            return Round(target, forward, combo["stopRadius"], -135f + 90f * i);
        }

        /// <summary>Where kunai i of the cage's ring lands.</summary>
        public static Vector3 CageKunai(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // kunaiCount is stored as a float, so it is rounded to an int. Max holds it at 1 or
            // more, so the 360 / count step below never divides by zero.
            int count = Mathf.Max(1, Mathf.RoundToInt(combo["kunaiCount"]));
            // The half step (i + 0.5) sets the kunai between the axes: with 8 they sit at 22.5,
            // 67.5, … 337.5 degrees, ringRadius (7) from the target, and i = 8 wraps back to 22.5.
            return Round(target, forward, combo["ringRadius"], 360f / count * (i + 0.5f));
        }

        /// <summary>
        /// Returns a kunai index, not a position: cut k ends at kunai 3(k + 1) mod count, and *
        /// binds before %.
        /// </summary>
        public static int CageCutEnd(AllavoCombo combo, int k)
        {
            // Uses the same rounding and floor of 1 as CageKunai, so the returned index always
            // names one of the kunai that CageKunai places.
            int count = Mathf.Max(1, Mathf.RoundToInt(combo["kunaiCount"]));
            // With count 8, k = 0..7 yields 3, 6, 1, 4, 7, 2, 5, 0. Because 3 and 8 share no
            // factor, eight cuts end once on every kunai. With a count divisible by 3, such as 6,
            // the walk only reaches 3 and 0; with count 1 every cut ends at kunai 0.
            return 3 * (k + 1) % count;
        }

        /// <summary>Where hop k of Black Kunai's senko lands.</summary>
        public static Vector3 BlackKunaiHop(
            AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            // Hop angles step 150 degrees from 15, so hopCount 6 gives 15, 165, 315, 105, 255 and
            // 45 after wrapping. These are six distinct points hopRadius (5) out, each hop
            // swinging 150 degrees round from the one before.
            return Round(target, forward, combo["hopRadius"], 150f * k + 15f);
        }

        public static Vector3 BlackKunaiCut(
            AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            // Cut angles step 112.5 degrees from 80, so cutCount 4 gives 80, 192.5, 305 and 57.5
            // (417.5 wrapped), each cutRadius (6) out and grounded through Round like the hops.
            return Round(target, forward, combo["cutRadius"], 112.5f * k + 80f);
        }

        public static int IndexOf(AllavoCombo combo)
        {
            // The reverse of Get: returns the position of combo in all, or −1 when it is not
            // listed, as for null or a combo built outside this class. Get(IndexOf(c)) returns c
            // for every listed combo.
            return all.IndexOf(combo);
        }

        // -------------------------------------------------------- definitions

        static AllavoCombo RasenganChidoriCombo()
        {
            // Shippuden Naruto with Shippuden Sasuke: duration 4.5 and damageCoefficient 32, with
            // no radius set here. The a and b strings are what For compares against.
            var combo = new AllavoCombo
            {
                id = RasenganChidori,
                a = "NarutoShippudenBody", b = "SasukeShippudenBody",
                duration = 4.5f, damageCoefficient = 32f
            };

            // Beat times in seconds, rising: form 0.05, charge 1.45, clash 2.05, thrust 2.95,
            // burst 3.9, all inside the 4.5 duration. The entries after burst are not beat times.
            // The table mixes both kinds, so a key means whatever the code reading it takes it to
            // mean.
            combo.numbers["form"] = 0.05f;
            combo.numbers["charge"] = 1.45f;
            combo.numbers["clash"] = 2.05f;
            combo.numbers["thrust"] = 2.95f;
            combo.numbers["burst"] = 3.9f;
            combo.numbers["standDistance"] = 7f;
            combo.numbers["standSide"] = 0.55f;
            combo.numbers["clashDistance"] = 1.6f;

            // Shots come in pairs: one flagged true, then one flagged false a few hundredths of a
            // second before the next true one. The true times 0.75, 1.45, 2.08, 2.95 and 3.90
            // track the beats above. They are literals, though, not reads of numbers, so moving a
            // beat means editing its shots by hand. The last shot sits at 4.50, the combo's
            // duration.
            combo.shots = new[]
            {
                // Lifting the ball out of the hand is a short snap: Naruto's own
                // view for it, cut back to the pair of them forming it.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.A, new Vector3(-1.35f, 1.3f, 1.8f),  new Vector3(0f, 1.0f, 0f), 40f, true),
                new AllavoCamera.Shot(0.72f, AllavoCamera.Anchor.A, new Vector3(-1.2f,  1.25f, 1.6f), new Vector3(0f, 1.05f, 0f), 38f, false),
                new AllavoCamera.Shot(0.75f, AllavoCamera.Anchor.B, new Vector3( 1.35f, 0.60f, 1.7f), new Vector3(0f, 0.55f, 0f), 40f, true),
                new AllavoCamera.Shot(1.42f, AllavoCamera.Anchor.B, new Vector3( 1.15f, 0.75f, 1.5f), new Vector3(0f, 0.65f, 0f), 38f, false),
                // Together, low — both their faces and the ball they are turning.
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.Mid, new Vector3(-5.5f, 1.5f, 0.6f), new Vector3(0f, 1.0f, 0.6f), 55f, true),
                new AllavoCamera.Shot(2.05f, AllavoCamera.Anchor.Mid, new Vector3(-5.2f, 1.4f, 0.9f), new Vector3(0f, 1.0f, 0.9f), 55f, false),
                new AllavoCamera.Shot(2.08f, AllavoCamera.Anchor.Mid, new Vector3( 3.0f, 0.8f, 1.0f), new Vector3(0f, 1.15f, 0.2f),  50f, true),
                new AllavoCamera.Shot(2.92f, AllavoCamera.Anchor.Mid, new Vector3( 2.7f, 0.85f,0.8f), new Vector3(0f, 1.2f, 0.2f),  46f, false),
                // From the target, upward, over the pair of them.
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.Target, new Vector3(-13f, 8f, -18f), new Vector3(0f, 2.5f, 0f), 60f, true),
                new AllavoCamera.Shot(3.85f, AllavoCamera.Anchor.Target, new Vector3(-15f, 9.5f, -21f),new Vector3(0f, 3.5f, 0f), 64f, false),
                new AllavoCamera.Shot(3.90f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.4f, -6f),   new Vector3(0f, 1.6f, 2f),  62f, true),
                // Stays on the burst; does not stretch into the recovery.
                new AllavoCamera.Shot(4.50f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.6f, -6.6f), new Vector3(0f, 1.5f, 2f),  60f, false)
            };
            // Only the all initializer calls these factories, once each, so every lookup of this
            // combo returns that one instance.
            return combo;
        }

        // Naruto's Sage form. Sasuke uses Rinnegan first, then opens the
        // Mangekyou eye once the kunai pair is spinning.
        static AllavoCombo EntonRasenShurikenCombo()
        {
            // Sage Naruto with Mangekyou Sasuke: duration 5 and damageCoefficient 28, with no
            // radius set.
            var combo = new AllavoCombo
            {
                id = EntonRasenShuriken,
                a = "NarutoSageBody", b = "SasukeMangekyouBody",
                duration = 5f, damageCoefficient = 28f
            };

            // Beats: form 0.05, eye 1.30, ignite 1.95, throw 2.60, release 2.80, burst 3.10,
            // explode 4.20. From eye on, the shots below cut at each of these except release.
            combo.numbers["form"] = 0.05f;
            combo.numbers["eye"] = 1.30f;
            combo.numbers["ignite"] = 1.95f;
            combo.numbers["throw"] = 2.60f;
            combo.numbers["release"] = 2.80f;
            combo.numbers["burst"] = 3.10f;
            combo.numbers["explode"] = 4.20f;
            // standDistance 16, with side values of opposite sign: sageSide −1 and takaSide 1.6.
            // takaSide and takaBack 0.6 are the same pair of values KagutsuchiBlade uses.
            combo.numbers["standDistance"] = 16f;
            combo.numbers["sageSide"] = -1f;
            combo.numbers["takaSide"] = 1.6f;
            combo.numbers["takaBack"] = 0.6f;
            // ticks 10 is the highest tick count of any combo; the other ticks entries run from 5
            // to 7.
            combo.numbers["sphereShare"] = 0.75f;
            combo.numbers["ticks"] = 10f;

            // The last shot time, 5.00, equals the duration. The B pair at 1.30 and 1.93 has the
            // smallest last values in this list, 30 and 28. BlackKunai, Eclipse and
            // KagutsuchiBlade reuse its two vectors.
            combo.shots = new[]
            {
                // Sasuke first: Rinnegan, the page turning, then the same gesture
                // in Naruto's mode.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.A, new Vector3(2.4f, 1.3f, 3f), new Vector3(0f, 1.9f, 0f), 50f, true),
                new AllavoCamera.Shot(1.25f, AllavoCamera.Anchor.A, new Vector3(2.0f, 1.5f, 3.4f), new Vector3(0f, 2.3f, 0f), 52f, false),
                // The kunai: his mode and the page held between Sasuke's hands.
                new AllavoCamera.Shot(1.30f, AllavoCamera.Anchor.B, new Vector3(-0.4f, 1.6f, 1.15f),new Vector3(0.05f, 1.56f, 0f), 30f, true),
                new AllavoCamera.Shot(1.93f, AllavoCamera.Anchor.B, new Vector3(-0.32f,1.6f, 0.95f),new Vector3(0.05f, 1.57f, 0f), 28f, false),
                // Together now: one form turning the page, low to see it held.
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Mid, new Vector3(-5f, 2.4f, 3.5f), new Vector3(-0.3f,2.2f, 0f), 55f, true),
                new AllavoCamera.Shot(2.57f, AllavoCamera.Anchor.Mid, new Vector3(-4f, 2.5f, 3.6f), new Vector3(-0.4f,2.3f, 0f), 48f, false),
                new AllavoCamera.Shot(2.60f, AllavoCamera.Anchor.Mid, new Vector3( 0.6f,2.6f,-4.5f),  new Vector3(0f, 2f,10f),   58f, true),
                new AllavoCamera.Shot(3.05f, AllavoCamera.Anchor.Mid, new Vector3( 0.6f,3.2f,-5.5f),  new Vector3(0f, 1.5f,14f), 60f, false),
                // Only the detonation is large. Stops itself.
                new AllavoCamera.Shot(3.10f, AllavoCamera.Anchor.Target, new Vector3(-17f, 8f, -15f), new Vector3(0f, 3f, 0f), 62f, true),
                new AllavoCamera.Shot(4.15f, AllavoCamera.Anchor.Target, new Vector3(-19f, 9f, -17f),new Vector3(0f, 3.5f, 0f),64f, false),
                new AllavoCamera.Shot(4.20f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -21f),   new Vector3(0f, 3f, 0f),64f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -23f), new Vector3(0f, 3f, 0f),62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Shippuden Naruto with Sage Naruto; duration 5. Neither radius nor damageCoefficient is
        /// set, so the AllavoCombo defaults stand.
        /// </summary>
        static AllavoCombo RasenTarenganCombo()
        {
            var combo = new AllavoCombo
            {
                id = RasenTarengan,
                a = "NarutoShippudenBody", b = "NarutoSageBody",
                duration = 5f
            };

            // seal 0.05 → clones 0.30 → sage 1.10 → form 1.50 → waves 1.90, with waveInterval 0.25
            // spacing the waves, then leap 2.50 → apex 3.20 → dive 3.55 → impact 3.90.
            combo.numbers["seal"] = 0.05f;
            combo.numbers["clones"] = 0.30f;
            combo.numbers["sage"] = 1.10f;
            combo.numbers["form"] = 1.50f;
            combo.numbers["waves"] = 1.90f;
            combo.numbers["waveInterval"] = 0.25f;
            combo.numbers["leap"] = 2.50f;
            combo.numbers["apex"] = 3.20f;
            combo.numbers["dive"] = 3.55f;
            combo.numbers["impact"] = 3.90f;
            combo.numbers["standDistance"] = 9f;
            combo.numbers["standSide"] = 1.30f;
            // TarenganCloneSpot reads fanRadius and fanArc. With tarenganClones at 8, the copies
            // stand 6 units from the target, about 21.4 degrees apart across 150. cloneRadius
            // equals fanRadius, 6.
            combo.numbers["fanRadius"] = 6f;
            combo.numbers["fanArc"] = 150f;       // the forward fan the copies open in
            combo.numbers["cloneCharge"] = 0.30f; // when each copy's own ball turns up
            combo.numbers["apexHeight"] = 8f;
            combo.numbers["cloneDamage"] = 2.25f; // the copies, while they last
            combo.numbers["cloneRadius"] = 6f;

            // True shots open at 0.32, 1.08, 1.50, 1.90, 2.50, 3.20 and 3.57. Each is on, or
            // within 0.02 of, the beats clones, sage, form, waves, leap, apex and dive.
            combo.shots = new[]
            {
                // Both together on a low plane, pulled back from them: small on
                // screen, but both faces and the pair of seals.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1f, 4.6f),     new Vector3(0f, 1.3f, 0f), 50f, true),
                new AllavoCamera.Shot(0.28f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.1f, 4.1f),     new Vector3(0f, 1.3f, 0f), 50f, false),
                // High over the target — the copies split off.
                new AllavoCamera.Shot(0.32f, AllavoCamera.Anchor.Target, new Vector3(0f, 9f, -17f),       new Vector3(0f, 1f, -1f), 60f, true),
                new AllavoCamera.Shot(1.05f, AllavoCamera.Anchor.Target, new Vector3(0f, 8.5f, -16f),     new Vector3(0f, 1f, -1f), 60f, false),
                new AllavoCamera.Shot(1.08f, AllavoCamera.Anchor.B, new Vector3(-1f,  1.65f, 2.2f),      new Vector3(0f, 1.55f, 0f), 38f, true),
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.B, new Vector3(-0.9f, 1.6f, 2f),         new Vector3(0f, 1.55f, 0f), 36f, false),
                new AllavoCamera.Shot(1.50f, AllavoCamera.Anchor.Target, new Vector3(-11f, 2.5f, -4f),    new Vector3(0f, 1.2f, -1f), 55f, true),
                new AllavoCamera.Shot(1.88f, AllavoCamera.Anchor.Target, new Vector3(-10.5f, 2.4f, -3f),  new Vector3(0f, 1.2f, -1f), 55f, false),
                new AllavoCamera.Shot(1.90f, AllavoCamera.Anchor.Target, new Vector3(6f, 1.3f, 5f),       new Vector3(0f, 1f, -2f), 64f, true),
                new AllavoCamera.Shot(2.48f, AllavoCamera.Anchor.Target, new Vector3(6.5f, 1.6f, 6f),     new Vector3(0f, 1f, -2f), 64f, false),
                // Level and low, looking up at the apex and the dive.
                new AllavoCamera.Shot(2.50f, AllavoCamera.Anchor.Target, new Vector3(-5f, 0.8f, -12f),  new Vector3(0f, 6f, -4f), 62f, true),
                new AllavoCamera.Shot(3.15f, AllavoCamera.Anchor.Target, new Vector3(-5f, 0.8f, -11f),  new Vector3(0f, 8.5f, -1f), 62f, false),
                new AllavoCamera.Shot(3.20f, AllavoCamera.Anchor.Target, new Vector3(-3f, 0.6f, -5f),    new Vector3(0f, 8.8f, -0.5f), 60f, true),
                new AllavoCamera.Shot(3.53f, AllavoCamera.Anchor.Target, new Vector3(-2.8f, 0.6f, -4.6f),new Vector3(0f, 8.8f, -0.5f), 60f, false),
                new AllavoCamera.Shot(3.57f, AllavoCamera.Anchor.Target, new Vector3(-14f, 6f, -13f),    new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(4.40f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -14f),    new Vector3(0f, 2f, 0f), 62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Both Sasukes, Shippuden and Mangekyou: duration 4.5, with neither radius nor
        /// damageCoefficient set.
        /// </summary>
        static AllavoCombo HawkCrossCutCombo()
        {
            var combo = new AllavoCombo
            {
                id = HawkCrossCut,
                a = "SasukeShippudenBody", b = "SasukeMangekyouBody",
                duration = 4.5f
            };

            // flashA 0.15 and flashB 0.55 come before cuts at 1.00. Spaced cutInterval 0.30 apart,
            // cutCount 8 cuts would run to 1.00 + 7 × 0.30 = 3.10. That is ahead of sheathe 3.45,
            // cross 3.60 and burst 3.95.
            combo.numbers["flashA"] = 0.15f;
            combo.numbers["flashB"] = 0.55f;
            combo.numbers["cuts"] = 1.00f;
            combo.numbers["cutInterval"] = 0.30f;
            combo.numbers["cutCount"] = 8f;
            combo.numbers["sheathe"] = 3.45f;
            combo.numbers["cross"] = 3.60f;
            combo.numbers["burst"] = 3.95f;
            combo.numbers["backOffset"] = 0.40f;
            combo.numbers["startBefore"] = 6f;
            // cutRadius 6 and cutStep 112.5 are the two values HawkCutEnd reads. endSide 4 and
            // endBefore 1 below are the same pair BlackKunai uses.
            combo.numbers["cutRadius"] = 6f;
            combo.numbers["cutStep"] = 112.5f;    // 8 cuts on a turning ring
            combo.numbers["cutDamage"] = 1.2f;
            combo.numbers["cutReach"] = 7.5f;
            combo.numbers["endSide"] = 4f;
            combo.numbers["endBefore"] = 1f;

            // The first six shots all anchor on Mid and mirror each other by the sign of x, −1.35
            // then +1.35, opening on flashA 0.15 and flashB 0.55. The overhead pair then holds
            // from 1.00 to 3.40, across all the cuts.
            combo.shots = new[]
            {
                // One clean sequence, square-on to both backs.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.1f, -4.3f),  new Vector3(0f, 1.15f, 0f),    50f, true),
                new AllavoCamera.Shot(0.13f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.1f, -4.1f),  new Vector3(0f, 1.15f, 0f),    50f, false),
                new AllavoCamera.Shot(0.15f, AllavoCamera.Anchor.Mid,    new Vector3(-1.35f, 1.58f, 0.35f), new Vector3(-0.4f, 1.55f, 0f), 30f, true),
                new AllavoCamera.Shot(0.52f, AllavoCamera.Anchor.Mid,    new Vector3(-1.25f, 1.58f, 0.3f),  new Vector3(-0.4f, 1.55f, 0f), 30f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.Mid,    new Vector3( 1.35f, 1.58f, 0.35f), new Vector3( 0.4f, 1.55f, 0f), 30f, true),
                new AllavoCamera.Shot(0.97f, AllavoCamera.Anchor.Mid,    new Vector3( 1.25f, 1.58f, 0.3f),  new Vector3( 0.4f, 1.55f, 0f), 30f, false),
                // From above, over the ring of cuts.
                new AllavoCamera.Shot(1.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 11f, -10f),    new Vector3(0f, 0.5f, 0f),    62f, true),
                new AllavoCamera.Shot(3.40f, AllavoCamera.Anchor.Target, new Vector3(-5f, 11.5f, -8.5f),new Vector3(0f, 0.5f, 0f),  62f, false),
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.4f, -10.5f), new Vector3(0f, 1.6f, 0f),  58f, true),
                new AllavoCamera.Shot(3.92f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.35f, -10f), new Vector3(0f, 1.6f, 0f),  58f, false),
                // The burst.
                new AllavoCamera.Shot(3.95f, AllavoCamera.Anchor.Target, new Vector3(0f, 2.3f, -13.5f),new Vector3(0f, 2f, 0f),      64f, true),
                new AllavoCamera.Shot(4.50f, AllavoCamera.Anchor.Target, new Vector3(0f, 2.6f, -14.5f),new Vector3(0f, 2f, 0f),      64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Shippuden Naruto with Mangekyou Sasuke; duration 4.5.
        /// </summary>
        static AllavoCombo TeamSevenFumaCombo()
        {
            var combo = new AllavoCombo
            {
                id = TeamSevenFuma,
                a = "NarutoShippudenBody", b = "SasukeMangekyouBody",
                duration = 4.5f
            };

            // henge 0.10, throw 0.45 and release 0.80 come first. A 2.2-second gap follows before
            // drill 3.00, impact 3.35 and burst 3.75, and the A shot pair from 1.45 to 2.95 fills
            // that gap.
            combo.numbers["henge"] = 0.10f;
            combo.numbers["throw"] = 0.45f;
            combo.numbers["release"] = 0.80f;
            combo.numbers["drill"] = 3.00f;
            combo.numbers["impact"] = 3.35f;
            combo.numbers["burst"] = 3.75f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["narutoSide"] = -1f;
            combo.numbers["takaSide"] = 1.2f;
            combo.numbers["loopRadius"] = 6f;
            combo.numbers["loopTurns"] = 1.25f;
            combo.numbers["flightHeight"] = 0.6f;
            combo.numbers["maxHits"] = 8f;
            combo.numbers["fumaDamage"] = 4f;
            combo.numbers["drillHeight"] = 3f;
            // radius 10 and damageCoefficient 29 are assigned after the initializer rather than
            // inside it. Nothing reads them in between, so the result is the same.
            combo.radius = 10f;
            combo.damageCoefficient = 29f;

            combo.shots = new[]
            {
                // Naruto's transformation, then the throw.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.2f),  new Vector3(0f, 1.3f, 0f),  50f, true),
                new AllavoCamera.Shot(0.42f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 3.7f),  new Vector3(0f, 1.3f, 0f),  50f, false),
                new AllavoCamera.Shot(0.45f, AllavoCamera.Anchor.B,    new Vector3(2.8f, 1.5f, 1.8f),  new Vector3(0f, 1.35f, 0.3f), 46f, true),
                new AllavoCamera.Shot(0.82f, AllavoCamera.Anchor.B,    new Vector3(2.6f, 1.5f, 1.6f),  new Vector3(0f, 1.35f, 0.3f), 46f, false),
                new AllavoCamera.Shot(0.85f, AllavoCamera.Anchor.A, new Vector3(1.5f, 1.6f, -2.2f),   new Vector3(0f,1f,0f),   42f, true),
                new AllavoCamera.Shot(1.40f, AllavoCamera.Anchor.A, new Vector3(1.8f, 1.8f, -2.6f),   new Vector3(0f,1f,0f),   44f, false),
                // From above, down along the flight.
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.A, new Vector3(0f, 3.8f, -6.5f),     new Vector3(0f,1f,2f),   60f, true),
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.A, new Vector3(0f, 4.2f, -7f),       new Vector3(0f,1f,2f),   60f, false),
                // The Fuma drill.
                new AllavoCamera.Shot(3.00f, AllavoCamera.Anchor.Target, new Vector3(-4f, 1.2f,-6f),  new Vector3(0f,2.8f,0f), 58f, true),
                new AllavoCamera.Shot(3.72f, AllavoCamera.Anchor.Target, new Vector3(-4.5f,1.3f,-6.5f),new Vector3(0f,1.6f,0f),58f, false),
                new AllavoCamera.Shot(3.75f, AllavoCamera.Anchor.Target, new Vector3(-11f, 6f,-13f),  new Vector3(0f,1.5f,0f),  62f, true),
                new AllavoCamera.Shot(4.50f, AllavoCamera.Anchor.Target, new Vector3(-12f, 6.5f,-14f),new Vector3(0f,1.5f,0f),  62f, false)
            };
            return combo;
        }

        // Where the front of the oil wave is, `time` seconds into the flow.
        public static float GoemonFront(AllavoCombo combo, float time)
        {
            // Headway is measured from where the wave starts and reaches its
            // far end once the flood beat comes.
            float frac = Mathf.Clamp01(
                time / Mathf.Max(0.1f, combo["flood"] - combo["wave"]));
            // With Goemon's numbers the span is flood − wave = 0.9 s. The front runs from
            // −standDistance + waveStart = −13 + 3 = −10 to waveBeyond 8: at time 0.45 it is at
            // −1, and from 0.9 on it stays at 8. Max(0.1) keeps the divisor positive if flood is
            // set at or before wave. Clamp01 pins times before 0 to the start.
            return Mathf.Lerp(
                -combo["standDistance"] + combo["waveStart"],
                combo["waveBeyond"], frac);
        }

        /// <summary>
        /// Sage Naruto with Shippuden Sasuke: duration 4.7, radius 14.
        /// </summary>
        static AllavoCombo GoemonCombo()
        {
            var combo = new AllavoCombo
            {
                id = Goemon,
                a = "NarutoSageBody", b = "SasukeShippudenBody",
                duration = 4.7f,
                radius = 14f
            };

            // Beats: toads 0.10, seals 0.70, oil 1.25, breath 1.50, wave 1.60, flood 2.50, burst
            // 3.60. wave and flood bound GoemonFront, so with the distances below the front covers
            // 18 units in 0.9 s, or 20 per second. Moving either beat changes that speed.
            combo.numbers["toads"] = 0.10f;
            combo.numbers["seals"] = 0.70f;
            combo.numbers["oil"] = 1.25f;
            combo.numbers["breath"] = 1.50f;
            combo.numbers["wave"] = 1.60f;
            combo.numbers["flood"] = 2.50f;
            combo.numbers["burst"] = 3.60f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["standSide"] = 1.4f;
            // GoemonFront starts the front waveStart 3 in from −standDistance and ends it
            // waveBeyond 8 past zero. waveWidth 14 equals the combo radius.
            combo.numbers["waveStart"] = 3f;
            combo.numbers["waveBeyond"] = 8f;
            combo.numbers["waveWidth"] = 14f;
            combo.numbers["ticks"] = 6f;
            combo.numbers["tickDamage"] = 1f;

            // True shots open at 0.70, 1.25, 1.60, 2.50 and 3.60, on seals, oil, wave, flood and
            // burst.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.A, new Vector3(0.7f, 1.9f, 3.8f),  new Vector3(0f, 1.55f, 0f), 46f, true),
                new AllavoCamera.Shot(0.67f, AllavoCamera.Anchor.A, new Vector3(0.5f, 1.8f, 3.2f),  new Vector3(0f, 1.55f, 0f), 46f, false),
                new AllavoCamera.Shot(0.70f, AllavoCamera.Anchor.B, new Vector3(-1.6f, 1.5f, 2.4f), new Vector3(0f, 1.45f, 0f), 42f, true),
                new AllavoCamera.Shot(1.22f, AllavoCamera.Anchor.B, new Vector3(-1.4f, 1.5f, 2.2f), new Vector3(0f, 1.45f, 0f), 42f, false),
                new AllavoCamera.Shot(1.25f, AllavoCamera.Anchor.Mid, new Vector3(5.5f, 1.3f, 4.5f), new Vector3(0f, 1.6f, 0.5f), 58f, true),
                new AllavoCamera.Shot(1.57f, AllavoCamera.Anchor.Mid, new Vector3(6.0f, 1.4f, 4f),   new Vector3(0f, 1.6f, 1.5f), 58f, false),
                // The oil lands: a shot down the path of the wave.
                new AllavoCamera.Shot(1.60f, AllavoCamera.Anchor.Mid, new Vector3(0.6f, 4.5f, -6f),  new Vector3(0f, 0.5f, 10f), 62f, true),
                new AllavoCamera.Shot(2.47f, AllavoCamera.Anchor.Mid, new Vector3(0.6f, 5.5f, -7.5f),new Vector3(0f, 0.5f, 13f), 62f, false),
                // The flood itself, from beside it.
                new AllavoCamera.Shot(2.50f, AllavoCamera.Anchor.Target, new Vector3(-18f, 7f, -7f), new Vector3(0f, 1.5f, 0f), 62f, true),
                new AllavoCamera.Shot(3.57f, AllavoCamera.Anchor.Target, new Vector3(-19.5f,8f,-8f),new Vector3(0f, 2f, 0f),  62f, false),
                // The detonation.
                new AllavoCamera.Shot(3.60f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.2f,-21f), new Vector3(0f, 4f, 0f),  64f, true),
                new AllavoCamera.Shot(4.70f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.8f,-23f), new Vector3(0f, 4f, 0f),  64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Shippuden Naruto with Minato: duration 4.6, radius 12, damageCoefficient 32.
        /// </summary>
        static AllavoCombo DoubleRasenganCombo()
        {
            var combo = new AllavoCombo
            {
                id = DoubleRasengan,
                a = "NarutoShippudenBody", b = "MinatoBody",
                duration = 4.6f,
                radius = 12f,
                damageCoefficient = 32f
            };

            // Here throw 0.10 comes before form 0.55. vanish 1.50 and appear 1.60 sit 0.10 apart,
            // followed by clash 1.95 and burst 3.00.
            combo.numbers["throw"] = 0.10f;
            combo.numbers["form"] = 0.55f;
            combo.numbers["vanish"] = 1.50f;
            combo.numbers["appear"] = 1.60f;
            combo.numbers["clash"] = 1.95f;
            combo.numbers["burst"] = 3.00f;
            combo.numbers["standDistance"] = 9f;
            combo.numbers["narutoSide"] = -0.6f;
            combo.numbers["minatoSide"] = 0.15f;
            combo.numbers["minatoBack"] = 0.45f;
            combo.numbers["kunaiSide"] = 3.4f;
            combo.numbers["clashSide"] = 1f;
            combo.numbers["kunaiFlight"] = 0.35f;

            // True shots open at 0.55, 1.50, 1.95 and 3.00, on form, vanish, clash and burst. The
            // last shot ends at 4.60, the duration.
            combo.shots = new[]
            {
                // Thrown, then formed — tight on the pair of them.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.2f),   new Vector3(0f, 1.3f, 0f),  50f, true),
                new AllavoCamera.Shot(0.52f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 3.7f),   new Vector3(0f, 1.3f, 0f),  50f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.Mid,    new Vector3(-1.5f, 1f, 2.6f),  new Vector3(0f, 1.25f, 0f),42f, true),
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.Mid,    new Vector3(-1.3f, 1.1f, 2.3f),new Vector3(0f, 1.25f, 0f),40f, false),
                // Hiraishin from high above, down onto them.
                new AllavoCamera.Shot(1.50f, AllavoCamera.Anchor.Target, new Vector3(-9f, 6f, -11f),   new Vector3(0f,1f,0f),     58f, true),
                new AllavoCamera.Shot(1.92f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 6.3f,-11.5f), new Vector3(0f,1f,0f),  58f, false),
                // The two balls meet on the target's mark, from its side.
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Target, new Vector3(0f, 0.8f, -4.8f), new Vector3(0f, 1.3f, 0f), 58f, true),
                new AllavoCamera.Shot(2.97f, AllavoCamera.Anchor.Target, new Vector3(0f, 0.75f,-4.2f),new Vector3(0f,1.5f,0f),  60f, false),
                // And from above, down onto the one it becomes.
                new AllavoCamera.Shot(3.00f, AllavoCamera.Anchor.Target, new Vector3(-12f, 6f,-14f),  new Vector3(0f,1.5f,0f),  62f, true),
                new AllavoCamera.Shot(4.60f, AllavoCamera.Anchor.Target, new Vector3(-13f, 7f,-15f),  new Vector3(0f,1.5f,0f),  62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Sage Naruto with Minato: duration 5, damageCoefficient 29.
        /// </summary>
        static AllavoCombo HiraishinRasenShurikenCombo()
        {
            var combo = new AllavoCombo
            {
                id = HiraishinRasenShuriken,
                a = "NarutoSageBody", b = "MinatoBody",
                duration = 5f, damageCoefficient = 29f
            };

            combo.numbers["form"] = 0.05f;
            combo.numbers["kunai"] = 0.30f;
            combo.numbers["throw"] = 1.40f;
            combo.numbers["release"] = 1.60f;
            combo.numbers["catch"] = 1.90f;
            // hops starts at 2.00 with hopInterval 0.32. One hop per stop over stopCount 4 would
            // fall at 2.00, 2.32, 2.64 and 2.96, all before final 3.30 and burst 3.35.
            combo.numbers["hops"] = 2.00f;
            combo.numbers["hopInterval"] = 0.32f;
            combo.numbers["final"] = 3.30f;
            combo.numbers["burst"] = 3.35f;
            combo.numbers["explode"] = 4.40f;
            combo.numbers["standDistance"] = 14f;
            combo.numbers["sageSide"] = -1f;
            combo.numbers["minatoSide"] = 1.4f;
            // stopCount 4 and stopRadius 8 go with ShurikenStop, whose four diagonal angles cover
            // i = 0..3.
            combo.numbers["stopCount"] = 4f;
            combo.numbers["stopRadius"] = 8f;
            combo.numbers["kunaiFlight"] = 0.40f;
            combo.numbers["smallDamage"] = 3f;
            combo.numbers["smallRadius"] = 6f;
            combo.numbers["sphereShare"] = 0.7f;
            combo.numbers["ticks"] = 6f;

            // True shots open at 1.40 on throw, 1.90 on catch, 3.30 on final and 4.40 on explode.
            combo.shots = new[]
            {
                // Two-handed stance, then held up between them.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid, new Vector3(0f, 1.6f, 5f),  new Vector3(0f, 1.8f, 0f), 52f, true),
                new AllavoCamera.Shot(1.37f, AllavoCamera.Anchor.Mid, new Vector3(0f, 1.7f, 4.5f),new Vector3(0f, 1.9f, 0f), 52f, false),
                new AllavoCamera.Shot(1.40f, AllavoCamera.Anchor.Mid, new Vector3(0.6f, 2.6f, -4.5f), new Vector3(0f, 2f, 10f),  58f, true),
                new AllavoCamera.Shot(1.88f, AllavoCamera.Anchor.Mid, new Vector3(0.6f, 3f, -5.2f),   new Vector3(0f, 1.6f,12f), 60f, false),
                // From high above, over the hops.
                new AllavoCamera.Shot(1.90f, AllavoCamera.Anchor.Target, new Vector3(0f, 15f, -12f),    new Vector3(0f,0f,0f),   64f, true),
                new AllavoCamera.Shot(3.27f, AllavoCamera.Anchor.Target, new Vector3(-4f, 15.5f, -11f), new Vector3(0f,0f,0f),  64f, false),
                new AllavoCamera.Shot(3.30f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -14f), new Vector3(0f, 3f, 0f), 62f, true),
                new AllavoCamera.Shot(4.35f, AllavoCamera.Anchor.Target, new Vector3(-17f, 8f, -16f),new Vector3(0f, 3.5f, 0f), 64f, false),
                new AllavoCamera.Shot(4.40f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -20f),  new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.5f, -22f),new Vector3(0f, 3f, 0f), 62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Shippuden Sasuke with Minato; duration 4.8.
        /// </summary>
        static AllavoCombo LightningCageCombo()
        {
            var combo = new AllavoCombo
            {
                id = LightningCage,
                a = "SasukeShippudenBody", b = "MinatoBody",
                duration = 4.8f
            };

            combo.numbers["ring"] = 0.10f;
            combo.numbers["gather"] = 0.70f;
            combo.numbers["dash"] = 1.30f;
            combo.numbers["fence"] = 1.60f;
            // cuts at 1.95 with cutInterval 0.17: eight cuts would run to 1.95 + 7 × 0.17 = 3.14,
            // before kirin 3.35 and strike 3.95. fence 1.60 has its own fenceInterval of 0.40.
            combo.numbers["cuts"] = 1.95f;
            combo.numbers["cutInterval"] = 0.17f;
            combo.numbers["kirin"] = 3.35f;
            combo.numbers["strike"] = 3.95f;
            combo.numbers["standDistance"] = 8f;
            combo.numbers["sasukeSide"] = -1.2f;
            combo.numbers["minatoSide"] = 1.2f;
            // kunaiCount 8 and ringRadius 7 drive CageKunai and CageCutEnd. kunaiCount and
            // cutCount are both 8, and 8 is not a multiple of 3, so CageCutEnd's walk ends once on
            // each kunai.
            combo.numbers["kunaiCount"] = 8f;
            combo.numbers["ringRadius"] = 7f;
            combo.numbers["kunaiFlight"] = 0.40f;
            combo.numbers["fenceInterval"] = 0.40f;
            combo.numbers["fenceDamage"] = 1.2f;
            combo.numbers["cutCount"] = 8f;
            combo.numbers["cutDamage"] = 1.5f;
            combo.numbers["cutReach"] = 4.5f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.5f),   new Vector3(0f, 1.3f, 0f),  52f, true),
                new AllavoCamera.Shot(0.67f, AllavoCamera.Anchor.Mid,    new Vector3(0f,1.5f,4f),       new Vector3(0f, 1.3f, 0f),  52f, false),
                new AllavoCamera.Shot(0.70f, AllavoCamera.Anchor.A, new Vector3(1.4f, 1.2f, 2f),  new Vector3(0f, 1f, 0f),  42f, true),
                new AllavoCamera.Shot(1.28f, AllavoCamera.Anchor.A, new Vector3(1.2f, 1.1f, 1.8f),new Vector3(0f, 0.9f, 0f),40f, false),
                // From above: the ring of kunai.
                new AllavoCamera.Shot(1.30f, AllavoCamera.Anchor.Target, new Vector3(0f, 13f, -11f), new Vector3(0f,0f,0f), 62f, true),
                new AllavoCamera.Shot(3.32f, AllavoCamera.Anchor.Target, new Vector3(-5f, 13.5f,-9f),new Vector3(0f,0f,0f),62f, false),
                // From the side again, for Kirin going up inside the ring.
                new AllavoCamera.Shot(3.35f, AllavoCamera.Anchor.Target, new Vector3(2.5f, 0.8f,-4.5f),new Vector3(0f,4f,0f),60f, true),
                new AllavoCamera.Shot(3.92f, AllavoCamera.Anchor.Target, new Vector3(2.8f, 0.8f,-5f),new Vector3(0f,6f,0f), 62f, false),
                new AllavoCamera.Shot(3.95f, AllavoCamera.Anchor.Target, new Vector3(-14f, 7f,-15f), new Vector3(0f,1.5f,0f), 64f, true),
                new AllavoCamera.Shot(4.80f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7.5f,-16f),new Vector3(0f,1.5f,0f), 64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Mangekyou Sasuke with Minato; duration 4.6.
        /// </summary>
        static AllavoCombo BlackKunaiCombo()
        {
            var combo = new AllavoCombo
            {
                id = BlackKunai,
                a = "SasukeMangekyouBody", b = "MinatoBody",
                duration = 4.6f
            };

            combo.numbers["eye"] = 0.25f;
            combo.numbers["ignite"] = 0.90f;
            combo.numbers["throw"] = 1.35f;
            combo.numbers["release"] = 1.45f;
            combo.numbers["stick"] = 1.75f;
            // senko 1.90 with hopInterval 0.20, and cuts 2.00 with cutInterval 0.30. Six hops
            // spaced that way run to 2.90, and four cuts also run to 2.90. The two overlap in
            // time, and both finish before end 3.30, pillar 3.50 and burst 3.60.
            combo.numbers["senko"] = 1.90f;
            combo.numbers["hopInterval"] = 0.20f;
            combo.numbers["cuts"] = 2.00f;
            combo.numbers["cutInterval"] = 0.30f;
            combo.numbers["end"] = 3.30f;
            combo.numbers["pillar"] = 3.50f;
            combo.numbers["burst"] = 3.60f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["takaSide"] = -1f;
            combo.numbers["minatoSide"] = 1f;
            // hopCount and hopRadius feed BlackKunaiHop, and cutCount and cutRadius feed
            // BlackKunaiCut. endSide 4 and endBefore 1 match HawkCrossCut's values.
            combo.numbers["hopCount"] = 6f;
            combo.numbers["hopRadius"] = 5f;
            combo.numbers["hopDamage"] = 2f;
            combo.numbers["hopReach"] = 5f;
            combo.numbers["cutCount"] = 4f;
            combo.numbers["cutRadius"] = 6f;
            combo.numbers["cutDamage"] = 1.5f;
            combo.numbers["cutReach"] = 7f;
            combo.numbers["endSide"] = 4f;
            combo.numbers["endBefore"] = 1f;

            // The A pair at 0.25 and 0.87 reuses the two vectors and the 30 and 28 of
            // EntonRasenShuriken's B pair at 1.30, retimed onto this combo's eye beat.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid, new Vector3(0f,1.4f,4.2f),     new Vector3(0f,1.3f,0f),50f,true),
                new AllavoCamera.Shot(0.22f, AllavoCamera.Anchor.Mid,    new Vector3(0f,1.4f,4f),     new Vector3(0f,1.3f,0f),50f,false),
                new AllavoCamera.Shot(0.25f, AllavoCamera.Anchor.A, new Vector3(-0.4f,1.6f,1.15f), new Vector3(0.05f,1.56f,0f),30f,true),
                new AllavoCamera.Shot(0.87f, AllavoCamera.Anchor.A, new Vector3(-0.32f,1.6f,0.95f),new Vector3(0.05f,1.57f,0f),28f,false),
                new AllavoCamera.Shot(0.90f, AllavoCamera.Anchor.B, new Vector3(-1.2f,1.5f,1.6f), new Vector3(0.3f,1.2f,0.3f),40f,true),
                new AllavoCamera.Shot(1.32f, AllavoCamera.Anchor.B, new Vector3(-1.05f,1.45f,1.45f),new Vector3(0.3f,1.2f,0.3f),38f,false),
                new AllavoCamera.Shot(1.35f, AllavoCamera.Anchor.Mid, new Vector3(0.5f, 2.2f, -4f), new Vector3(0f, 1.2f, 10f), 56f, true),
                new AllavoCamera.Shot(1.87f, AllavoCamera.Anchor.Mid, new Vector3(0.5f, 2.6f, -4.6f), new Vector3(0f, 1f, 11f), 58f, false),
                // From above: the senko hops and the cuts.
                new AllavoCamera.Shot(1.90f, AllavoCamera.Anchor.Target, new Vector3(0f, 12f, -10f), new Vector3(0f,0.5f,0f), 62f, true),
                new AllavoCamera.Shot(3.27f, AllavoCamera.Anchor.Target, new Vector3(-4.5f,12.5f,-8.5f), new Vector3(0f,0.5f,0f), 62f, false),
                new AllavoCamera.Shot(3.30f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.6f,-11f),  new Vector3(0f,3f,0f),   60f, true),
                new AllavoCamera.Shot(3.58f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.7f,-11.5f), new Vector3(0f,3.2f,0f), 60f, false),
                // Down the pillar.
                new AllavoCamera.Shot(3.60f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f,-15f),    new Vector3(0f,3f,0f),   64f, true),
                new AllavoCamera.Shot(4.60f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.4f,-16f),  new Vector3(0f,3f,0f),  64f, false)
            };
            return combo;
        }

        // Where the dive starts: behind and above the target.
        public static Vector3 IceDragonApex(
            AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            // Not grounded: with apexBack 2 and apexHeight 11, the point is 2 units back along
            // −flat and 11 above the target's own height.
            return target
                - Allavo.Level(forward, Vector3.forward) * combo["apexBack"]
                + Vector3.up * combo["apexHeight"];
        }

        /// <summary>
        /// Zabuza with Haku: duration 4.9, damageCoefficient 25, radius 16. This factory is the
        /// last entry of all, so its index is 21.
        /// </summary>
        static AllavoCombo IceDragonCombo()
        {
            var combo = new AllavoCombo
            {
                id = IceDragon,
                a = "ZabuzaBody", b = "HakuBody",
                duration = 4.9f, damageCoefficient = 25f, radius = 16f
            };

            // dome 0.05 → dragon 0.85 → freeze 1.90 → dive 2.50 → impact 2.85 → needles 3.05 →
            // leap 3.45 → burst 4.15. dive + diveTime = 2.50 + 0.35 lands exactly on impact 2.85.
            combo.numbers["dome"] = 0.05f;
            combo.numbers["dragon"] = 0.85f;
            combo.numbers["freeze"] = 1.90f;
            combo.numbers["dive"] = 2.50f;
            combo.numbers["impact"] = 2.85f;
            combo.numbers["needles"] = 3.05f;
            combo.numbers["leap"] = 3.45f;
            combo.numbers["burst"] = 4.15f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["zabuzaSide"] = -2.2f;
            combo.numbers["hakuSide"] = 2.2f;
            combo.numbers["domeRadius"] = 7.5f;
            combo.numbers["apexBack"] = 2f;     // how far back of the target the dive starts
            combo.numbers["apexHeight"] = 11f;  // and how high up
            combo.numbers["diveTime"] = 0.35f;
            combo.numbers["impactRadius"] = 7.5f;
            combo.numbers["impactDamage"] = 6f;
            // needleWaves 6 spaced needleGap 0.08 apart span 5 × 0.08 = 0.40 s, from needles 3.05
            // to 3.45, the leap beat. domeRadius and impactRadius are both 7.5.
            combo.numbers["needleWaves"] = 6f;
            combo.numbers["needleDamage"] = 1f;
            combo.numbers["needleGap"] = 0.08f;

            // The camera opens on Mid, cuts to A at 0.85 on dragon and to B at 1.90 on freeze. The
            // pairs at 1.30 and 2.22 sit between beats.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -5.5f), new Vector3(0f, 2f, 9f), 60f, true),
                new AllavoCamera.Shot(0.82f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.8f, -6.5f), new Vector3(0f, 2.6f,9f), 62f, false),
                // Zabuza forming it, from his side.
                new AllavoCamera.Shot(0.85f, AllavoCamera.Anchor.A, new Vector3(-2.6f, 2.2f, 3.2f), new Vector3(0.6f, 2.6f, 0f), 50f, true),
                new AllavoCamera.Shot(1.28f, AllavoCamera.Anchor.A, new Vector3(-2.4f, 2.4f, 3f),  new Vector3(0.6f, 3f, 0f),  50f, false),
                new AllavoCamera.Shot(1.30f, AllavoCamera.Anchor.Mid,    new Vector3(-6f, 1f, 1f),    new Vector3(0f, 8f, 6f),  66f, true),
                new AllavoCamera.Shot(1.87f, AllavoCamera.Anchor.Mid,    new Vector3(-6.5f, 1f, 0.5f),new Vector3(0f, 10f, 6.5f), 66f, false),
                new AllavoCamera.Shot(1.90f, AllavoCamera.Anchor.B, new Vector3(1.1f, 1.5f, 2f), new Vector3(0f, 1.4f, 0f), 38f, true),
                new AllavoCamera.Shot(2.20f, AllavoCamera.Anchor.B, new Vector3(1f, 1.5f, 1.8f), new Vector3(0f, 1.45f, 0f), 36f, false),
                new AllavoCamera.Shot(2.22f, AllavoCamera.Anchor.Mid,    new Vector3(5f, 1.2f, -1f),  new Vector3(0f, 10f, 5.5f),  62f, true),
                new AllavoCamera.Shot(2.48f, AllavoCamera.Anchor.Mid,    new Vector3(5.5f, 1.3f, -1.5f),new Vector3(0f, 9f, 6f),62f, false),
                new AllavoCamera.Shot(2.50f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -10f), new Vector3(0f, 3f, 0f), 62f, true),
                new AllavoCamera.Shot(3.42f, AllavoCamera.Anchor.Target, new Vector3(-16f, 8f, -11f),new Vector3(0f, 2.5f, 0f), 62f, false),
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(9f, 3f, -11f),  new Vector3(0f, 2.5f, -3f), 56f, true),
                new AllavoCamera.Shot(4.12f, AllavoCamera.Anchor.Target, new Vector3(9.5f, 3.4f, -11.5f),new Vector3(0f, 2f, -1f),56f, false),
                new AllavoCamera.Shot(4.15f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),  new Vector3(0f, 2f, 0f), 64f, true),
                new AllavoCamera.Shot(4.90f, AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),new Vector3(0f, 2f, 0f), 64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Direction only: flat forward turned about up, with no offset from a target and no
        /// grounding. NineShurikenSpot, NineStrikeSpot, EclipseOrb and YinYangSpot scale it and add
        /// their own height or grounding.
        /// </summary>
        static Vector3 Turned(Vector3 forward, float degrees)
        {
            return Quaternion.AngleAxis(degrees, Vector3.up)
                * Allavo.Level(forward, Vector3.forward);
        }

        public static Vector3 NineCloneSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // Eight ring spots at 22.5 + 45i degrees (22.5, 67.5, … 337.5), ringRadius (8) out and
            // grounded. As with CageKunai, no spot lies on the forward axis.
            return Round(target, forward, combo["ringRadius"], 22.5f + 45f * i);
        }

        public static Vector3 NineShurikenSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // Index 8 and above is the ninth shuriken, placed straight over the target at
            // ringHeight + 1.5 = 9.5.
            if (i >= 8)
                return target + Vector3.up * (combo["ringHeight"] + 1.5f);

            // The other eight share NineCloneSpot's angles on the smaller shurikenRing (5.5) at
            // ringHeight (8). Nothing here grounds them, so the height counts from the target's
            // own y.
            return target
                + Turned(forward, 22.5f + 45f * i) * combo["shurikenRing"]
                + Vector3.up * combo["ringHeight"];
        }

        public static Vector3 NineStrikeSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            if (i >= 8) return target; // the last one, in the middle

            // Strikes 0–7 land on the same angles, pulled in to strikeRing (3) and grounded. The
            // ninth returns the target as given, without grounding.
            return Allavo.Ground(
                target + Turned(forward, 22.5f + 45f * i) * combo["strikeRing"],
                3f, 6f);
        }

        // When shuriken i starts its last dive: one after another, the ninth
        // just before the impact.
        public static float NineDiveStart(AllavoCombo combo, int i)
        {
            // The ninth: impact − dive = 4.00 − 0.26 = 3.74.
            if (i >= 8) return combo["impact"] - combo["dive"];

            // The others: strikes + i × strikeInterval, so 2.35, 2.52, … up to 2.35 + 7 × 0.17 =
            // 3.54 for i = 7. That puts the ninth 0.20 s after the eighth.
            return combo["strikes"] + i * combo["strikeInterval"];
        }

        // Where hand k comes down: either side of the target, then ahead of it.
        public static Vector3 KumiteHandSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            // flat is Allavo.Level's result for forward, and right = up × flat, which in Unity's
            // axes points to the right of flat (up × forward is +x).
            Vector3 flat = Allavo.Level(forward, Vector3.forward);
            Vector3 right = Vector3.Cross(Vector3.up, flat);
            float spread = combo["handSpread"];

            // k = 0 lands handSpread (3.2) to the left and 0.5 ahead, k = 1 is the mirror image on
            // the right, and k = 2 is handSpread straight ahead, each grounded. Any other k,
            // negative included, returns the target ungrounded.
            switch (k)
            {
                case 0: return Allavo.Ground(target - right * spread + flat * 0.5f, 3f, 6f);
                case 1: return Allavo.Ground(target + right * spread + flat * 0.5f, 3f, 6f);
                case 2: return Allavo.Ground(target + flat * spread, 3f, 6f);
                default: return target;
            }
        }

        // Orb i of the Eclipse ring, `time` seconds after it starts closing:
        // it turns inward and rises toward the sun.
        public static Vector3 EclipseOrb(
            AllavoCombo combo, Vector3 target, Vector3 forward, int i, float time)
        {
            // frac runs from 0 to 1 over dark − close = 3.60 − 1.80 = 1.8 s, with Max(0.1)
            // guarding against a zero or negative span. eased is the smoothstep 3f² − 2f³, so the
            // pull inward and the turn start and finish slowly.
            float frac = Mathf.Clamp01(
                time / Mathf.Max(0.1f, combo["dark"] - combo["close"]));
            float eased = frac * frac * (3f - 2f * frac);
            // The radius eases from ringRadius 11 to a fixed 0.7. The angle adds turns × 360 = 450
            // degrees to each orb's own 40i start. The height climbs from 1.3 to sunHeight 5 on
            // frac² rather than on eased. At time 0.9: frac 0.5, eased 0.5, radius 5.85, angle 40i
            // + 225, height 1.3 + 3.7 × 0.25 = 2.225.
            float radius = Mathf.Lerp(combo["ringRadius"], 0.7f, eased);
            float degrees = 40f * i + 360f * combo["turns"] * eased;
            return target
                + Turned(forward, degrees) * radius
                + Vector3.up * Mathf.Lerp(1.3f, combo["sunHeight"], frac * frac);
        }

        // One of the two halves, `time` seconds after they meet, spiralling in.
        public static Vector3 YinYangSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, bool dark, float time)
        {
            // frac runs over merge − meet = 3.55 − 2.05 = 1.5 s; Max(0.1) guards the divisor and
            // Clamp01 holds both ends.
            float frac = Mathf.Clamp01(
                time / Mathf.Max(0.1f, combo["merge"] - combo["meet"]));
            // The radius shrinks from orbitRadius 5 to 0 on frac^1.6, and the angle grows by turns
            // × 360 = 900 degrees on frac^1.7. dark starts at 0 and the other half at 180, so the
            // halves stay opposite until both reach the target at frac 1. At frac 0.5: radius ≈ 5
            // × 0.67 = 3.35 and turn ≈ 900 × 0.31 ≈ 277 degrees, with the height fixed at
            // halfHeight 1.8.
            float radius = Mathf.Lerp(combo["orbitRadius"], 0f, Mathf.Pow(frac, 1.6f));
            float degrees = (dark ? 0f : 180f)
                + 360f * combo["turns"] * Mathf.Pow(frac, 1.7f);
            return target
                + Turned(forward, degrees) * radius
                + Vector3.up * combo["halfHeight"];
        }

        // Where clone k stands, in a row beside Naruto's mark.
        public static Vector3 SwapCloneStand(
            AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            Vector3 flat = Allavo.Level(forward, Vector3.forward);
            Vector3 right = Vector3.Cross(Vector3.up, flat);

            // Clone k stands narutoSide + 1.5(k + 1) to the right and standDistance back along
            // −flat. For ShadowSwap that is 2.3, 3.8, 5.3 and 6.8 to the right, 12 back,
            // continuing past Naruto's own 0.8 at the same 1.5 spacing.
            return Allavo.Ground(
                target + right * (combo["narutoSide"] + 1.5f * (k + 1))
                    - flat * combo["standDistance"],
                3f, 6f);
        }

        // Where the swaps appear and land: two either side of the target.
        public static Vector3 SwapCloneSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            // k = 0 takes 215 degrees and any other k takes 145, each 35 degrees to either side of
            // straight behind (180), strikeRing 2.4 out.
            return Round(target, forward, combo["strikeRing"], k == 0 ? 215f : 145f);
        }

        /// <summary>
        /// overHeight (9) straight above the target, neither turned by forward nor grounded.
        /// </summary>
        public static Vector3 SwapOver(AllavoCombo combo, Vector3 target)
        {
            return target + Vector3.up * combo["overHeight"];
        }

        // The far side of the target, on the ground.
        public static Vector3 SwapBehind(
            AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            // Goes along +flat by behindDistance (8), the opposite direction from the −flat ×
            // standDistance that SwapStand and SwapCloneStand use. That puts it on the target's
            // far side from the standing row.
            return Allavo.Ground(
                target + Allavo.Level(forward, Vector3.forward)
                    * combo["behindDistance"], 3f, 6f);
        }

        /// <summary>
        /// naruto chooses narutoSide (0.8) or sasukeSide (−1.8) along right. Both stand
        /// standDistance (12) back along −flat, 2.6 apart, on one line with SwapCloneStand's row.
        /// </summary>
        public static Vector3 SwapStand(
            AllavoCombo combo, Vector3 target, Vector3 forward, bool naruto)
        {
            Vector3 flat = Allavo.Level(forward, Vector3.forward);
            Vector3 right = Vector3.Cross(Vector3.up, flat);
            return Allavo.Ground(
                target + right * combo[naruto ? "narutoSide" : "sasukeSide"]
                    - flat * combo["standDistance"], 3f, 6f);
        }

        // Strike r lands on a ring around the target; the second of each pair
        // lands opposite the first.
        public static Vector3 OutOfTimeSpot(
            AllavoCombo combo, Vector3 target, Vector3 forward, int r, bool second)
        {
            // r = 0..3 (rounds 4) gives 20, 65, 110 and 155 degrees, and second adds 180 for 200,
            // 245, 290 and 335. That makes eight spots on strikeRing 3.2, each pair on opposite
            // sides of the target.
            return Round(target, forward, combo["strikeRing"],
                45f * r + 20f + (second ? 180f : 0f));
        }

        /// <summary>
        /// Six Paths Naruto with Rinnegan Sasuke: duration 5, radius 16, with no damageCoefficient
        /// set.
        /// </summary>
        static AllavoCombo IndraAshuraCombo()
        {
            var combo = new AllavoCombo
            {
                id = IndraAshura,
                a = "NarutoSixPathsBody", b = "SasukeRinneganBody",
                duration = 5f, radius = 16f
            };

            // call 0.05, rise 0.30, charge 1.30, loose 2.20, impact 2.65, burst 4.00.
            // standDistance 22 is the largest stand distance of any combo.
            combo.numbers["call"] = 0.05f;
            combo.numbers["rise"] = 0.30f;
            combo.numbers["charge"] = 1.30f;
            combo.numbers["loose"] = 2.20f;
            combo.numbers["impact"] = 2.65f;
            combo.numbers["burst"] = 4.00f;
            combo.numbers["standDistance"] = 22f;
            combo.numbers["standSide"] = 1.60f;
            combo.numbers["giantBack"] = 8f;
            combo.numbers["giantSide"] = 9.5f;
            combo.numbers["giantScale"] = 1.7f;
            // arrowDamage 6, shurikenDamage 2, and grindDamage 0.4 repeated every grindInterval
            // 0.25 s; shurikenRadius 10 is below the combo radius of 16.
            combo.numbers["arrowDamage"] = 6f;
            combo.numbers["shurikenDamage"] = 2f;
            combo.numbers["grindDamage"] = 0.4f;
            combo.numbers["grindInterval"] = 0.25f;
            combo.numbers["shurikenRadius"] = 10f;

            // One pair, 0.70 to 1.45, sets tilt = true, and the rest leave it at its default. The
            // true shots at 0.70, 1.50 and 3.22 fall between beats, splitting the rise, charge and
            // impact stretches in two.
            combo.shots = new[]
            {
                // Naruto calls their power, the giants already rising.
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.2f, 5f),    new Vector3(0f, 1.4f, 0f),  45f, true),
                new AllavoCamera.Shot(0.65f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1f, 4.2f),    new Vector3(0f, 1.5f, 0f),  45f, false),
                new AllavoCamera.Shot(0.70f, AllavoCamera.Anchor.Mid,    new Vector3(3.5f, 1.3f, 13.5f),new Vector3(0f, 6.5f, -8f), 70f, true) { tilt = true },
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.Mid,    new Vector3(3f, 1.2f, 11.5f), new Vector3(0f, 7.5f, -8f), 70f, false) { tilt = true },
                // Both together charging the bow — up, over them.
                new AllavoCamera.Shot(1.50f, AllavoCamera.Anchor.Mid,    new Vector3(-2f, 13f, 20f),   new Vector3(-2f,9.5f,-8f), 58f, true),
                new AllavoCamera.Shot(2.18f, AllavoCamera.Anchor.Mid,    new Vector3(2f, 12.5f, 17.5f),new Vector3(0f,9.5f, -8f), 55f, false),
                new AllavoCamera.Shot(2.20f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.8f, -3f),    new Vector3(0f, 8f, -30f),  60f, true),
                new AllavoCamera.Shot(2.60f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.6f, -1.8f),  new Vector3(0f, 7f, -30f),  56f, false),
                // Its flight.
                new AllavoCamera.Shot(2.65f, AllavoCamera.Anchor.Target, new Vector3(-17f, 10f, -11f),  new Vector3(0f, 3f, 0f), 62f, true),
                new AllavoCamera.Shot(3.20f, AllavoCamera.Anchor.Target, new Vector3(-15f, 8.5f, -7f), new Vector3(0f, 2.5f, 0f), 60f, false),
                new AllavoCamera.Shot(3.22f, AllavoCamera.Anchor.Target, new Vector3(14f, 3.5f, -9f),  new Vector3(0f, 2.5f, 0f), 60f, true),
                new AllavoCamera.Shot(3.97f, AllavoCamera.Anchor.Target, new Vector3(16f, 5f, -5f),    new Vector3(0f, 3f, 0f), 64f, false),
                // The shuriken, from above.
                new AllavoCamera.Shot(4.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 15f, -27f),   new Vector3(0f, 3f, 20f),   62f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 17f, -30f),   new Vector3(0f, 3f, 20f),  62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Six Paths Naruto with Shippuden Naruto: duration 5, radius 14.
        /// </summary>
        static AllavoCombo NineBeastsCombo()
        {
            var combo = new AllavoCombo
            {
                id = NineBeasts,
                a = "NarutoSixPathsBody", b = "NarutoShippudenBody",
                duration = 5f, radius = 14f
            };

            // The Nine helpers read this table: ringRadius for clones, shurikenRing and ringHeight
            // for the ring in the air, strikeRing for landings, and strikes, strikeInterval, dive
            // and impact for NineDiveStart. dive 0.26 is used as an offset there, subtracted from
            // impact, not as a beat of its own.
            combo.numbers["seal"] = 0.05f;
            combo.numbers["clones"] = 0.30f;
            combo.numbers["nine"] = 0.90f;
            combo.numbers["leap"] = 1.70f;
            combo.numbers["grab"] = 2.15f;
            combo.numbers["strikes"] = 2.35f;
            combo.numbers["strikeInterval"] = 0.17f;
            combo.numbers["dive"] = 0.26f;
            combo.numbers["impact"] = 4.00f;
            combo.numbers["standDistance"] = 12f;
            combo.numbers["standSide"] = 1.30f;
            combo.numbers["ringRadius"] = 8f;
            combo.numbers["shurikenRing"] = 5.5f;
            combo.numbers["ringHeight"] = 8f;
            combo.numbers["hoverHeight"] = 12.5f;  // above the target's head
            combo.numbers["strikeRing"] = 3f;
            combo.numbers["cloneDamage"] = 1.5f;
            combo.numbers["shurikenDamage"] = 0.9f;
            combo.numbers["strikeRadius"] = 6.5f;

            // The shots at 0.90 and 1.65 set tilt = true. The straight-down pair from 3.12 ends at
            // 3.97, just before impact 4.00.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.3f, 4.6f), new Vector3(0f, 1.3f, 0f), 50f, true),
                new AllavoCamera.Shot(0.28f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.3f, 4.2f), new Vector3(0f, 1.3f, 0f), 50f, false),
                new AllavoCamera.Shot(0.30f, AllavoCamera.Anchor.Target, new Vector3(0f, 10f, -19f),   new Vector3(0f, 1f, 0f), 60f, true),
                new AllavoCamera.Shot(0.88f, AllavoCamera.Anchor.Target, new Vector3(0f, 9.5f, -18f),  new Vector3(0f, 1f, 0f), 60f, false),
                new AllavoCamera.Shot(0.90f, AllavoCamera.Anchor.Target, new Vector3(-3f, 1f,-10f), new Vector3(0f, 9f, 0f), 64f, true) { tilt = true },
                new AllavoCamera.Shot(1.65f, AllavoCamera.Anchor.Target, new Vector3(-3.5f, 1f,-11f),new Vector3(0f, 9.5f,0f),64f, false) { tilt = true },
                new AllavoCamera.Shot(1.70f, AllavoCamera.Anchor.Target, new Vector3(-18f, 4f, -8f), new Vector3(0f, 5f, 0f), 60f, true),
                new AllavoCamera.Shot(2.32f, AllavoCamera.Anchor.Target, new Vector3(-19f, 5f, -9f),new Vector3(0f, 6f, 0f), 60f, false),
                new AllavoCamera.Shot(2.35f, AllavoCamera.Anchor.Target, new Vector3(7.5f, 1.4f,-6.5f), new Vector3(0f, 2.5f, 0f), 66f, true),
                new AllavoCamera.Shot(3.10f, AllavoCamera.Anchor.Target, new Vector3(8.5f, 1.8f,-7.5f),new Vector3(0f, 2.5f,0f),66f, false),
                // From straight above, down through the ring as they fall in.
                new AllavoCamera.Shot(3.12f, AllavoCamera.Anchor.Target, new Vector3(0f, 18f, -9f), new Vector3(0f, 0f, 0f), 62f, true),
                new AllavoCamera.Shot(3.97f, AllavoCamera.Anchor.Target, new Vector3(-3f, 18.5f,-8f),new Vector3(0f, 0f, 0f),62f, false),
                new AllavoCamera.Shot(4.00f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7f,-16f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(-16.5f, 8f,-17.5f),new Vector3(0f, 2f, 0f),62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Six Paths Naruto with Sage Naruto: duration 4.7, radius 14.
        /// </summary>
        static AllavoCombo KuramaKumiteCombo()
        {
            var combo = new AllavoCombo
            {
                id = KuramaKumite,
                a = "NarutoSixPathsBody", b = "NarutoSageBody",
                duration = 4.7f, radius = 14f
            };

            // gather 0.05, arms 0.70, then three blows 0.60 apart at 1.15, 1.75 and 2.35, hammer
            // 3.05 and slam 3.45, with landDelay 0.16.
            combo.numbers["gather"] = 0.05f;
            combo.numbers["arms"] = 0.70f;
            combo.numbers["blow1"] = 1.15f;
            combo.numbers["blow2"] = 1.75f;
            combo.numbers["blow3"] = 2.35f;
            combo.numbers["hammer"] = 3.05f;
            combo.numbers["slam"] = 3.45f;
            combo.numbers["landDelay"] = 0.16f;
            // sageStand 3.2 and sixBack 12 stand in place of a standDistance key, which this table
            // does not have.
            combo.numbers["sageStand"] = 3.2f;
            combo.numbers["sageSide"] = 0.5f;
            combo.numbers["sixBack"] = 12f;
            combo.numbers["sixSide"] = -0.8f;
            combo.numbers["hover"] = 5f;
            // handSpread 3.2 is KumiteHandSpot's sideways and forward offset; handSize and raise
            // are both 7.
            combo.numbers["handSpread"] = 3.2f;
            combo.numbers["handSize"] = 7f;
            combo.numbers["raise"] = 7f;        // how high the palms come up at each blow
            combo.numbers["blowDamage"] = 3f;
            combo.numbers["blowRadius"] = 7f;
            combo.numbers["handDamage"] = 3f;
            combo.numbers["handRadius"] = 8f;

            // The opening pair anchors on B with tilt, and the A shot at 0.70 has a negative y of
            // −1.5 in its first vector. A single Target pair holds from blow1 1.15 to 2.32.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.B,    new Vector3(4.2f, 1.1f, 1.0f),   new Vector3(-1.2f,3f,-4f),    58f, true) { tilt = true },
                new AllavoCamera.Shot(0.67f, AllavoCamera.Anchor.B,    new Vector3(3.8f, 1.1f, 0.6f),   new Vector3(-1.2f,3.4f,-4f),   58f, false) { tilt = true },
                new AllavoCamera.Shot(0.70f, AllavoCamera.Anchor.A, new Vector3(3f, -1.5f, 6.5f),    new Vector3(0f, 2f, 0f),         62f, true),
                new AllavoCamera.Shot(1.12f, AllavoCamera.Anchor.A, new Vector3(2.6f,-1.2f,6f),  new Vector3(0f,2.2f,0f),      62f, false),
                new AllavoCamera.Shot(1.15f, AllavoCamera.Anchor.Target, new Vector3(-15f, 4.5f,-8f),new Vector3(0f,3f,-4.5f), 62f, true),
                new AllavoCamera.Shot(2.32f, AllavoCamera.Anchor.Target, new Vector3(-16f, 5f,-7f),new Vector3(0f,3f,-4.5f), 62f, false),
                new AllavoCamera.Shot(2.35f, AllavoCamera.Anchor.A, new Vector3(1.8f, 2.6f, -5f),    new Vector3(0f, -5f, 12f), 62f, true),
                new AllavoCamera.Shot(3.02f, AllavoCamera.Anchor.A, new Vector3(1.8f, 3.2f, -6f),   new Vector3(0f, -5f, 12f), 62f, false),
                // The hammer, then the slam, beside it.
                new AllavoCamera.Shot(3.05f, AllavoCamera.Anchor.B, new Vector3(5.5f, 0.8f, -2f),    new Vector3(-0.5f,6.5f,3.2f),  66f, true) { tilt = true },
                new AllavoCamera.Shot(3.42f, AllavoCamera.Anchor.B, new Vector3(5.8f, 0.8f, -2.5f),  new Vector3(-0.5f,3f,3.2f),66f, false) { tilt = true },
                // Pulled back onto the shockwave.
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7f,-16f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(4.70f, AllavoCamera.Anchor.Target, new Vector3(-16.5f, 8f,-17.5f),new Vector3(0f, 2f, 0f),62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Six Paths Naruto with Shippuden Sasuke: duration 5, radius 14.
        /// </summary>
        static AllavoCombo WindAndFireCombo()
        {
            var combo = new AllavoCombo
            {
                id = WindAndFire,
                a = "NarutoSixPathsBody", b = "SasukeShippudenBody",
                duration = 5f, radius = 14f
            };

            // throw 0.15, release 0.40, vortex 0.75, katon 1.15, breath 1.60, ignite 1.90, burst
            // 3.90. The 2-second stretch from ignite to burst is covered by two shot pairs,
            // 1.90–2.90 and 2.95–3.88.
            combo.numbers["throw"] = 0.15f;
            combo.numbers["release"] = 0.40f;
            combo.numbers["vortex"] = 0.75f;
            combo.numbers["katon"] = 1.15f;
            combo.numbers["breath"] = 1.60f;
            combo.numbers["ignite"] = 1.90f;
            combo.numbers["burst"] = 3.90f;
            combo.numbers["standDistance"] = 15f;
            combo.numbers["standSide"] = 1.4f;
            combo.numbers["vortexRadius"] = 8f;
            combo.numbers["vortexHeight"] = 1.6f;
            // windTicks and fireTicks are separate counts, 4 and 7, both at 0.9 damage per tick.
            combo.numbers["windTicks"] = 4f;
            combo.numbers["windDamage"] = 0.9f;
            combo.numbers["fireTicks"] = 7f;
            combo.numbers["fireDamage"] = 0.9f;
            combo.numbers["whirlHeight"] = 15f;

            // True shots open on release 0.40, vortex 0.75, katon 1.15, breath 1.60 and ignite
            // 1.90, then at 2.95 and on burst 3.90.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.4f),   new Vector3(0f, 1.3f, 0f), 50f, true),
                new AllavoCamera.Shot(0.38f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4f),     new Vector3(0f, 1.3f, 0f), 50f, false),
                new AllavoCamera.Shot(0.40f, AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 2.6f,-4.5f), new Vector3(0f, 2f, 10f),  58f, true),
                new AllavoCamera.Shot(0.73f, AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 3f, -5.2f),  new Vector3(0f,1.6f,12f), 58f, false),
                // Down on the vortex.
                new AllavoCamera.Shot(0.75f, AllavoCamera.Anchor.Target, new Vector3(-9f, 3f, -9f),    new Vector3(0f,2f,0f),   58f, true),
                new AllavoCamera.Shot(1.12f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 3.3f,-9.5f),new Vector3(0f,2f,0f),58f, false),
                new AllavoCamera.Shot(1.15f, AllavoCamera.Anchor.B, new Vector3(-1.6f, 1.5f, 2.4f), new Vector3(0f, 1.45f,0f),42f, true),
                new AllavoCamera.Shot(1.58f, AllavoCamera.Anchor.B, new Vector3(-1.4f, 1.5f, 2.2f), new Vector3(0f, 1.45f, 0f),42f, false),
                new AllavoCamera.Shot(1.60f, AllavoCamera.Anchor.Mid,    new Vector3(0.8f, 2.4f, -4f),  new Vector3(0f, 2f, 12f), 58f, true),
                new AllavoCamera.Shot(1.88f, AllavoCamera.Anchor.Mid,    new Vector3(0.8f, 2.6f, -4.4f),new Vector3(0f,2.5f,12f),58f, false),
                new AllavoCamera.Shot(1.90f, AllavoCamera.Anchor.Target, new Vector3(-7f, 1.2f, -10f), new Vector3(0f,6f,0f),   64f, true) { tilt = true },
                new AllavoCamera.Shot(2.90f, AllavoCamera.Anchor.Target, new Vector3(-8f, 1.2f, -11f),new Vector3(0f,8f,0f),64f, false) { tilt = true },
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.Target, new Vector3(-18f, 10f, -18f), new Vector3(0f, 5f, 0f), 62f, true),
                new AllavoCamera.Shot(3.88f, AllavoCamera.Anchor.Target, new Vector3(-19f, 11f, -19f),new Vector3(0f, 5.5f, 0f),62f, false),
                new AllavoCamera.Shot(3.90f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -20f),    new Vector3(0f, 4f, 0f),  64f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -22f),  new Vector3(0f, 4f, 0f),  64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Six Paths Naruto with Mangekyou Sasuke: duration 5, radius 15.
        /// </summary>
        static AllavoCombo EclipseCombo()
        {
            var combo = new AllavoCombo
            {
                id = Eclipse,
                a = "NarutoSixPathsBody", b = "SasukeMangekyouBody",
                duration = 5f, radius = 15f
            };

            // rise 0.05, eye 0.50, orbs 0.90, ignite 1.50, close 1.80, dark 3.60, burst 4.10.
            // close and dark bound EclipseOrb's 1.8-second closing, so moving either changes how
            // fast the orbs move.
            combo.numbers["rise"] = 0.05f;
            combo.numbers["eye"] = 0.50f;
            combo.numbers["orbs"] = 0.90f;
            combo.numbers["ignite"] = 1.50f;
            combo.numbers["close"] = 1.80f;
            combo.numbers["dark"] = 3.60f;
            combo.numbers["burst"] = 4.10f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["standSide"] = 1.4f;
            combo.numbers["hoverHeight"] = 9.5f;
            combo.numbers["riseTime"] = 0.8f;
            // ringRadius 11, turns 1.25 and sunHeight 5 are the values EclipseOrb reads, alongside
            // 6 ticks at tickDamage 1.8.
            combo.numbers["ringRadius"] = 11f;
            combo.numbers["turns"] = 1.25f;
            combo.numbers["sunHeight"] = 5f;
            combo.numbers["ticks"] = 6f;
            combo.numbers["tickDamage"] = 1.8f;

            // The B pair at 0.50 and 0.88 reuses EntonRasenShuriken's 1.30 pair values. Two pairs
            // set tilt = true: 0.90–1.47 and 3.60–4.07.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.B,    new Vector3(-1.4f, 1.4f, 4.6f),  new Vector3(-1.4f, 1.4f, 0f),  50f, true),
                new AllavoCamera.Shot(0.47f, AllavoCamera.Anchor.B,    new Vector3(-1.4f, 1.6f, 4.2f), new Vector3(-1.4f, 2.2f, 0f), 50f, false),
                new AllavoCamera.Shot(0.50f, AllavoCamera.Anchor.B,    new Vector3(-0.4f, 1.6f, 1.15f), new Vector3(0.05f,1.56f,0f), 30f, true),
                new AllavoCamera.Shot(0.88f, AllavoCamera.Anchor.B,    new Vector3(-0.32f,1.6f,0.95f), new Vector3(0.05f,1.57f,0f),28f,false),
                new AllavoCamera.Shot(0.90f, AllavoCamera.Anchor.Target, new Vector3(4f, 1f, -9f),     new Vector3(0f,8.5f,0f), 62f, true) { tilt = true },
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.Target, new Vector3(4.5f, 1f,-10f),  new Vector3(0f,8.5f,0f),62f, false) { tilt = true },
                // The ring drawn in, from high above.
                new AllavoCamera.Shot(1.50f, AllavoCamera.Anchor.Target, new Vector3(0f, 21f, -9f),    new Vector3(0f,0f,0f),   62f, true),
                new AllavoCamera.Shot(2.57f, AllavoCamera.Anchor.Target, new Vector3(-3f, 20f, -8f), new Vector3(0f,0f,0f), 62f, false),
                new AllavoCamera.Shot(2.60f, AllavoCamera.Anchor.Target, new Vector3(-14f, 2.2f,-8f),  new Vector3(0f,3.5f,0f),  60f, true),
                new AllavoCamera.Shot(3.57f, AllavoCamera.Anchor.Target, new Vector3(-12f, 2.4f,-7f),  new Vector3(0f,4.5f,0f), 60f, false),
                // Under it, up at the sun.
                new AllavoCamera.Shot(3.60f, AllavoCamera.Anchor.Target, new Vector3(3f, 1.6f,-9.5f),new Vector3(0f,6f,0f),56f, true) { tilt = true },
                new AllavoCamera.Shot(4.07f, AllavoCamera.Anchor.Target, new Vector3(3.3f, 1.6f,-10.5f),new Vector3(0f,6f,0f),56f, false) { tilt = true },
                new AllavoCamera.Shot(4.10f, AllavoCamera.Anchor.Target, new Vector3(-16f, 8f,-17f),  new Vector3(0f,3f,0f),      64f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(-17.5f, 9f,-18.5f),new Vector3(0f,3f,0f),     64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Six Paths Naruto with Minato: duration 4.9, radius 14.
        /// </summary>
        static AllavoCombo YinYangCombo()
        {
            var combo = new AllavoCombo
            {
                id = YinYang,
                a = "NarutoSixPathsBody", b = "MinatoBody",
                duration = 4.9f, radius = 14f
            };

            // appear and throw share 1.62. meet 2.05 and merge 3.55 bound YinYangSpot's 1.5-second
            // spiral. Four cuts 0.30 apart from 2.30 would run to 3.20, before merge, and burst
            // follows at 3.85.
            combo.numbers["form"] = 0.05f;
            combo.numbers["kunai"] = 0.10f;
            combo.numbers["yin"] = 0.60f;
            combo.numbers["vanish"] = 1.50f;
            combo.numbers["appear"] = 1.62f;
            combo.numbers["throw"] = 1.62f;
            combo.numbers["meet"] = 2.05f;
            combo.numbers["cuts"] = 2.30f;
            combo.numbers["cutInterval"] = 0.30f;
            combo.numbers["merge"] = 3.55f;
            combo.numbers["burst"] = 3.85f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["sixSide"] = 0.9f;
            combo.numbers["minatoSide"] = -1.9f;
            combo.numbers["halfLift"] = 3.2f;
            combo.numbers["halfSide"] = 1.9f;
            combo.numbers["yinLift"] = 1.7f;
            combo.numbers["diveHeight"] = 11f;
            combo.numbers["kunaiCount"] = 3f;
            combo.numbers["kunaiRing"] = 5.5f;
            combo.numbers["kunaiFlight"] = 0.35f;
            combo.numbers["cutCount"] = 4f;
            combo.numbers["cutDamage"] = 1.5f;
            combo.numbers["cutRadius"] = 7f;
            combo.numbers["diveDamage"] = 3f;
            // orbitRadius 5, turns 2.5 and halfHeight 1.8 feed YinYangSpot. With turns at 2.5, the
            // halves finish 900 degrees round from where they met.
            combo.numbers["orbitRadius"] = 5f;
            combo.numbers["turns"] = 2.5f;
            combo.numbers["halfHeight"] = 1.8f;
            combo.numbers["ticks"] = 7f;
            combo.numbers["tickDamage"] = 0.9f;
            combo.numbers["tickRadius"] = 8f;

            // A tilt pair runs from 1.50, on vanish, to 2.03, just before meet. The overhead pair
            // from 2.05 to 3.52 spans the cuts and the spiral up to merge.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid, new Vector3(0.3f, 1.6f, 5.8f), new Vector3(0.6f, 2.2f, 0f), 56f, true),
                new AllavoCamera.Shot(0.57f, AllavoCamera.Anchor.Mid, new Vector3(0.3f, 1.6f, 5.2f), new Vector3(0.6f, 2.3f, 0f), 56f, false),
                // Minato Hiraishin-ing in.
                new AllavoCamera.Shot(0.60f, AllavoCamera.Anchor.B, new Vector3(-1.7f, 1.4f, 3.2f), new Vector3(0f, 2f, 0f), 50f, true),
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.B, new Vector3(-1.5f, 1.5f, 2.8f), new Vector3(0f, 2.2f, 0f), 50f, false),
                new AllavoCamera.Shot(1.50f, AllavoCamera.Anchor.Target, new Vector3(-7f, 1.2f,-9f),  new Vector3(0f,6f,0f), 64f, true) { tilt = true },
                new AllavoCamera.Shot(2.03f, AllavoCamera.Anchor.Target, new Vector3(-7.5f, 1.2f,-9.5f),new Vector3(0f,2.5f,0f),64f, false) { tilt = true },
                // The cuts, from above the mark.
                new AllavoCamera.Shot(2.05f, AllavoCamera.Anchor.Target, new Vector3(0f, 15f, -6.5f), new Vector3(0f,0.5f,0f), 60f, true),
                new AllavoCamera.Shot(3.52f, AllavoCamera.Anchor.Target, new Vector3(0f, 12f, -5f), new Vector3(0f, 0.5f, 0f), 60f, false),
                new AllavoCamera.Shot(3.55f, AllavoCamera.Anchor.Target, new Vector3(4f, 1.2f,-6.5f),new Vector3(0f,2f,0f),58f, true),
                new AllavoCamera.Shot(3.83f, AllavoCamera.Anchor.Target, new Vector3(4.2f, 1.2f,-7f),new Vector3(0f,2f,0f),58f, false),
                new AllavoCamera.Shot(3.85f, AllavoCamera.Anchor.Target, new Vector3(-14f, 7f,-15f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(4.90f, AllavoCamera.Anchor.Target, new Vector3(-15.5f, 8f,-16.5f),new Vector3(0f, 2f, 0f),62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Rinnegan Sasuke with Shippuden Sasuke: duration 5, radius 16.
        /// </summary>
        static AllavoCombo ChibakuKirinCombo()
        {
            var combo = new AllavoCombo
            {
                id = ChibakuKirin,
                a = "SasukeRinneganBody", b = "SasukeShippudenBody",
                duration = 5f, radius = 16f
            };

            // cast 0.10, kirin 1.00, bolts 1.60 with boltInterval 0.30, strike 3.30, burst 3.75.
            // boltCount 5 spaced that way falls from 1.60 to 2.80.
            combo.numbers["cast"] = 0.10f;
            combo.numbers["kirin"] = 1.00f;
            combo.numbers["bolts"] = 1.60f;
            combo.numbers["boltInterval"] = 0.30f;
            combo.numbers["strike"] = 3.30f;
            combo.numbers["burst"] = 3.75f;
            combo.numbers["standDistance"] = 16f;
            combo.numbers["standSide"] = 1.4f;
            combo.numbers["coreHeight"] = 11f;
            // fieldRadius 15 sits just under the combo radius of 16.
            combo.numbers["fieldRadius"] = 15f;
            combo.numbers["boltCount"] = 5f;
            combo.numbers["boltDamage"] = 2f;
            combo.numbers["crushDamage"] = 5f;

            // Half the shots, three pairs, set tilt = true. True shots land on kirin 1.00, then at
            // 2.00 and 2.60, on strike 3.30 and on burst 3.75.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.A, new Vector3(1.5f, 1.5f, 2.8f), new Vector3(0f, 1.5f, 0f), 44f, true),
                new AllavoCamera.Shot(0.97f, AllavoCamera.Anchor.A, new Vector3(1.3f, 1.5f, 2.5f), new Vector3(0f, 1.5f, 0f), 44f, false),
                new AllavoCamera.Shot(1.00f, AllavoCamera.Anchor.Target, new Vector3(-8f, 1.5f, -14f), new Vector3(0f, 9f, 0f), 62f, true) { tilt = true },
                new AllavoCamera.Shot(1.97f, AllavoCamera.Anchor.Target, new Vector3(-9f, 1.5f, -15f),new Vector3(0f, 10f, 0f),62f, false) { tilt = true },
                new AllavoCamera.Shot(2.00f, AllavoCamera.Anchor.B, new Vector3(1.7f, 2.2f, 2.2f), new Vector3(0f, 1.8f, 0f), 44f, true),
                new AllavoCamera.Shot(2.57f, AllavoCamera.Anchor.B, new Vector3(1.5f, 2.4f, 2f), new Vector3(0f, 1.8f, 0f), 44f, false),
                // Up at the bolts as they come in.
                new AllavoCamera.Shot(2.60f, AllavoCamera.Anchor.Target, new Vector3(-24f, 6f, -14f), new Vector3(0f, 14f, 0f), 64f, true) { tilt = true },
                new AllavoCamera.Shot(3.28f, AllavoCamera.Anchor.Target, new Vector3(-23f, 6f, -13f),new Vector3(0f, 12f, 0f),64f, false) { tilt = true },
                new AllavoCamera.Shot(3.30f, AllavoCamera.Anchor.Target, new Vector3(-11f, 2f, -13f), new Vector3(0f, 8f, 0f), 64f, true) { tilt = true },
                new AllavoCamera.Shot(3.72f, AllavoCamera.Anchor.Target, new Vector3(-11.5f, 2f, -13.5f),new Vector3(0f, 3f, 0f),64f, false) { tilt = true },
                new AllavoCamera.Shot(3.75f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -22f), new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -24f),new Vector3(0f, 3f, 0f),64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Rinnegan Sasuke with Mangekyou Sasuke: duration 4.8, radius 14.
        /// </summary>
        static AllavoCombo KagutsuchiBladeCombo()
        {
            var combo = new AllavoCombo
            {
                id = KagutsuchiBlade,
                a = "SasukeRinneganBody", b = "SasukeMangekyouBody",
                duration = 4.8f, radius = 14f
            };

            // ribs 0.10, eye 0.50, ignite 1.10, slash1 1.60 and slash2 2.30 (0.70 apart), stakes
            // 3.00, burst 3.70.
            combo.numbers["ribs"] = 0.10f;
            combo.numbers["eye"] = 0.50f;
            combo.numbers["ignite"] = 1.10f;
            combo.numbers["slash1"] = 1.60f;
            combo.numbers["slash2"] = 2.30f;
            combo.numbers["stakes"] = 3.00f;
            combo.numbers["burst"] = 3.70f;
            combo.numbers["standDistance"] = 11f;
            // sasukeSide −1.3 and takaSide 1.6 have opposite signs. takaSide and takaBack repeat
            // EntonRasenShuriken's 1.6 and 0.6.
            combo.numbers["sasukeSide"] = -1.3f;
            combo.numbers["takaSide"] = 1.6f;
            combo.numbers["takaBack"] = 0.6f;
            combo.numbers["cutDelay"] = 0.18f;
            combo.numbers["cutDamage"] = 3f;
            combo.numbers["cutRadius"] = 9f;
            combo.numbers["flameDamage"] = 2f;
            combo.numbers["stakeCount"] = 6f;
            combo.numbers["stakeRing"] = 4.5f;
            combo.numbers["stakeDamage"] = 1.2f;

            // The B pair at 0.50 and 1.07 again reuses EntonRasenShuriken's close values. One long
            // Target pair, from slash1 1.60 to 2.97, covers both slashes.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.A, new Vector3(1.8f, 1.1f, 4.4f), new Vector3(0f, 2f, 0f), 54f, true),
                new AllavoCamera.Shot(0.47f, AllavoCamera.Anchor.A, new Vector3(1.6f, 1.1f, 4f),   new Vector3(0f, 2.2f, 0f), 54f, false),
                new AllavoCamera.Shot(0.50f, AllavoCamera.Anchor.B, new Vector3(-0.4f, 1.6f, 1.15f),new Vector3(0.05f,1.56f,0f),30f,true),
                new AllavoCamera.Shot(1.07f, AllavoCamera.Anchor.B, new Vector3(-0.32f,1.6f,0.95f),new Vector3(0.05f,1.57f,0f),28f,false),
                new AllavoCamera.Shot(1.10f, AllavoCamera.Anchor.Mid,    new Vector3(-5f, 2.4f, 4.5f), new Vector3(0f, 3f, 0.5f), 56f, true),
                new AllavoCamera.Shot(1.57f, AllavoCamera.Anchor.Mid,    new Vector3(-4.5f, 2.4f, 4.2f),new Vector3(0f, 3.2f, 0.5f),56f, false),
                new AllavoCamera.Shot(1.60f, AllavoCamera.Anchor.Target, new Vector3(5.5f, 2f, 7.5f),  new Vector3(0f, 2f, -6f), 64f, true),
                new AllavoCamera.Shot(2.97f, AllavoCamera.Anchor.Target, new Vector3(6.5f, 2.4f, 8.5f),new Vector3(0f, 2f, -6f),64f, false),
                // From above, down onto the stakes.
                new AllavoCamera.Shot(3.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 13f, -9f), new Vector3(0f, 0.5f, 0f), 62f, true),
                new AllavoCamera.Shot(3.67f, AllavoCamera.Anchor.Target, new Vector3(-2f, 13.5f,-8.5f),new Vector3(0f, 0.5f, 0f),62f, false),
                new AllavoCamera.Shot(3.70f, AllavoCamera.Anchor.Target, new Vector3(0f, 2.6f, -15.5f), new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(4.80f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -17f),  new Vector3(0f, 3f, 0f), 64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Rinnegan Sasuke with Shippuden Naruto: duration 4.6, radius 13.
        /// </summary>
        static AllavoCombo ShadowSwapCombo()
        {
            var combo = new AllavoCombo
            {
                id = ShadowSwap,
                a = "SasukeRinneganBody", b = "NarutoShippudenBody",
                duration = 4.6f, radius = 13f
            };

            // seal 0.05, form 0.45, run 0.90, chidori 1.10, eye 1.55, swap 1.95, clash 2.40, burst
            // 3.50. run + runTime = 1.25, which falls between chidori and eye.
            combo.numbers["seal"] = 0.05f;
            combo.numbers["form"] = 0.45f;
            combo.numbers["run"] = 0.90f;
            combo.numbers["chidori"] = 1.10f;
            combo.numbers["eye"] = 1.55f;
            combo.numbers["swap"] = 1.95f;
            combo.numbers["clash"] = 2.40f;
            combo.numbers["burst"] = 3.50f;
            // Every Swap helper reads this table. narutoSide, sasukeSide and standDistance place
            // the pair and the clones. strikeRing serves SwapCloneSpot, overHeight SwapOver, and
            // behindDistance SwapBehind.
            combo.numbers["standDistance"] = 12f;
            combo.numbers["sasukeSide"] = -1.8f;
            combo.numbers["narutoSide"] = 0.8f;
            combo.numbers["runTime"] = 0.35f;
            combo.numbers["strikeRing"] = 2.4f;
            combo.numbers["cloneDamage"] = 4f;
            combo.numbers["cloneRadius"] = 6f;
            combo.numbers["overHeight"] = 9f;
            combo.numbers["behindDistance"] = 8f;
            combo.numbers["ticks"] = 5f;
            combo.numbers["tickDamage"] = 1f;
            combo.numbers["tickRadius"] = 7f;

            // The close A pair at 1.55–1.92 sits on eye, the Target pair at 1.95 on swap, and the
            // clone pair runs from clash 2.40 to 3.47.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(1.8f, 1.5f, 6.5f), new Vector3(2f, 1.3f, 0f), 58f, true),
                new AllavoCamera.Shot(0.87f, AllavoCamera.Anchor.Mid,    new Vector3(1.8f,1.5f,5.9f), new Vector3(2f, 1.3f, 0f), 58f, false),
                new AllavoCamera.Shot(0.90f, AllavoCamera.Anchor.Target, new Vector3(9.5f, 2.2f,-7f),  new Vector3(0f, 2f, -1f), 64f, true),
                new AllavoCamera.Shot(1.52f, AllavoCamera.Anchor.Target, new Vector3(10f, 2.8f,-7.5f),new Vector3(0f, 3.5f, 0f),64f, false),
                new AllavoCamera.Shot(1.55f, AllavoCamera.Anchor.A, new Vector3(-0.45f,1.5f,1.2f),new Vector3(-0.05f,1.46f,0f),30f,true),
                new AllavoCamera.Shot(1.92f, AllavoCamera.Anchor.A, new Vector3(-0.38f,1.5f,1f),new Vector3(-0.05f,1.46f,0f),28f,false),
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Target, new Vector3(-17f, 5f,-5f), new Vector3(0f, 3.5f,-3.5f),66f, true),
                new AllavoCamera.Shot(2.38f, AllavoCamera.Anchor.Target, new Vector3(-15f,4.5f,-3f),new Vector3(0f,2.5f,0f),64f, false),
                // The clones striking.
                new AllavoCamera.Shot(2.40f, AllavoCamera.Anchor.Target, new Vector3(6.5f, 1.4f, -6f), new Vector3(0f, 1.8f, 0f), 60f, true),
                new AllavoCamera.Shot(3.47f, AllavoCamera.Anchor.Target, new Vector3(7.5f, 1.9f, -7f),new Vector3(0f, 1.8f, 0f),60f, false),
                new AllavoCamera.Shot(3.50f, AllavoCamera.Anchor.Target, new Vector3(-13f, 6f,-14f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(4.60f, AllavoCamera.Anchor.Target, new Vector3(-14.5f,7f,-15.5f), new Vector3(0f, 2f, 0f), 62f, false)
            };
            return combo;
        }

        /// <summary>
        /// Rinnegan Sasuke with Sage Naruto: duration 5, radius 14.
        /// </summary>
        static AllavoCombo SwapShurikenCombo()
        {
            var combo = new AllavoCombo
            {
                id = SwapShuriken,
                a = "SasukeRinneganBody", b = "NarutoSageBody",
                duration = 5f, radius = 14f
            };

            // form 0.05, ribs 0.10, throw 1.50, release 1.70, eye 2.10, swap 2.40, dive 3.30,
            // explode 3.75. Apart from standDistance 16 there are no side or stand offsets, and
            // skyHeight 17 is the largest height value in any combo.
            combo.numbers["form"] = 0.05f;
            combo.numbers["ribs"] = 0.10f;
            combo.numbers["throw"] = 1.50f;
            combo.numbers["release"] = 1.70f;
            combo.numbers["eye"] = 2.10f;
            combo.numbers["swap"] = 2.40f;
            combo.numbers["dive"] = 3.30f;
            combo.numbers["explode"] = 3.75f;
            combo.numbers["standDistance"] = 16f;
            combo.numbers["skyHeight"] = 17f;
            combo.numbers["sphereHeight"] = 1.5f;
            combo.numbers["sphereShare"] = 0.7f;
            combo.numbers["ticks"] = 7f;
            combo.numbers["tickDamage"] = 1.8f;

            // This is the only combo whose first shot anchors on Target. Three pairs set tilt =
            // true: 1.50 to 2.07, then across swap and dive from 2.40 to 3.72.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Target, new Vector3(2.8f, 1.3f,-5.5f), new Vector3(0f, 1.7f, 0f), 54f, true),
                new AllavoCamera.Shot(0.62f, AllavoCamera.Anchor.Target, new Vector3(2.5f, 1.3f,-5f), new Vector3(0f, 1.8f, 0f), 54f, false),
                new AllavoCamera.Shot(0.65f, AllavoCamera.Anchor.B, new Vector3(2.4f,1.3f,3f),new Vector3(0f,1.9f,0f),50f, true),
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.B, new Vector3(2f, 1.5f, 3.4f),   new Vector3(0f, 2.3f, 0f), 52f, false),
                new AllavoCamera.Shot(1.50f, AllavoCamera.Anchor.B, new Vector3(0.9f, 1.6f,-4.5f), new Vector3(0f, 6f, 9f), 60f, true) { tilt = true },
                new AllavoCamera.Shot(2.07f, AllavoCamera.Anchor.B, new Vector3(0.9f, 1.6f,-5f),new Vector3(0f, 9f, 9f),60f, false) { tilt = true },
                new AllavoCamera.Shot(2.10f, AllavoCamera.Anchor.Target, new Vector3(0.8f, 6f,-3.6f), new Vector3(0f, 1.4f, 0f), 44f, true),
                new AllavoCamera.Shot(2.38f, AllavoCamera.Anchor.Target, new Vector3(0.7f, 5.4f,-3.2f),new Vector3(0f,1.4f,0f),42f, false),
                new AllavoCamera.Shot(2.40f, AllavoCamera.Anchor.Target, new Vector3(-10f, 1.5f,-12f),new Vector3(0f, 8f, 0f),68f,true) { tilt = true },
                new AllavoCamera.Shot(3.28f, AllavoCamera.Anchor.Target, new Vector3(-11f, 1.5f,-13f), new Vector3(0f, 8.5f, 0f), 68f, false) { tilt = true },
                new AllavoCamera.Shot(3.30f, AllavoCamera.Anchor.Target, new Vector3(-5f, 1f, -7f), new Vector3(0f, 10f, 0f), 62f, true) { tilt = true },
                new AllavoCamera.Shot(3.72f, AllavoCamera.Anchor.Target, new Vector3(-5.5f, 1f, -7.5f),new Vector3(0f, 3f, 0f),62f, false) { tilt = true },
                new AllavoCamera.Shot(3.75f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -21f), new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(5.00f, AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -23f),new Vector3(0f, 3f, 0f),64f, false)
            };
            return combo;
        }

        /// <summary>
        /// Rinnegan Sasuke with Minato: duration 4.8, radius 13.
        /// </summary>
        static AllavoCombo OutOfTimeCombo()
        {
            var combo = new AllavoCombo
            {
                id = OutOfTime,
                a = "SasukeRinneganBody", b = "MinatoBody",
                duration = 4.8f, radius = 13f
            };

            // kunai 0.10, then flash 0.60 every flashInterval 0.30 for rounds 4 (0.60, 0.90, 1.20,
            // 1.50) before away 1.90. echoes start at 2.50 every echoInterval 0.11, and burst
            // comes at 3.70.
            combo.numbers["kunai"] = 0.10f;
            combo.numbers["flash"] = 0.60f;
            combo.numbers["flashInterval"] = 0.30f;
            combo.numbers["rounds"] = 4f;
            combo.numbers["away"] = 1.90f;
            combo.numbers["echoes"] = 2.50f;
            combo.numbers["echoInterval"] = 0.11f;
            combo.numbers["burst"] = 3.70f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["standSide"] = 1.2f;
            combo.numbers["kunaiFlight"] = 0.30f;
            // strikeRing 3.2 is the radius OutOfTimeSpot puts each round's pair of strikes on.
            combo.numbers["strikeRing"] = 3.2f;
            combo.numbers["echoDamage"] = 2.25f;
            combo.numbers["echoRadius"] = 6f;

            // The overhead Target pair from 0.60 to 1.87 spans all four flash rounds. The long low
            // pair from away 1.90 to 3.37 spans the echoes.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.4f),  new Vector3(0f, 1.3f, 0f),  50f, true),
                new AllavoCamera.Shot(0.57f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4f),    new Vector3(0f, 1.3f, 0f),  50f, false),
                new AllavoCamera.Shot(0.60f, AllavoCamera.Anchor.Target, new Vector3(0f, 9f,-7f),    new Vector3(0f,0.8f,0f), 60f, true),
                new AllavoCamera.Shot(1.87f, AllavoCamera.Anchor.Target, new Vector3(-3f, 9.5f,-6f),new Vector3(0f,0.8f,0f),  60f, false),
                new AllavoCamera.Shot(1.90f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.3f,-15.5f), new Vector3(0f,1.6f,0f),46f, true),
                new AllavoCamera.Shot(3.37f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.2f,-14f), new Vector3(0f,1.8f,0f),46f, false),
                new AllavoCamera.Shot(3.40f, AllavoCamera.Anchor.Target, new Vector3(4.5f, 1.2f,-6.5f),new Vector3(0f,1.5f,0f),60f, true),
                new AllavoCamera.Shot(3.68f, AllavoCamera.Anchor.Target, new Vector3(4.8f, 1.2f,-7f), new Vector3(0f,1.5f,0f), 60f, false),
                new AllavoCamera.Shot(3.70f, AllavoCamera.Anchor.Target, new Vector3(-13f, 6f,-14f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(4.80f, AllavoCamera.Anchor.Target, new Vector3(-14.5f,7f,-15.5f), new Vector3(0f, 2f, 0f), 62f, false)
            };
            return combo;
        }

        // Append-only: an index is what travels over the network.
        public static readonly List<AllavoCombo> all = new List<AllavoCombo>
        {
            RasenganChidoriCombo(),
            EntonRasenShurikenCombo(),
            RasenTarenganCombo(),
            HawkCrossCutCombo(),
            TeamSevenFumaCombo(),
            GoemonCombo(),
            DoubleRasenganCombo(),
            HiraishinRasenShurikenCombo(),
            LightningCageCombo(),
            BlackKunaiCombo(),
            IndraAshuraCombo(),
            NineBeastsCombo(),
            KuramaKumiteCombo(),
            WindAndFireCombo(),
            EclipseCombo(),
            YinYangCombo(),
            ChibakuKirinCombo(),
            KagutsuchiBladeCombo(),
            ShadowSwapCombo(),
            SwapShurikenCombo(),
            OutOfTimeCombo(),
            IceDragonCombo()
        };
    }
}
