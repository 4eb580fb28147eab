/*
 * Builds a fixed catalogue of thirty-six AllavoCombo records, one for each unordered pair of nine
 * body names, and supplies the formulas that turn each record's numbers into positions and
 * moments. Each private factory fills in a combo's id, its a and b names, its duration and
 * sometimes radius or damageCoefficient, a numbers table read by string key, and an array of
 * AllavoCamera shots. The static list all calls every factory once, when the class is first used.
 * For finds a combo by its two names in either order, Get finds it by list position and IndexOf
 * does the reverse, so the order of that list is what keeps an index stable. The public helpers
 * take a combo, a target point, a forward vector and an index or a time, read keys from the
 * combo's numbers, turn a levelled forward about world up, and mostly pass the result to
 * Allavo.Ground; they keep no state, and MoonCore also casts a ray against the world.
 */
using System;
using System.Collections.Generic;
using HG;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    /// <summary>
    /// Everything here is static, and the only shared value is the list all, built in the order its
    /// initializer names the factories. Moving an entry in that list changes the index that Get and
    /// IndexOf report for it and for every combo after it, so any stored index would then point at
    /// a different pair.
    /// </summary>
    public static class AllavoCombos
    {
        /// <summary>
        /// Id strings that the matching factory below assigns to AllavoCombo.id; each string's text
        /// is the constant's own name. The constants are declared in a different order from the
        /// list all, so their order says nothing about indices.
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
        /// <summary>
        /// Eight clones. This matches TarenganCloneSpot, which divides i by 7 (this count minus
        /// one) so that i = 0 and i = 7 land exactly on the two ends of fanArc.
        /// </summary>
        public const int tarenganClones = 8;
        /// <summary>
        /// The ids from here through IceDragon belong to combos whose b body is "HakuBody"; their
        /// helpers place mirrors around the target.
        /// </summary>
        public const string ThousandReflections = "ThousandReflections";
        public const string IceSong = "IceSong";
        public const string MirrorFireball = "MirrorFireball";
        public const string MirrorAmaterasu = "MirrorAmaterasu";
        public const string CrystalRasengan = "CrystalRasengan";
        public const string TruthReflected = "TruthReflected";
        public const string IceMoon = "IceMoon";
        /// <summary>
        /// Height added above grounded mirror spots, multiplied by the combo's mirrorScale. With
        /// ThousandReflections' 1.05, a mirror sits 1.7 × 1.05 = 1.785 above where Allavo.Ground
        /// put it. HakuMirror uses it, and so does the lower ring of AmaterasuMirror, but not its
        /// raised ring.
        /// </summary>
        public const float hakuGlassMiddle = 1.7f;
        public const string IceDragon = "IceDragon";
        /// <summary>
        /// The ids from here through OutOfTime name the combos that pair "NarutoSixPathsBody" or
        /// "SasukeRinneganBody" with another body.
        /// </summary>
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
        /// Eight ring clones. NineCloneSpot spaces clones 45 degrees apart, and NineShurikenSpot,
        /// NineStrikeSpot and NineDiveStart take it as the index where the ring stops and the
        /// single central ninth entry begins.
        /// </summary>
        public const int nineClones = 8;
        /// <summary>
        /// Nine orbs. EclipseOrb starts orb i at 40 × i degrees, and nine such steps fill 360,
        /// while TruthOrbPlace divides the blade into nine slots by dividing by it.
        /// </summary>
        public const int orbCount = 9;
        /// <summary>
        /// Four clones. SwapCloneStand puts clone k at narutoSide + 1.5 × (k + 1) to the right, so
        /// with ShadowSwap's 0.8 the clones k = 0..3 stand 2.3, 3.8, 5.3 and 6.8 to the side.
        /// </summary>
        public const int swapClones = 4;
        /// <summary>
        /// The ids from here to the end pair "ZabuzaBody" with a body other than "HakuBody".
        /// </summary>
        public const string WhirlpoolPrison = "WhirlpoolPrison";
        public const string MistKumite = "MistKumite";
        public const string WaterKirin = "WaterKirin";
        public const string UnquenchedFlames = "UnquenchedFlames";
        public const string FlashCleaver = "FlashCleaver";
        public const string TruthCleaver = "TruthCleaver";
        public const string ExecutionSwap = "ExecutionSwap";

        /// <summary>Index -> combo.</summary>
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
            IceDragonCombo(),
            ThousandReflectionsCombo(),
            IceSongCombo(),
            MirrorFireballCombo(),
            MirrorAmaterasuCombo(),
            CrystalRasenganCombo(),
            TruthReflectedCombo(),
            IceMoonCombo(),
            WhirlpoolPrisonCombo(),
            MistKumiteCombo(),
            WaterKirinCombo(),
            UnquenchedFlamesCombo(),
            FlashCleaverCombo(),
            TruthCleaverCombo(),
            ExecutionSwapCombo(),
        };

        /// <summary>
        /// Linear search over all that accepts the two names in either order, so For(x, y) and
        /// For(y, x) return the same combo. The first match in list order wins. The thirty-six
        /// entries cover each unordered pair of the nine body names exactly once, and none pairs a
        /// name with itself, so today no pair can match twice.
        /// </summary>
        public static AllavoCombo For(string first, string second)
        {
            foreach (AllavoCombo combo in all)
            {
                // && binds tighter than ||, so this reads as (a, b) equal to (first, second), or
                // equal to (second, first). String == compares by value, and a null argument
                // simply matches nothing, because every factory sets both a and b.
                if (combo.a == first && combo.b == second || combo.a == second && combo.b == first)
                {
                    return combo;
                }
            }
            // Returns null rather than throwing when no combo pairs these names, for example an
            // unknown body or the same name passed twice; callers must check the result.
            return null;
        }

        /// <summary>
        /// Bounds-checked read of all. Any index below 0 or at or past Count (36 today, so 35 is
        /// the last valid index) yields null instead of throwing.
        /// </summary>
        public static AllavoCombo Get(int index)
        {
            if (index < 0 || index >= all.Count)
            {
                return null;
            }
            return all[index];
        }

        /// <summary>
        /// List.IndexOf uses the default equality comparer for AllavoCombo and returns −1 for a
        /// combo it can't find, and Get then maps that −1 back to null. An index from here stays
        /// valid only while the order of all is unchanged.
        /// </summary>
        public static int IndexOf(AllavoCombo combo)
        {
            return all.IndexOf(combo);
        }

        /// <summary>
        /// Spreads clone i over a fan of fanArc degrees that sits on the side opposite forward,
        /// fanRadius from the target. The angle runs from +arc/2 at i = 0 to −arc/2 at i = 7. With
        /// RasenTarengan's 150 and 6, clone 0 is turned 75 degrees, clone 3 about 10.7 and clone 7
        /// −75, each 6 out. Indices past 7 keep stepping beyond the edge of the fan.
        /// </summary>
        public static Vector3 TarenganCloneSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            float arc = combo["fanArc"];
            // The inner expression −arc/2 + arc × i/7 runs from −75 to 75. The outer minus
            // reverses the sweep, and negating the levelled forward centres the fan on the far
            // side. Worked for i = 3: −(−75 + 64.29) = 10.71 degrees from straight back.
            Vector3 direction = Quaternion.AngleAxis(-(-arc * 0.5f + arc * i / 7f), Vector3.up) * -Allavo.Level(forward, Vector3.forward);
            // The spot goes to Allavo.Ground with the arguments 3 and 6, as in most helpers here;
            // HakuMirror and AmaterasuMirror pass 4 and 8 instead.
            return Allavo.Ground(target + direction * combo["fanRadius"], 3f, 6f);
        }

        /// <summary>
        /// End point of cut k on a circle of cutRadius around the target. The angle steps cutStep
        /// degrees per cut, and odd cuts get a further 90. With HawkCrossCut's 112.5 and 6: k = 0
        /// lands at 0 degrees, k = 1 at 202.5, k = 2 at 225 and k = 3 at 427.5 (that is, 67.5),
        /// each 6 out and grounded.
        /// </summary>
        public static Vector3 HawkCutEnd(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            // The ternary adds 90 only when k is odd, which breaks up the plain 112.5 stride so
            // that the eight cuts k = 0..7 fall on eight different headings.
            Vector3 direction = Quaternion.AngleAxis(combo["cutStep"] * k + (k % 2 == 1 ? 90f : 0f), Vector3.up) * Allavo.Level(forward, Vector3.forward);
            return Allavo.Ground(target + direction * combo["cutRadius"], 3f, 6f);
        }

        /// <summary>
        /// Shared by the ring helpers. It turns the levelled forward by degrees about world up,
        /// moves radius out from the target, and grounds the spot with 3 and 6. Unity's AngleAxis
        /// about up turns clockwise seen from above, so 90 degrees points to the right of forward
        /// and 180 points straight back.
        /// </summary>
        private static Vector3 Round(Vector3 target, Vector3 forward, float radius, float degrees)
        {
            Vector3 direction = Quaternion.AngleAxis(degrees, Vector3.up) * Allavo.Level(forward, Vector3.forward);
            return Allavo.Ground(target + direction * radius, 3f, 6f);
        }

        /// <summary>
        /// Four stops on the diagonals at stopRadius. For i = 0..3 the angles are −135, −45, 45 and
        /// 135 degrees: back-left, front-left, front-right and back-right of forward, each 8 out
        /// for HiraishinRasenShuriken. i = 4 gives 225 degrees, the same heading as i = 0, so the
        /// pattern repeats every four.
        /// </summary>
        public static Vector3 ShurikenStop(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            return Round(target, forward, combo["stopRadius"], -135f + 90f * i);
        }

        /// <summary>
        /// Kunai i of an evenly spaced ring of kunaiCount kunai at ringRadius, shifted half a step
        /// so that no kunai lies straight along forward. LightningCage's 8 and 7 give 22.5, 67.5, …
        /// 337.5 degrees, each 7 out.
        /// </summary>
        public static Vector3 CageKunai(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // RoundToInt turns the float count into an int (Unity's version rounds .5 to the even
            // integer), and the floor of 1 keeps the 360 / count below from dividing by zero when
            // the count rounds to 0.
            int count = Mathf.Max(1, Mathf.RoundToInt(combo["kunaiCount"]));
            // The angle is 360 / count × (i + 0.5); with count 8 and i = 2 that is 45 × 2.5 =
            // 112.5 degrees.
            return Round(target, forward, combo["ringRadius"], 360f / count * (i + 0.5f));
        }

        /// <summary>
        /// Index of the kunai where cut k ends: each cut goes three places further around the ring,
        /// wrapping at the count. With 8 kunai, k = 0..7 give 3, 6, 1, 4, 7, 2, 5 and 0. Because 3
        /// and 8 share no factor, eight cuts touch every kunai once and the ninth repeats the
        /// first.
        /// </summary>
        public static int CageCutEnd(AllavoCombo combo, int k)
        {
            // Same rounding and floor of 1 as CageKunai, so both helpers agree on the size of the
            // ring they index.
            int count = Mathf.Max(1, Mathf.RoundToInt(combo["kunaiCount"]));
            // * and % have equal precedence and group from the left, so this is (3 × (k + 1)) %
            // count. For k = 2 and count 8: 9 % 8 = 1.
            return 3 * (k + 1) % count;
        }

        /// <summary>
        /// Hop k on a ring of hopRadius, 150 degrees further round each time, starting at 15. For k
        /// = 0..5 the angles are 15, 165, 315, 105, 255 and 45 degrees: six different spots for
        /// BlackKunai's hopCount of 6, each 5 out.
        /// </summary>
        public static Vector3 BlackKunaiHop(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            // 150 × k + 15 can exceed 360; AngleAxis accepts any angle, so k = 3's 465 acts as 105
            // without any wrapping here.
            return Round(target, forward, combo["hopRadius"], 150f * k + 15f);
        }

        /// <summary>
        /// Cut k at cutRadius, stepping 112.5 degrees from a start of 80. BlackKunai's four cuts
        /// land at 80, 192.5, 305 and 57.5 degrees (417.5 wrapped), each 6 from the target and
        /// grounded.
        /// </summary>
        public static Vector3 BlackKunaiCut(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            return Round(target, forward, combo["cutRadius"], 112.5f * k + 80f);
        }

        /// <summary>
        /// A scalar that moves from −standDistance + waveStart to waveBeyond as time runs through
        /// the span flood − wave; time is counted from the start of that span, not from the start
        /// of the combo. For Goemon the span is 2.5 − 1.6 = 0.9 and the value runs from −13 + 3 =
        /// −10 to 8, so time 0.45 gives progress 0.5 and a result of −1.
        /// </summary>
        public static float GoemonFront(AllavoCombo combo, float time)
        {
            // Mathf.Max keeps the divisor at 0.1 or more, so equal or reversed flood and wave
            // values jump straight to the end instead of dividing by zero or flipping sign.
            // Clamp01 holds the value at −10 before the span and at 8 after it.
            float progress = Mathf.Clamp01(time / Mathf.Max(0.1f, combo["flood"] - combo["wave"]));
            // Lerp is linear, so the front moves at a steady rate: 18 units over 0.9 of time for
            // Goemon's numbers.
            return Mathf.Lerp(-combo["standDistance"] + combo["waveStart"], combo["waveBeyond"], progress);
        }

        /// <summary>
        /// Mirror i of a ring of mirrorCount mirrors at mirrorRadius, turned mirrorTurn degrees
        /// from forward. The mirror floats at mirrorLift above the target when that key is present
        /// and positive; otherwise it is grounded and raised to the middle of the glass. Used for
        /// ThousandReflections, IceSong, MirrorFireball, TruthReflected and IceMoon, which all
        /// define the mirror keys.
        /// </summary>
        public static Vector3 HakuMirror(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            // Rounded and floored at 1, like HakuMirrorCount, so the 360 / count step below never
            // divides by zero.
            int count = Mathf.Max(1, Mathf.RoundToInt(combo["mirrorCount"]));
            // The heading is mirrorTurn + 360 × i / count. With ThousandReflections' 6 mirrors and
            // a turn of 30, that gives 30, 90, 150, 210, 270 and 330 degrees.
            Vector3 direction = Quaternion.AngleAxis(combo["mirrorTurn"] + 360f * i / count, Vector3.up) * Allavo.Level(forward, Vector3.forward);
            Vector3 spot = target + direction * combo["mirrorRadius"];
            // ContainsKey is checked first, so combos without mirrorLift take the grounded branch
            // without reading an absent key. Of the combos here, only TruthReflected defines it.
            float lift = combo.numbers.ContainsKey("mirrorLift") ? combo["mirrorLift"] : 0f;
            // A positive lift puts the mirror that far above the target's own height, with no
            // grounding. TruthReflected's 6 puts its nine mirrors 6 up and 7 out. A zero or
            // negative lift falls through to the grounded branch.
            if (lift > 0f)
            {
                return spot + Vector3.up * lift;
            }
            // Grounded with 4 and 8, then raised by the glass's middle height times mirrorScale;
            // for IceSong's 1.1 that is 1.7 × 1.1 = 1.87.
            return Allavo.Ground(spot, 4f, 8f) + Vector3.up * (hakuGlassMiddle * combo["mirrorScale"]);
        }

        /// <summary>
        /// Uses the same rounding and floor as HakuMirror, so a loop over i = 0..count − 1 visits
        /// exactly the mirrors HakuMirror spaces out. FireballMirror and TruthRain also take their
        /// ring size from here.
        /// </summary>
        public static int HakuMirrorCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["mirrorCount"]));
        }

        /// <summary>
        /// The order in which six mirrors are used: 0, 3, 1, 4, 2, 5, repeating every six steps. On
        /// a ring of six, mirrors 0 and 3, 1 and 4, and 2 and 5 sit 180 degrees apart, so each pair
        /// of consecutive steps crosses the ring. k must be zero or more, because C#'s % keeps the
        /// sign of k and a negative remainder would index before the start of the array.
        /// </summary>
        public static int ReflectionMirror(int k)
        {
            // The table covers indices 0 to 5 whatever mirrorCount says; ThousandReflections has
            // exactly six mirrors. The array literal is allocated afresh on every call.
            return (new int[] { 0, 3, 1, 4, 2, 5 })[k % 6];
        }

        /// <summary>
        /// Time of leap k is first + gap × k. ThousandReflections leaps at 1.15, 1.45, 1.75, 2.05,
        /// 2.35 and 2.65 for k = 0..5, the last just before vanish at 2.75.
        /// </summary>
        public static float ReflectionLeap(AllavoCombo combo, int k)
        {
            return combo["first"] + combo["gap"] * k;
        }

        /// <summary>
        /// A point straight above the target by overHeight (9 for ThousandReflections). It is not
        /// grounded, so it rises and falls with the target's own height.
        /// </summary>
        public static Vector3 ReflectionOverhead(AllavoCombo combo, Vector3 target)
        {
            return target + Vector3.up * combo["overHeight"];
        }

        /// <summary>
        /// Mirror struck by bounce k, counting backwards round the ring from firstMirror. With
        /// MirrorFireball's 2 and 6 mirrors, k = 0..5 give 2, 1, 0, 5, 4 and 3, so six bounces use
        /// each mirror once.
        /// </summary>
        public static int FireballMirror(AllavoCombo combo, int k)
        {
            int count = HakuMirrorCount(combo);
            // The inner % goes negative once k passes firstMirror (2 − 3 = −1, and −1 % 6 = −1).
            // Adding count and taking % again maps the result into 0..count − 1 (−1 + 6 = 5), and
            // also leaves values that were already positive unchanged.
            return ((Mathf.RoundToInt(combo["firstMirror"]) - k) % count + count) % count;
        }

        /// <summary>
        /// Bounce times are bounce + bounceGap × k: 1.15, 1.41, 1.67, 1.93, 2.19 and 2.45 for
        /// MirrorFireball. One step more, k = 6, would fall at 2.71, which is exactly that combo's
        /// close time.
        /// </summary>
        public static float FireballBounce(AllavoCombo combo, int k)
        {
            return combo["bounce"] + combo["bounceGap"] * k;
        }

        /// <summary>
        /// Total number of mirrors across both rings, with each count rounded on its own: 10 + 5 =
        /// 15 for MirrorAmaterasu. Callers iterating i up to this count reach both rings in
        /// AmaterasuMirror.
        /// </summary>
        public static int AmaterasuMirrorCount(AllavoCombo combo)
        {
            return Mathf.RoundToInt(combo["lowCount"]) + Mathf.RoundToInt(combo["highCount"]);
        }

        /// <summary>
        /// Mirror i of a two-ring dome. Indices below lowCount form a grounded ring, and the rest
        /// form a ring at the same domeRadius that is tilted highAngle upward. MirrorAmaterasu's 10
        /// low mirrors sit every 36 degrees, and its 5 high ones every 72 degrees starting at 36,
        /// half their own step, so the two rings interleave.
        /// </summary>
        public static Vector3 AmaterasuMirror(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            int lowCount = Mathf.RoundToInt(combo["lowCount"]);
            int highCount = Mathf.RoundToInt(combo["highCount"]);
            // i = lowCount is the first high mirror; with lowCount 10, indices 10 to 14 belong to
            // the upper ring.
            bool high = i >= lowCount;
            int ringCount = high ? highCount : lowCount;
            // The index restarts at 0 inside the upper ring, so the even spacing 360 × index /
            // ringCount is computed within each ring separately.
            int index = high ? i - lowCount : i;
            // The upper ring adds 180 / ringCount, half of its own step, to offset it from the
            // lower ring. For index 2 of 5 that is 36 + 144 = 180 degrees.
            Vector3 direction = Quaternion.AngleAxis((high ? 180f / ringCount : 0f) + 360f * index / ringCount, Vector3.up) * Allavo.Level(forward, Vector3.forward);
            float radius = combo["domeRadius"];
            if (!high)
            {
                // Lower ring: grounded with 4 and 8 and lifted by 1.7 × mirrorScale, about 1.75
                // for MirrorAmaterasu's 1.03.
                return Allavo.Ground(target + direction * radius, 4f, 8f) + Vector3.up * (hakuGlassMiddle * combo["mirrorScale"]);
            }
            // Cross(direction, up) is horizontal and at right angles to direction, and turning
            // about it by a positive angle pitches direction toward world up. With 40 degrees and
            // radius 7.5, a high mirror ends about 4.8 above and 5.7 out from the target.
            Vector3 raised = Quaternion.AngleAxis(combo["highAngle"], Vector3.Cross(direction, Vector3.up)) * direction;
            // Not grounded: the raised ring follows the target's own height, and only the lower
            // ring is tied to the floor.
            return target + raised * radius;
        }

        /// <summary>
        /// Beam time for mirror i is beams + beamGap × i, so the fifteen beams run from 1.6 to 2.58
        /// and finish before sphere at 2.9. The index matches AmaterasuMirror's i, so low mirrors
        /// fire first.
        /// </summary>
        public static float AmaterasuBeam(AllavoCombo combo, int i)
        {
            return combo["beams"] + combo["beamGap"] * i;
        }

        /// <summary>
        /// Number of tower mirrors, rounded and floored at 1: 6 for CrystalRasengan.
        /// </summary>
        public static int TowerCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["towerCount"]));
        }

        /// <summary>
        /// Mirror i of a spiral tower: TowerOut's heading times towerRadius, raised towerBase +
        /// towerStep × i above the target. CrystalRasengan's 2.4 and 1.9 lift mirrors 0 to 5 to
        /// 2.4, 4.3, 6.2, 8.1, 10.0 and 11.9, all 3.2 out. Nothing is grounded, so the heights
        /// count from the target point.
        /// </summary>
        public static Vector3 TowerMirror(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            return target + TowerOut(combo, forward, i) * combo["towerRadius"] + Vector3.up * (combo["towerBase"] + combo["towerStep"] * i);
        }

        /// <summary>
        /// Outward heading of tower step i: the reversed levelled forward, turned towerTurn0 +
        /// towerTurn × i degrees. With 0 and 100, the six steps face 0, 100, 200, 300, 40 and 140
        /// degrees from straight back, so the tower winds round more than once.
        /// </summary>
        public static Vector3 TowerOut(AllavoCombo combo, Vector3 forward, int i)
        {
            return Quaternion.AngleAxis(combo["towerTurn0"] + combo["towerTurn"] * i, Vector3.up) * -Allavo.Level(forward, Vector3.forward);
        }

        /// <summary>
        /// Climb times are climb + climbGap × i: 0.85, 1.07, 1.29, 1.51, 1.73 and 1.95 for the six
        /// steps, the last before top at 2.2.
        /// </summary>
        public static float TowerClimb(AllavoCombo combo, int i)
        {
            return combo["climb"] + combo["climbGap"] * i;
        }

        /// <summary>
        /// A point topHeight (15) straight above the target, 3.1 above the highest tower mirror at
        /// 11.9.
        /// </summary>
        public static Vector3 TowerTop(AllavoCombo combo, Vector3 target)
        {
            return target + Vector3.up * combo["topHeight"];
        }

        /// <summary>
        /// Entry time for mirror i is enter + enterGap × i, so TruthReflected's nine mirrors are
        /// entered from 1.05 to 1.45.
        /// </summary>
        public static float TruthEnter(AllavoCombo combo, int i)
        {
            return combo["enter"] + combo["enterGap"] * i;
        }

        /// <summary>
        /// Copies per mirror, rounded and floored at 1: 3 for TruthReflected. TruthRain's slot
        /// numbering assumes c runs from 0 to this count minus one.
        /// </summary>
        public static int TruthCopies(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["copies"]));
        }

        /// <summary>
        /// Time at which copy c leaves mirror i, in one flat sequence of slots numbered c ×
        /// mirrorCount + i, so every mirror's first copy comes before any second copy. With 9
        /// mirrors, 3 copies, rain 1.7 and rainGap 0.045, copy 1 of mirror 2 is slot 11 at 2.195,
        /// and the last slot, 26, falls at 2.87, before gather at 3.1.
        /// </summary>
        public static float TruthRain(AllavoCombo combo, int i, int c)
        {
            return combo["rain"] + combo["rainGap"] * (c * HakuMirrorCount(combo) + i);
        }

        /// <summary>
        /// Height of the moon's core above the target. It is coreHeight unless world geometry
        /// overhead is closer. ChibakuKirin and IceMoon both define coreHeight 11.
        /// </summary>
        public static Vector3 MoonCore(AllavoCombo combo, Vector3 target)
        {
            float height = combo["coreHeight"];
            // The ray goes straight up from half a unit above the target, far enough to reach
            // coreHeight + 3 (14 here), tests only the world layer mask, and ignores trigger
            // colliders.
            if (Physics.Raycast(target + Vector3.up * 0.5f, Vector3.up, out RaycastHit hit, height + 3f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                // hit.distance is measured from the ray's origin, half a unit above the target, so
                // the core ends 4 below the hit point. A hit 10 along gives 6.5, and a hit 5 along
                // gives 1.5, which the floor raises to 3.
                height = Mathf.Max(3f, hit.distance - 3.5f);
            }
            return target + Vector3.up * height;
        }

        /// <summary>
        /// Moon position at combo time. It stays at MoonCore until fall, then drops toward 0.6 ×
        /// moonRadius above the target by impact, following the square of progress so it speeds up
        /// as it falls. For IceMoon the span is 3.3 − 2.8 = 0.5 and the end point is 1.98 up; at
        /// time 3.05, progress 0.5 squares to 0.25, a quarter of the way down.
        /// </summary>
        public static Vector3 MoonAt(AllavoCombo combo, Vector3 target, float time)
        {
            // MoonCore is recomputed on every call, so each call casts a fresh ray, and a moving
            // target or nearby ceiling changes the start point of the fall as it happens.
            Vector3 core = MoonCore(combo, target);
            // Unlike GoemonFront, EclipseOrb and YinYangSpot, time here is the combo's own time,
            // and fall is subtracted from it. The 0.05 floor keeps the divisor positive if impact
            // is not after fall.
            float progress = Mathf.Clamp01((time - combo["fall"]) / Mathf.Max(0.05f, combo["impact"] - combo["fall"]));
            // Vector3.Lerp with progress × progress reaches the end point only at progress 1, and
            // Clamp01 holds it there after impact.
            return Vector3.Lerp(core, target + Vector3.up * combo["moonRadius"] * 0.6f, progress * progress);
        }

        /// <summary>
        /// A point apexBack against the levelled forward and apexHeight above the target, not
        /// grounded: 2 back and 11 up for IceDragon. WaterKirinClouds builds on it; WaterKirin and
        /// UnquenchedFlames define both keys as well.
        /// </summary>
        public static Vector3 IceDragonApex(AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            return target - Allavo.Level(forward, Vector3.forward) * combo["apexBack"] + Vector3.up * combo["apexHeight"];
        }

        /// <summary>
        /// The levelled forward turned by degrees about world up, with no radius and no grounding,
        /// so callers can scale it and place it freely, including in the air.
        /// </summary>
        private static Vector3 Turned(Vector3 forward, float degrees)
        {
            return Quaternion.AngleAxis(degrees, Vector3.up) * Allavo.Level(forward, Vector3.forward);
        }

        /// <summary>
        /// Clone i of eight on a ring of ringRadius, at 22.5 + 45 × i degrees so that none stands
        /// straight ahead: 22.5, 67.5, … 337.5 degrees, 8 out for NineBeasts, grounded.
        /// </summary>
        public static Vector3 NineCloneSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            return Round(target, forward, combo["ringRadius"], 22.5f + 45f * i);
        }

        /// <summary>
        /// Shuriken i. Indices 0 to 7 ring the target at shurikenRing (5.5) on the clones'
        /// headings, ringHeight (8) above it; any index of 8 or more is the centre shuriken,
        /// straight up at ringHeight + 1.5 (9.5). None are grounded.
        /// </summary>
        public static Vector3 NineShurikenSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            if (i >= nineClones)
            {
                return target + Vector3.up * (combo["ringHeight"] + 1.5f);
            }
            // Height is added straight to the target point, so the ring keeps a constant height
            // over the target even on a slope, unlike the grounded clone ring below it.
            return target + Turned(forward, 22.5f + 45f * i) * combo["shurikenRing"] + Vector3.up * combo["ringHeight"];
        }

        /// <summary>
        /// Landing spot for diver i. Indices 0 to 7 come down grounded on a tighter strikeRing (3)
        /// at the clones' headings; 8 or more lands on the target point itself, without grounding.
        /// </summary>
        public static Vector3 NineStrikeSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            if (i >= nineClones)
            {
                return target;
            }
            return Allavo.Ground(target + Turned(forward, 22.5f + 45f * i) * combo["strikeRing"], 3f, 6f);
        }

        /// <summary>
        /// Dive start for diver i. The ring divers start at strikes + i × strikeInterval (2.35,
        /// 2.52, … 3.54 for i = 7), and the centre diver starts dive before impact, 4 − 0.26 =
        /// 3.74, after all eight.
        /// </summary>
        public static float NineDiveStart(AllavoCombo combo, int i)
        {
            if (i >= nineClones)
            {
                return combo["impact"] - combo["dive"];
            }
            return combo["strikes"] + i * combo["strikeInterval"];
        }

        /// <summary>
        /// Spot for hand k. Hands 0 and 1 sit handSpread to the left and right of the target and
        /// half a unit ahead of it; hand 2 sits handSpread straight ahead; any other k is the
        /// target point itself, ungrounded. With KuramaKumite's 3.2, the two side hands are 6.4
        /// apart.
        /// </summary>
        public static Vector3 KumiteHandSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            Vector3 ahead = Allavo.Level(forward, Vector3.forward);
            // Cross(up, ahead) points to ahead's right in Unity's left-handed axes: for ahead (0,
            // 0, 1) it gives (1, 0, 0). It is used as it comes here, whereas RightOf normalizes
            // its result.
            Vector3 right = Vector3.Cross(Vector3.up, ahead);
            float spread = combo["handSpread"];
            // Hands 0 and 1 are mirror images across the forward axis; hand 2 is set further
            // forward, by spread rather than 0.5.
            switch (k)
            {
                case 0:
                    return Allavo.Ground(target - right * spread + ahead * 0.5f, 3f, 6f);
                case 1:
                    return Allavo.Ground(target + right * spread + ahead * 0.5f, 3f, 6f);
                case 2:
                    return Allavo.Ground(target + ahead * spread, 3f, 6f);
                default:
                    return target;
            }
        }

        /// <summary>
        /// Orb i spirals in toward the target and rises while the time runs across the span dark −
        /// close (1.8 for Eclipse), with time counted from the start of that span. The radius
        /// shrinks from ringRadius to 0.7 and the angle adds turns × 360 on a smoothstep ease. The
        /// height rises from 1.3 to sunHeight on the square of progress, so the climb lags behind
        /// the spin.
        /// </summary>
        public static Vector3 EclipseOrb(AllavoCombo combo, Vector3 target, Vector3 forward, int i, float time)
        {
            // The floor of 0.1 keeps the divisor positive; Clamp01 holds the orbs on their
            // starting ring before the span and at the centre after it.
            float progress = Mathf.Clamp01(time / Mathf.Max(0.1f, combo["dark"] - combo["close"]));
            // Smoothstep, 3p² − 2p³, which is slow at both ends: p = 0.5 gives 0.5, and p = 0.25
            // gives about 0.156.
            float eased = progress * progress * (3f - 2f * progress);
            float radius = Mathf.Lerp(combo["ringRadius"], 0.7f, eased);
            // Orbs start 40 degrees apart, so nine (orbCount) fill the circle; all get the same
            // added turn and so keep their spacing. At time 0.9 for Eclipse, eased is 0.5, giving
            // radius 5.85, an extra turn of 225 degrees and height 1.3 + 3.7 × 0.25 ≈ 2.23.
            float degrees = 40f * i + 360f * combo["turns"] * eased;
            return target + Turned(forward, degrees) * radius + Vector3.up * Mathf.Lerp(1.3f, combo["sunHeight"], progress * progress);
        }

        /// <summary>
        /// Position of the dark or light half. Both start orbitRadius out on opposite sides (0 and
        /// 180 degrees) at halfHeight, spiral through turns × 360, and meet at the target as
        /// progress reaches 1 over merge − meet (1.5 for YinYang).
        /// </summary>
        public static Vector3 YinYangSpot(AllavoCombo combo, Vector3 target, Vector3 forward, bool dark, float time)
        {
            float progress = Mathf.Clamp01(time / Mathf.Max(0.1f, combo["merge"] - combo["meet"]));
            // The radius follows progress to the power 1.6 and the angle progress to the power
            // 1.7, so both start slowly. At time 0.75 (progress 0.5) the radius is about 3.35 and
            // the turn about 277 degrees.
            float radius = Mathf.Lerp(combo["orbitRadius"], 0f, Mathf.Pow(progress, 1.6f));
            float degrees = (dark ? 0f : 180f) + 360f * combo["turns"] * Mathf.Pow(progress, 1.7f);
            // The height is fixed at halfHeight above the target for the whole spiral, and the
            // point is never grounded.
            return target + Turned(forward, degrees) * radius + Vector3.up * combo["halfHeight"];
        }

        /// <summary>
        /// Starting spot for clone k: a line to the right of the target, narutoSide + 1.5 × (k + 1)
        /// out, set standDistance back against forward and grounded. With ShadowSwap's 0.8 and 12,
        /// clone 0 stands 2.3 to the right and clone 3 stands 6.8 to the right, all 12 back.
        /// </summary>
        public static Vector3 SwapCloneStand(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            Vector3 ahead = Allavo.Level(forward, Vector3.forward);
            Vector3 right = Vector3.Cross(Vector3.up, ahead);
            return Allavo.Ground(target + right * (combo["narutoSide"] + 1.5f * (k + 1)) - ahead * combo["standDistance"], 3f, 6f);
        }

        /// <summary>
        /// Strike spot for clone k at strikeRing (2.4). k = 0 goes to 215 degrees and every other k
        /// to 145, mirror images either side of straight back (180).
        /// </summary>
        public static Vector3 SwapCloneSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            return Round(target, forward, combo["strikeRing"], k == 0 ? 215f : 145f);
        }

        /// <summary>
        /// overHeight straight above the target, ungrounded; 9 for ShadowSwap.
        /// </summary>
        public static Vector3 SwapOver(AllavoCombo combo, Vector3 target)
        {
            return target + Vector3.up * combo["overHeight"];
        }

        /// <summary>
        /// A grounded spot behindDistance along the levelled forward, past the target (8 for
        /// ShadowSwap). SilentKillSpot and ExecutionBehind compute the same thing from their own
        /// combo's behindDistance.
        /// </summary>
        public static Vector3 SwapBehind(AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            return Allavo.Ground(target + Allavo.Level(forward, Vector3.forward) * combo["behindDistance"], 3f, 6f);
        }

        /// <summary>
        /// Stand spot for either fighter, moved sideways by narutoSide or sasukeSide and set
        /// standDistance back, then grounded; the flag picks which key is read. For ShadowSwap that
        /// is 0.8 to the right or 1.8 to the left, both 12 back.
        /// </summary>
        public static Vector3 SwapStand(AllavoCombo combo, Vector3 target, Vector3 forward, bool naruto)
        {
            Vector3 ahead = Allavo.Level(forward, Vector3.forward);
            Vector3 right = Vector3.Cross(Vector3.up, ahead);
            return Allavo.Ground(target + right * combo[naruto ? "narutoSide" : "sasukeSide"] - ahead * combo["standDistance"], 3f, 6f);
        }

        /// <summary>
        /// Strike spot for round r on strikeRing (3.2): 45 × r + 20 degrees for the first striker
        /// and 180 more for the second, so each round puts the two strikers opposite each other.
        /// OutOfTime's four rounds give 20, 65, 110 and 155 degrees, and 200, 245, 290 and 335 for
        /// the second striker.
        /// </summary>
        public static Vector3 OutOfTimeSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int r, bool second)
        {
            return Round(target, forward, combo["strikeRing"], 45f * r + 20f + (second ? 180f : 0f));
        }

        /// <summary>
        /// Unit vector to the right of the levelled forward. It is normalized, so TruthOrbPlace's
        /// orbSpread becomes an exact sideways distance.
        /// </summary>
        private static Vector3 RightOf(Vector3 forward)
        {
            return Vector3.Cross(Vector3.up, Allavo.Level(forward, Vector3.forward)).normalized;
        }

        /// <summary>
        /// The prison centre, prisonHeight (1.7) above the target point, ungrounded.
        /// </summary>
        public static Vector3 PrisonCenter(AllavoCombo combo, Vector3 target)
        {
            return target + Vector3.up * combo["prisonHeight"];
        }

        /// <summary>
        /// Rounded and floored at 1: 8 for MistKumite.
        /// </summary>
        public static int MistStrikeCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["strikeCount"]));
        }

        /// <summary>
        /// Strike times are strikes + strikeGap × k: 1.5 to 3.32 for k = 0..7, before drop at 3.55.
        /// </summary>
        public static float MistStrikeTime(AllavoCombo combo, int k)
        {
            return combo["strikes"] + combo["strikeGap"] * k;
        }

        /// <summary>
        /// Strike k on a small grounded ring of strikeRadius (2.6), turned from straight back by 30
        /// + 135 × k degrees: 30, 165, 300, 75, 210, 345, 120 and 255 for k = 0..7. Because 135 × 8
        /// = 1080 = 3 × 360, eight strikes use eight different headings and a ninth would repeat
        /// the first.
        /// </summary>
        public static Vector3 MistStrikeSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            Vector3 direction = Quaternion.AngleAxis(combo["strikeTurn0"] + combo["strikeTurn"] * k, Vector3.up) * -Allavo.Level(forward, Vector3.forward);
            return Allavo.Ground(target + direction * combo["strikeRadius"], 3f, 6f);
        }

        /// <summary>
        /// A point cloudsOver above IceDragonApex's apex. For WaterKirin that is 1 back against
        /// forward and 12 + 13 = 25 above the target, ungrounded.
        /// </summary>
        public static Vector3 WaterKirinClouds(AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            return IceDragonApex(combo, target, forward) + Vector3.up * combo["cloudsOver"];
        }

        /// <summary>
        /// Rounded and floored at 1: 4 for UnquenchedFlames.
        /// </summary>
        public static int FlameBurnCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["burnCount"]));
        }

        /// <summary>
        /// Burn times are burns + burnGap × k: 2.2, 2.5, 2.8 and 3.1 for k = 0..3, before
        /// kagutsuchi and strike at 3.35.
        /// </summary>
        public static float FlameBurnTime(AllavoCombo combo, int k)
        {
            return combo["burns"] + combo["burnGap"] * k;
        }

        /// <summary>
        /// Rounded and floored at 1: 7 stakes for UnquenchedFlames and 6 for KagutsuchiBlade.
        /// </summary>
        public static int KagutsuchiCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["stakeCount"]));
        }

        /// <summary>
        /// Unit direction of stake i: world up leaned outward toward a heading spaced evenly around
        /// the target from 15 degrees, with odd stakes leaning only 0.7 as far. It returns a
        /// direction only, not a position. With 7 stakes and stakeLean 55, stake 0 faces 15 degrees
        /// and leans 55, and stake 1 faces about 66.4 degrees and leans 38.5.
        /// </summary>
        public static Vector3 KagutsuchiWay(AllavoCombo combo, Vector3 forward, int i)
        {
            Vector3 direction = Quaternion.AngleAxis(360f * i / KagutsuchiCount(combo) + 15f, Vector3.up) * Allavo.Level(forward, Vector3.forward);
            // side is horizontal and lies to the right of direction, so turning up about it by a
            // positive angle tips it toward direction, that is, outward.
            Vector3 side = Vector3.Cross(Vector3.up, direction);
            // The rotated up vector is already unit length when direction is; normalized keeps the
            // result a unit vector even if the levelled forward was not.
            return (Quaternion.AngleAxis(combo["stakeLean"] * (i % 2 == 0 ? 1f : 0.7f), side) * Vector3.up).normalized;
        }

        /// <summary>
        /// Same formula as SwapBehind: grounded, behindDistance along forward past the target.
        /// UnquenchedFlames' 3 puts it 3 out.
        /// </summary>
        public static Vector3 SilentKillSpot(AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            return Allavo.Ground(target + Allavo.Level(forward, Vector3.forward) * combo["behindDistance"], 3f, 6f);
        }

        /// <summary>
        /// A point markBack against forward and markHeight up from the target, ungrounded: 4.5 back
        /// and 1.8 up for FlashCleaver.
        /// </summary>
        public static Vector3 FlashMarkPoint(AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            return target - Allavo.Level(forward, Vector3.forward) * combo["markBack"] + Vector3.up * combo["markHeight"];
        }

        /// <summary>
        /// Rounded and floored at 1: 6 for FlashCleaver.
        /// </summary>
        public static int FlashHopCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["hopCount"]));
        }

        /// <summary>
        /// Hop times are hops + hopGap × k: the six hops start from 1.05 to 2.55, before toss at
        /// 2.9.
        /// </summary>
        public static float FlashHopTime(AllavoCombo combo, int k)
        {
            return combo["hops"] + combo["hopGap"] * k;
        }

        /// <summary>
        /// Hop k crosses the target. It starts hopRadius out on a heading of hopTurn0 + hopTurn × k
        /// and ends the same distance out on the opposite side, both at hopHeight, plus 0.6 on odd
        /// hops. For FlashCleaver, hop 0 runs from 60 degrees to 240 and is 13 long; the headings
        /// for k = 0..5 are 60, 210, 0, 150, 300 and 90.
        /// </summary>
        public static void FlashHop(AllavoCombo combo, Vector3 target, Vector3 forward, int k, out Vector3 from, out Vector3 to)
        {
            Vector3 direction = Quaternion.AngleAxis(combo["hopTurn0"] + combo["hopTurn"] * k, Vector3.up) * Allavo.Level(forward, Vector3.forward);
            // Odd hops run 0.6 higher (1.9 instead of 1.3), so consecutive hops pass over the
            // target at different heights.
            Vector3 lift = Vector3.up * (combo["hopHeight"] + (k % 2 == 0 ? 0f : 0.6f));
            from = target + direction * combo["hopRadius"] + lift;
            // from and to differ only in the sign of the radial part, so the midpoint of each hop
            // is the point lift above the target; neither end is grounded.
            to = target - direction * combo["hopRadius"] + lift;
        }

        /// <summary>
        /// catchHeight (9) above the target, ungrounded.
        /// </summary>
        public static Vector3 FlashCatchPoint(AllavoCombo combo, Vector3 target)
        {
            return target + Vector3.up * combo["catchHeight"];
        }

        /// <summary>
        /// The hilt of the falling blade at combo time. The blade reaches bladeLength below the
        /// hilt, the stretch that TruthOrbPlace walks down, so before fall its low end hangs
        /// hangHeight above the target, and after impact it reaches sink below it. For TruthCleaver
        /// the hilt drops from 20.5 to 9.5 above the target between 2.75 and 3.2; at 2.975,
        /// progress 0.5 squares to 0.25 and puts it at 17.75.
        /// </summary>
        public static Vector3 TruthHilt(AllavoCombo combo, Vector3 target, float time)
        {
            Vector3 hanging = target + Vector3.up * (combo["hangHeight"] + combo["bladeLength"]);
            Vector3 sunk = target + Vector3.up * (combo["bladeLength"] - combo["sink"]);
            // Time is the combo's own time, as in MoonAt. The 0.05 floor keeps the divisor
            // positive, and Clamp01 holds the hanging pose before fall and the sunk pose after
            // impact.
            float progress = Mathf.Clamp01((time - combo["fall"]) / Mathf.Max(0.05f, combo["impact"] - combo["fall"]));
            return Vector3.Lerp(hanging, sunk, progress * progress);
        }

        /// <summary>
        /// Orb i placed along the blade as it hangs. TruthHilt at time 0 clamps to the hanging pose
        /// while fall is positive (2.75 for TruthCleaver), so the orbs are laid out on the raised
        /// blade and do not follow its drop.
        /// </summary>
        public static Vector3 TruthOrbPlace(AllavoCombo combo, Vector3 target, Vector3 forward, int i)
        {
            Vector3 hilt = TruthHilt(combo, target, 0f);
            // Nine evenly spaced slots with half a slot at each end: i = 0 is 1/18 of the way down
            // and i = 8 is 17/18. With bladeLength 12, that is 0.67 and 11.33 below the hilt, the
            // same nine as orbCount.
            float along = (i + 0.5f) / orbCount;
            // Even i go orbSpread (0.9) to the right and odd i to the left, zigzagging down the
            // blade.
            Vector3 offset = RightOf(forward) * ((i % 2 == 0 ? 1f : -1f) * combo["orbSpread"]);
            return hilt + Vector3.down * (combo["bladeLength"] * along) + offset;
        }

        /// <summary>
        /// Orb hit times are orbHits + orbGap × i: nine hits from 0.85 to 1.33, before forge at
        /// 1.75.
        /// </summary>
        public static float TruthOrbHit(AllavoCombo combo, int i)
        {
            return combo["orbHits"] + combo["orbGap"] * i;
        }

        /// <summary>
        /// Rounded and floored at 1: 6 for ExecutionSwap.
        /// </summary>
        public static int ExecutionCount(AllavoCombo combo)
        {
            return Mathf.Max(1, Mathf.RoundToInt(combo["swapCount"]));
        }

        /// <summary>
        /// Swap times are swaps + swapGap × k: 0.95 to 2.75 for k = 0..5, before chidori at 3.
        /// </summary>
        public static float ExecutionTime(AllavoCombo combo, int k)
        {
            return combo["swaps"] + combo["swapGap"] * k;
        }

        /// <summary>
        /// Swap spot k on a grounded ring of spotRadius (2.6), turned from forward by spotTurn0 +
        /// spotTurn × k. ExecutionSwap's 200 and 137 give 200, 337, 114, 251, 28 and 165 degrees
        /// for k = 0..5, so each new spot lands far round the ring from the one before.
        /// </summary>
        public static Vector3 ExecutionSpot(AllavoCombo combo, Vector3 target, Vector3 forward, int k)
        {
            Vector3 direction = Quaternion.AngleAxis(combo["spotTurn0"] + combo["spotTurn"] * k, Vector3.up) * Allavo.Level(forward, Vector3.forward);
            return Allavo.Ground(target + direction * combo["spotRadius"], 3f, 6f);
        }

        /// <summary>
        /// Same formula as SwapBehind and SilentKillSpot; ExecutionSwap's behindDistance of 5
        /// grounds a spot 5 along forward past the target.
        /// </summary>
        public static Vector3 ExecutionBehind(AllavoCombo combo, Vector3 target, Vector3 forward)
        {
            return Allavo.Ground(target + Allavo.Level(forward, Vector3.forward) * combo["behindDistance"], 3f, 6f);
        }

        /// <summary>
        /// Pair "NarutoShippudenBody" and "SasukeShippudenBody". It is first in all, so Get(0)
        /// returns it.
        /// </summary>
        private static AllavoCombo RasenganChidoriCombo()
        {
            var combo = new AllavoCombo
            {
                id = RasenganChidori, a = "NarutoShippudenBody", b = "SasukeShippudenBody",
                duration = 4.5f, damageCoefficient = 32f,
            };

            // Timing keys in combo time, running up to duration. charge (1.45), thrust (2.95) and
            // burst (3.9) fall exactly on shots flagged true below, and clash (2.05) falls on the
            // end of a pair.
            combo.numbers["form"]          = 0.05f;
            combo.numbers["charge"]        = 1.45f;
            combo.numbers["clash"]         = 2.05f;
            combo.numbers["thrust"]        = 2.95f;
            combo.numbers["burst"]         = 3.9f;
            // standDistance, standSide and clashDistance are read by no helper in this class.
            combo.numbers["standDistance"] = 7f;
            combo.numbers["standSide"]     = 0.55f;
            combo.numbers["clashDistance"] = 1.6f;

            // Shots come in pairs that share an anchor, flagged true then false, each pair ending
            // a few hundredths before the next begins. The last shot is at 4.5, equal to duration.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.A,      new Vector3(-1.35f, 1.3f, 1.8f), new Vector3(0f, 1f, 0f),     40f, true),
                new AllavoCamera.Shot(0.72f, AllavoCamera.Anchor.A,      new Vector3(-1.2f, 1.25f, 1.6f), new Vector3(0f, 1.05f, 0f),  38f, false),
                new AllavoCamera.Shot(0.75f, AllavoCamera.Anchor.B,      new Vector3(1.35f, 0.6f, 1.7f),  new Vector3(0f, 0.55f, 0f),  40f, true),
                new AllavoCamera.Shot(1.42f, AllavoCamera.Anchor.B,      new Vector3(1.15f, 0.75f, 1.5f), new Vector3(0f, 0.65f, 0f),  38f, false),
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.Mid,    new Vector3(-5.5f, 1.5f, 0.6f),  new Vector3(0f, 1f, 0.6f),   55f, true),
                new AllavoCamera.Shot(2.05f, AllavoCamera.Anchor.Mid,    new Vector3(-5.2f, 1.4f, 0.9f),  new Vector3(0f, 1f, 0.9f),   55f, false),
                new AllavoCamera.Shot(2.08f, AllavoCamera.Anchor.Mid,    new Vector3(3f, 0.8f, 1f),       new Vector3(0f, 1.15f, 0.2f), 50f, true),
                new AllavoCamera.Shot(2.92f, AllavoCamera.Anchor.Mid,    new Vector3(2.7f, 0.85f, 0.8f),  new Vector3(0f, 1.2f, 0.2f), 46f, false),
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.Target, new Vector3(-13f, 8f, -18f),     new Vector3(0f, 2.5f, 0f),   60f, true),
                new AllavoCamera.Shot(3.85f, AllavoCamera.Anchor.Target, new Vector3(-15f, 9.5f, -21f),   new Vector3(0f, 3.5f, 0f),   64f, false),
                new AllavoCamera.Shot(3.9f,  AllavoCamera.Anchor.Target, new Vector3(0f, 1.4f, -6f),      new Vector3(0f, 1.6f, 2f),   62f, true),
                new AllavoCamera.Shot(4.5f,  AllavoCamera.Anchor.Target, new Vector3(0f, 1.6f, -6.6f),    new Vector3(0f, 1.5f, 2f),   60f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSageBody" and "SasukeMangekyouBody", at index 1 in all.
        /// </summary>
        private static AllavoCombo EntonRasenShurikenCombo()
        {
            var combo = new AllavoCombo
            {
                id = EntonRasenShuriken, a = "NarutoSageBody", b = "SasukeMangekyouBody",
                duration = 5f, damageCoefficient = 28f,
            };

            // Seven timing keys from form to explode; eye (1.3), ignite (1.95), throw (2.6), burst
            // (3.1) and explode (4.2) each fall on a shot flagged true.
            combo.numbers["form"]          = 0.05f;
            combo.numbers["eye"]           = 1.3f;
            combo.numbers["ignite"]        = 1.95f;
            combo.numbers["throw"]         = 2.6f;
            combo.numbers["release"]       = 2.8f;
            combo.numbers["burst"]         = 3.1f;
            combo.numbers["explode"]       = 4.2f;
            // sageSide and takaSide have opposite signs. No helper in this class reads them, nor
            // sphereShare or ticks.
            combo.numbers["standDistance"] = 16f;
            combo.numbers["sageSide"]      = -1f;
            combo.numbers["takaSide"]      = 1.6f;
            combo.numbers["takaBack"]      = 0.6f;
            combo.numbers["sphereShare"]   = 0.75f;
            combo.numbers["ticks"]         = 10f;

            // The pair at 1.3 uses the same close-up offsets, anchored to B, as the pairs at 0.5
            // in EclipseCombo and KagutsuchiBladeCombo.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.A,      new Vector3(2.4f, 1.3f, 3f),      new Vector3(0f, 1.9f, 0f),     50f, true),
                new AllavoCamera.Shot(1.25f, AllavoCamera.Anchor.A,      new Vector3(2f, 1.5f, 3.4f),      new Vector3(0f, 2.3f, 0f),     52f, false),
                new AllavoCamera.Shot(1.3f,  AllavoCamera.Anchor.B,      new Vector3(-0.4f, 1.6f, 1.15f),  new Vector3(0.05f, 1.56f, 0f), 30f, true),
                new AllavoCamera.Shot(1.93f, AllavoCamera.Anchor.B,      new Vector3(-0.32f, 1.6f, 0.95f), new Vector3(0.05f, 1.57f, 0f), 28f, false),
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Mid,    new Vector3(-5f, 2.4f, 3.5f),     new Vector3(-0.3f, 2.2f, 0f),  55f, true),
                new AllavoCamera.Shot(2.57f, AllavoCamera.Anchor.Mid,    new Vector3(-4f, 2.5f, 3.6f),     new Vector3(-0.4f, 2.3f, 0f),  48f, false),
                new AllavoCamera.Shot(2.6f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 2.6f, -4.5f),   new Vector3(0f, 2f, 10f),      58f, true),
                new AllavoCamera.Shot(3.05f, AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 3.2f, -5.5f),   new Vector3(0f, 1.5f, 14f),    60f, false),
                new AllavoCamera.Shot(3.1f,  AllavoCamera.Anchor.Target, new Vector3(-17f, 8f, -15f),      new Vector3(0f, 3f, 0f),       62f, true),
                new AllavoCamera.Shot(4.15f, AllavoCamera.Anchor.Target, new Vector3(-19f, 9f, -17f),      new Vector3(0f, 3.5f, 0f),     64f, false),
                new AllavoCamera.Shot(4.2f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -21f),        new Vector3(0f, 3f, 0f),       64f, true),
                new AllavoCamera.Shot(5f,    AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -23f),      new Vector3(0f, 3f, 0f),       62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "SasukeRinneganBody"; it sets radius 16 and does not set
        /// damageCoefficient.
        /// </summary>
        static AllavoCombo IndraAshuraCombo()
        {
            var combo = new AllavoCombo
            {
                id = IndraAshura, a = "NarutoSixPathsBody", b = "SasukeRinneganBody",
                duration = 5f, radius = 16f,
            };

            // Timings run from call at 0.05 to burst at 4; rise and charge fall inside other shot
            // pairs, while loose, impact and burst each fall on a shot flagged true.
            combo.numbers["call"]           = 0.05f;
            combo.numbers["rise"]           = 0.3f;
            combo.numbers["charge"]         = 1.3f;
            combo.numbers["loose"]          = 2.2f;
            combo.numbers["impact"]         = 2.65f;
            combo.numbers["burst"]          = 4f;
            combo.numbers["standDistance"]  = 22f;
            combo.numbers["standSide"]      = 1.6f;
            // The giant, damage and grind keys are read by no helper in this class.
            combo.numbers["giantBack"]      = 8f;
            combo.numbers["giantSide"]      = 9.5f;
            combo.numbers["giantScale"]     = 1.7f;
            combo.numbers["arrowDamage"]    = 6f;
            combo.numbers["shurikenDamage"] = 2f;
            combo.numbers["grindDamage"]    = 0.4f;
            combo.numbers["grindInterval"]  = 0.25f;
            combo.numbers["shurikenRadius"] = 10f;

            // Seven pairs. The pair from 0.7 sets tilt on both of its shots, as does every tilted
            // pair in this file.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,   AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.2f, 5f),     new Vector3(0f, 1.4f, 0f), 45f, true),
                new AllavoCamera.Shot(0.65f,AllavoCamera.Anchor.Mid,    new Vector3(0f, 1f, 4.2f),     new Vector3(0f, 1.5f, 0f), 45f, false),
                new AllavoCamera.Shot(0.7f,  AllavoCamera.Anchor.Mid,    new Vector3(3.5f, 1.3f, 13.5f),  new Vector3(0f, 6.5f, -8f), 70f, true){ tilt = true },
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.Mid,    new Vector3(3f, 1.2f, 11.5f),  new Vector3(0f, 7.5f, -8f), 70f, false){ tilt = true },
                new AllavoCamera.Shot(1.5f, AllavoCamera.Anchor.Mid,    new Vector3(-2f, 13f, 20f),     new Vector3(-2f, 9.5f, -8f), 58f, true),
                new AllavoCamera.Shot(2.18f,AllavoCamera.Anchor.Mid,    new Vector3(2f, 12.5f, 17.5f),   new Vector3(0f, 9.5f, -8f), 55f, false),
                new AllavoCamera.Shot(2.2f,  AllavoCamera.Anchor.Target, new Vector3(0f, 1.8f, -3f),     new Vector3(0f, 8f, -30f), 60f, true),
                new AllavoCamera.Shot(2.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 1.6f, -1.8f),   new Vector3(0f, 7f, -30f),  56f, false),
                new AllavoCamera.Shot(2.65f, AllavoCamera.Anchor.Target, new Vector3(-17f, 10f, -11f),     new Vector3(0f, 3f, 0f), 62f, true),
                new AllavoCamera.Shot(3.2f,  AllavoCamera.Anchor.Target, new Vector3(-15f, 8.5f, -7f),     new Vector3(0f, 2.5f, 0f), 60f, false),
                new AllavoCamera.Shot(3.22f,AllavoCamera.Anchor.Target, new Vector3(14f, 3.5f, -9f),      new Vector3(0f, 2.5f, 0f), 60f, true),
                new AllavoCamera.Shot(3.97f,AllavoCamera.Anchor.Target, new Vector3(16f, 5f, -5f),          new Vector3(0f, 3f, 0f), 64f, false),
                new AllavoCamera.Shot(4f, AllavoCamera.Anchor.Mid, new Vector3(0f, 15f, -27f), new Vector3(0f, 3f, 20f), 62f, true),
                new AllavoCamera.Shot(5f, AllavoCamera.Anchor.Mid, new Vector3(0f, 17f, -30f), new Vector3(0f, 3f, 20f), 62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "NarutoShippudenBody"; NineCloneSpot, NineShurikenSpot,
        /// NineStrikeSpot and NineDiveStart all read this combo's keys.
        /// </summary>
        static AllavoCombo NineBeastsCombo()
        {
            var combo = new AllavoCombo
            {
                id = NineBeasts, a = "NarutoSixPathsBody", b = "NarutoShippudenBody",
                duration = 5f, radius = 14f,
            };

            combo.numbers["seal"]          = 0.05f;
            combo.numbers["clones"]        = 0.3f;
            combo.numbers["nine"]          = 0.9f;
            combo.numbers["leap"]          = 1.7f;
            combo.numbers["grab"]          = 2.15f;
            // strikes and strikeInterval feed NineDiveStart for the eight ring divers: 2.35 + 0.17
            // × i, up to 3.54.
            combo.numbers["strikes"]       = 2.35f;
            combo.numbers["strikeInterval"]= 0.17f;

            // dive is subtracted from impact for the centre diver: 4 − 0.26 = 3.74.
            combo.numbers["dive"]          = 0.26f;
            combo.numbers["impact"]        = 4f;
            combo.numbers["standDistance"] = 12f;
            combo.numbers["standSide"]     = 1.3f;

            // Clones stand 8 out, shurikens float 5.5 out at height 8 (9.5 for the centre one),
            // and divers land 3 out. hoverHeight and the damage keys are read by no helper here.
            combo.numbers["ringRadius"]    = 8f;
            combo.numbers["shurikenRing"]  = 5.5f;
            combo.numbers["ringHeight"]    = 8f;
            combo.numbers["hoverHeight"]   = 12.5f;
            combo.numbers["strikeRing"]    = 3f;
            combo.numbers["cloneDamage"]   = 1.5f;
            combo.numbers["shurikenDamage"]= 0.9f;
            combo.numbers["strikeRadius"]  = 6.5f;

            // The shot pair at 2.35 starts exactly when the first ring dive does, and the one at 4
            // starts on impact.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.3f, 4.6f),    new Vector3(0f, 1.3f, 0f), 50f, true),
                new AllavoCamera.Shot(0.28f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.3f, 4.2f),    new Vector3(0f, 1.3f, 0f), 50f, false),
                new AllavoCamera.Shot(0.3f, AllavoCamera.Anchor.Target, new Vector3(0f, 10f, -19f),   new Vector3(0f, 1f, 0f), 60f, true),
                new AllavoCamera.Shot(0.88f, AllavoCamera.Anchor.Target, new Vector3(0f, 9.5f, -18f),   new Vector3(0f, 1f, 0f), 60f, false),
                new AllavoCamera.Shot(0.9f,  AllavoCamera.Anchor.Target, new Vector3(-3f, 1f, -10f),     new Vector3(0f, 9f, 0f), 64f, true){ tilt = true },
                new AllavoCamera.Shot(1.65f, AllavoCamera.Anchor.Target, new Vector3(-3.5f, 1f, -11f),    new Vector3(0f, 9.5f, 0f), 64f, false){ tilt = true },
                new AllavoCamera.Shot(1.7f,  AllavoCamera.Anchor.Target, new Vector3(-18f, 4f, -8f),       new Vector3(0f, 5f, 0f), 60f, true),
                new AllavoCamera.Shot(2.32f, AllavoCamera.Anchor.Target, new Vector3(-19f, 5f, -9f),       new Vector3(0f, 6f, 0f), 60f, false),
                new AllavoCamera.Shot(2.35f, AllavoCamera.Anchor.Target, new Vector3(7.5f, 1.4f, -6.5f),  new Vector3(0f, 2.5f, 0f), 66f, true),
                new AllavoCamera.Shot(3.1f,  AllavoCamera.Anchor.Target, new Vector3(8.5f, 1.8f, -7.5f),  new Vector3(0f, 2.5f, 0f), 66f, false),
                new AllavoCamera.Shot(3.12f, AllavoCamera.Anchor.Target, new Vector3(0f, 18f, -9f),       new Vector3(0f, 0f, 0f), 62f, true),
                new AllavoCamera.Shot(3.97f, AllavoCamera.Anchor.Target, new Vector3(-3f, 18.5f, -8f),     new Vector3(0f, 0f, 0f), 62f, false),
                new AllavoCamera.Shot(4f,    AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -16f),     new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(5f,    AllavoCamera.Anchor.Target, new Vector3(-16.5f, 8f, -17.5f), new Vector3(0f, 2f, 0f), 62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "NarutoSageBody"; handSpread, read by KumiteHandSpot, is
        /// its only key that a helper in this class uses.
        /// </summary>
        static AllavoCombo KuramaKumiteCombo()
        {
            var combo = new AllavoCombo
            {
                id = KuramaKumite, a = "NarutoSixPathsBody", b = "NarutoSageBody",
                duration = 4.7f, radius = 14f,
            };

            combo.numbers["gather"]     = 0.05f;
            combo.numbers["arms"]       = 0.7f;
            // Three blows 0.6 apart (1.15, 1.75, 2.35), then hammer and slam. blow1, blow3, hammer
            // and slam each fall on a shot flagged true.
            combo.numbers["blow1"]      = 1.15f;
            combo.numbers["blow2"]      = 1.75f;
            combo.numbers["blow3"]      = 2.35f;
            combo.numbers["hammer"]     = 3.05f;
            combo.numbers["slam"]       = 3.45f;
            combo.numbers["landDelay"]  = 0.16f;
            combo.numbers["sageStand"]  = 3.2f;
            combo.numbers["sageSide"]   = 0.5f;
            combo.numbers["sixBack"]    = 12f;
            combo.numbers["sixSide"]    = -0.8f;
            combo.numbers["hover"]      = 5f;
            // handSpread 3.2 puts hands 0 and 1 6.4 apart and hand 2 3.2 ahead of the target.
            combo.numbers["handSpread"] = 3.2f;
            combo.numbers["handSize"]   = 7f;
            combo.numbers["raise"]      = 7f;
            combo.numbers["blowDamage"] = 3f;
            combo.numbers["blowRadius"] = 7f;
            combo.numbers["handDamage"] = 3f;
            combo.numbers["handRadius"] = 8f;

            // The opening pair is anchored to B and tilted; the two pairs anchored to A at 0.7 use
            // negative y offsets.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.B,  new Vector3(4.2f, 1.1f, 1f),  new Vector3(-1.2f, 3f, -4f), 58f, true) { tilt = true },
                new AllavoCamera.Shot(0.67f, AllavoCamera.Anchor.B,   new Vector3(3.8f, 1.1f, 0.6f), new Vector3(-1.2f, 3.4f, -4f), 58f, false) { tilt = true },
                new AllavoCamera.Shot(0.7f,  AllavoCamera.Anchor.A,   new Vector3(3f, -1.5f, 6.5f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(1.12f, AllavoCamera.Anchor.A,  new Vector3(2.6f, -1.2f, 6f),  new Vector3(0f, 2.2f, 0f), 62f, false),
                new AllavoCamera.Shot(1.15f, AllavoCamera.Anchor.Target, new Vector3(-15f, 4.5f, -8f), new Vector3(0f, 3f, -4.5f), 62f, true),
                new AllavoCamera.Shot(2.32f, AllavoCamera.Anchor.Target, new Vector3(-16f, 5f, -7f), new Vector3(0f, 3f, -4.5f), 62f, false),
                new AllavoCamera.Shot(2.35f, AllavoCamera.Anchor.A,   new Vector3(1.8f, 2.6f, -5f), new Vector3(0f, -5f, 12f), 62f, true),
                new AllavoCamera.Shot(3.02f, AllavoCamera.Anchor.A,  new Vector3(1.8f, 3.2f, -6f), new Vector3(0f, -5f, 12f), 62f, false),
                new AllavoCamera.Shot(3.05f, AllavoCamera.Anchor.B,   new Vector3(5.5f, 0.8f, -2f), new Vector3(-0.5f, 6.5f, 3.2f), 66f, true) { tilt = true },
                new AllavoCamera.Shot(3.42f, AllavoCamera.Anchor.B,  new Vector3(5.8f, 0.8f, -2.5f), new Vector3(-0.5f, 3f, 3.2f), 66f, false) { tilt = true },
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -16f), new Vector3(0f, 2f, 0f), 62f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(-16.5f, 8f, -17.5f), new Vector3(0f, 2f, 0f), 62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "SasukeShippudenBody"; its vortex, wind, fire and whirl
        /// keys are read by no helper in this class.
        /// </summary>
        static AllavoCombo WindAndFireCombo()
        {
            var combo = new AllavoCombo
            {
                id = WindAndFire, a = "NarutoSixPathsBody", b = "SasukeShippudenBody",
                duration = 5f, radius = 14f,
            };

            // release, vortex, katon, breath, ignite and burst each fall on a shot flagged true;
            // throw at 0.15 falls inside the opening pair.
            combo.numbers["throw"]         = 0.15f;
            combo.numbers["release"]       = 0.4f;
            combo.numbers["vortex"]        = 0.75f;
            combo.numbers["katon"]         = 1.15f;
            combo.numbers["breath"]        = 1.6f;
            combo.numbers["ignite"]        = 1.9f;
            combo.numbers["burst"]         = 3.9f;
            combo.numbers["standDistance"] = 15f;
            combo.numbers["standSide"]     = 1.4f;
            combo.numbers["vortexRadius"]  = 8f;
            combo.numbers["vortexHeight"]  = 1.6f;
            // windTicks and fireTicks are whole numbers stored as floats, like every value in
            // numbers. The count-reading helpers in this class round such values with RoundToInt.
            combo.numbers["windTicks"]     = 4f;
            combo.numbers["windDamage"]    = 0.9f;
            combo.numbers["fireTicks"]     = 7f;
            combo.numbers["fireDamage"]    = 0.9f;
            combo.numbers["whirlHeight"]   = 15f;

            // Eight pairs; the pair from 1.9 to 2.9 is the only tilted one.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.4f),     new Vector3(0f, 1.3f, 0f),  50f, true),
                new AllavoCamera.Shot(0.38f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4f),       new Vector3(0f, 1.3f, 0f),  50f, false),
                new AllavoCamera.Shot(0.4f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 2.6f, -4.5f),  new Vector3(0f, 2f, 10f),   58f, true),
                new AllavoCamera.Shot(0.73f, AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 3f, -5.2f),    new Vector3(0f, 1.6f, 12f), 58f, false),
                new AllavoCamera.Shot(0.75f, AllavoCamera.Anchor.Target, new Vector3(-9f, 3f, -9f),       new Vector3(0f, 2f, 0f),    58f, true),
                new AllavoCamera.Shot(1.12f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 3.3f, -9.5f), new Vector3(0f, 2f, 0f),    58f, false),
                new AllavoCamera.Shot(1.15f, AllavoCamera.Anchor.B,      new Vector3(-1.6f, 1.5f, 2.4f),  new Vector3(0f, 1.45f, 0f), 42f, true),
                new AllavoCamera.Shot(1.58f, AllavoCamera.Anchor.B,      new Vector3(-1.4f, 1.5f, 2.2f),  new Vector3(0f, 1.45f, 0f), 42f, false),
                new AllavoCamera.Shot(1.6f,  AllavoCamera.Anchor.Mid,    new Vector3(0.8f, 2.4f, -4f),    new Vector3(0f, 2f, 12f),   58f, true),
                new AllavoCamera.Shot(1.88f, AllavoCamera.Anchor.Mid,    new Vector3(0.8f, 2.6f, -4.4f),  new Vector3(0f, 2.5f, 12f), 58f, false),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.Target, new Vector3(-7f, 1.2f, -10f),    new Vector3(0f, 6f, 0f),    64f, true){ tilt = true },
                new AllavoCamera.Shot(2.9f,  AllavoCamera.Anchor.Target, new Vector3(-8f, 1.2f, -11f),    new Vector3(0f, 8f, 0f),    64f, false){ tilt = true },
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.Target, new Vector3(-18f, 10f, -18f),    new Vector3(0f, 5f, 0f),    62f, true),
                new AllavoCamera.Shot(3.88f, AllavoCamera.Anchor.Target, new Vector3(-19f, 11f, -19f),    new Vector3(0f, 5.5f, 0f),  62f, false),
                new AllavoCamera.Shot(3.9f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -20f),       new Vector3(0f, 4f, 0f),    64f, true),
                new AllavoCamera.Shot(5f,    AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -22f),     new Vector3(0f, 4f, 0f),    64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "SasukeMangekyouBody"; EclipseOrb reads close, dark,
        /// ringRadius, turns and sunHeight.
        /// </summary>
        static AllavoCombo EclipseCombo()
        {
            var combo = new AllavoCombo
            {
                id = Eclipse, a = "NarutoSixPathsBody", b = "SasukeMangekyouBody",
                duration = 5f, radius = 15f,
            };

            combo.numbers["rise"]          = 0.05f;
            combo.numbers["eye"]           = 0.5f;
            combo.numbers["orbs"]          = 0.9f;
            combo.numbers["ignite"]        = 1.5f;
            // close (1.8) and dark (3.6) bound the orb spiral, so EclipseOrb's time runs from 0 to
            // 1.8 across them.
            combo.numbers["close"]         = 1.8f;
            combo.numbers["dark"]          = 3.6f;
            combo.numbers["burst"]         = 4.1f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["standSide"]     = 1.4f;
            combo.numbers["hoverHeight"]   = 9.5f;
            combo.numbers["riseTime"]      = 0.8f;
            // The orbs start 11 out, spiral 1.25 turns inward to 0.7, and climb from 1.3 to
            // sunHeight 5.
            combo.numbers["ringRadius"]    = 11f;
            combo.numbers["turns"]         = 1.25f;
            combo.numbers["sunHeight"]     = 5f;
            combo.numbers["ticks"]         = 6f;
            combo.numbers["tickDamage"]    = 1.8f;

            // Pairs open at eye (0.5), orbs (0.9), ignite (1.5), dark (3.6) and burst (4.1); the
            // pairs at 0.9 and 3.6 are tilted.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.B,   new Vector3(-1.4f, 1.4f, 4.6f),  new Vector3(-1.4f, 1.4f, 0f), 50f, true),
                new AllavoCamera.Shot(0.47f, AllavoCamera.Anchor.B,   new Vector3(-1.4f, 1.6f, 4.2f),  new Vector3(-1.4f, 2.2f, 0f),  50f, false),
                new AllavoCamera.Shot(0.5f,  AllavoCamera.Anchor.B,   new Vector3(-0.4f, 1.6f, 1.15f),  new Vector3(0.05f, 1.56f, 0f), 30f, true),
                new AllavoCamera.Shot(0.88f, AllavoCamera.Anchor.B,   new Vector3(-0.32f, 1.6f, 0.95f), new Vector3(0.05f, 1.57f, 0f), 28f, false),
                new AllavoCamera.Shot(0.9f,  AllavoCamera.Anchor.Target, new Vector3(4f, 1f, -9f),     new Vector3(0f, 8.5f, 0f), 62f, true){ tilt = true },
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.Target, new Vector3(4.5f, 1f, -10f),    new Vector3(0f, 8.5f, 0f), 62f, false){ tilt = true },
                new AllavoCamera.Shot(1.5f, AllavoCamera.Anchor.Target, new Vector3(0f, 21f, -9f),   new Vector3(0f, 0f, 0f), 62f, true),
                new AllavoCamera.Shot(2.57f, AllavoCamera.Anchor.Target, new Vector3(-3f, 20f, -8f), new Vector3(0f, 0f, 0f), 62f, false),
                new AllavoCamera.Shot(2.6f,  AllavoCamera.Anchor.Target, new Vector3(-14f, 2.2f, -8f),      new Vector3(0f, 3.5f, 0f), 60f, true),
                new AllavoCamera.Shot(3.57f, AllavoCamera.Anchor.Target, new Vector3(-12f, 2.4f, -7f),    new Vector3(0f, 4.5f, 0f), 60f, false),
                new AllavoCamera.Shot(3.6f,  AllavoCamera.Anchor.Target, new Vector3(3f, 1.6f, -9.5f),  new Vector3(0f, 6f, 0f), 56f, true){ tilt = true },
                new AllavoCamera.Shot(4.07f, AllavoCamera.Anchor.Target, new Vector3(3.3f, 1.6f, -10.5f),  new Vector3(0f, 6f, 0f), 56f, false){ tilt = true },
                new AllavoCamera.Shot(4.1f,  AllavoCamera.Anchor.Target, new Vector3(-16f, 8f, -17f),  new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(5f,   AllavoCamera.Anchor.Target, new Vector3(-17.5f, 9f, -18.5f), new Vector3(0f, 3f, 0f), 64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "MinatoBody"; YinYangSpot reads meet, merge, orbitRadius,
        /// turns and halfHeight.
        /// </summary>
        static AllavoCombo YinYangCombo()
        {
            var combo = new AllavoCombo
            {
                id = YinYang, a = "NarutoSixPathsBody", b = "MinatoBody",
                duration = 4.9f, radius = 14f,
            };

            combo.numbers["form"]         = 0.05f;
            combo.numbers["kunai"]        = 0.1f;
            combo.numbers["yin"]          = 0.6f;
            combo.numbers["vanish"]       = 1.5f;
            // appear and throw share the time 1.62. numbers is read by key, so equal times are
            // allowed and the listing order carries no meaning.
            combo.numbers["appear"]       = 1.62f;
            combo.numbers["throw"]        = 1.62f;
            // meet (2.05) and merge (3.55) bound the spiral that YinYangSpot draws, a span of 1.5.
            combo.numbers["meet"]         = 2.05f;
            combo.numbers["cuts"]         = 2.3f;
            combo.numbers["cutInterval"]  = 0.3f;
            combo.numbers["merge"]        = 3.55f;
            combo.numbers["burst"]        = 3.85f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["sixSide"]       = 0.9f;
            combo.numbers["minatoSide"]   = -1.9f;
            combo.numbers["halfLift"]     = 3.2f;
            combo.numbers["halfSide"]     = 1.9f;
            combo.numbers["yinLift"]      = 1.7f;
            combo.numbers["diveHeight"]   = 11f;
            combo.numbers["kunaiCount"]   = 3f;
            combo.numbers["kunaiRing"]    = 5.5f;
            combo.numbers["kunaiFlight"]  = 0.35f;
            combo.numbers["cutCount"]     = 4f;
            combo.numbers["cutDamage"]    = 1.5f;
            combo.numbers["cutRadius"]    = 7f;
            combo.numbers["diveDamage"]   = 3f;
            // orbitRadius 5 with 2.5 turns: each half starts 5 out and circles two and a half
            // times before meeting at the centre, 1.8 up.
            combo.numbers["orbitRadius"]  = 5f;
            combo.numbers["turns"]        = 2.5f;
            combo.numbers["halfHeight"]   = 1.8f;
            combo.numbers["ticks"]        = 7f;
            combo.numbers["tickDamage"]   = 0.9f;
            combo.numbers["tickRadius"]   = 8f;

            // The pair from 2.05 to 3.52 covers the spiral, opening at meet and ending just before
            // merge.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0.3f, 1.6f, 5.8f),    new Vector3(0.6f, 2.2f, 0f), 56f, true),
                new AllavoCamera.Shot(0.57f, AllavoCamera.Anchor.Mid,    new Vector3(0.3f, 1.6f, 5.2f),    new Vector3(0.6f, 2.3f, 0f), 56f, false),
                new AllavoCamera.Shot(0.6f,  AllavoCamera.Anchor.B,      new Vector3(-1.7f, 1.4f, 3.2f),   new Vector3(0f, 2f, 0f),     50f, true),
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.B,      new Vector3(-1.5f, 1.5f, 2.8f),   new Vector3(0f, 2.2f, 0f),   50f, false),
                new AllavoCamera.Shot(1.5f,  AllavoCamera.Anchor.Target, new Vector3(-7f, 1.2f, -9f),      new Vector3(0f, 6f, 0f),     64f, true){ tilt = true },
                new AllavoCamera.Shot(2.03f, AllavoCamera.Anchor.Target, new Vector3(-7.5f, 1.2f, -9.5f),  new Vector3(0f, 2.5f, 0f),   64f, false){ tilt = true },
                new AllavoCamera.Shot(2.05f, AllavoCamera.Anchor.Target, new Vector3(0f, 15f, -6.5f),      new Vector3(0f, 0.5f, 0f),   60f, true),
                new AllavoCamera.Shot(3.52f, AllavoCamera.Anchor.Target, new Vector3(0f, 12f, -5f),        new Vector3(0f, 0.5f, 0f),   60f, false),
                new AllavoCamera.Shot(3.55f, AllavoCamera.Anchor.Target, new Vector3(4f, 1.2f, -6.5f),     new Vector3(0f, 2f, 0f),     58f, true),
                new AllavoCamera.Shot(3.83f, AllavoCamera.Anchor.Target, new Vector3(4.2f, 1.2f, -7f),     new Vector3(0f, 2f, 0f),     58f, false),
                new AllavoCamera.Shot(3.85f, AllavoCamera.Anchor.Target, new Vector3(-14f, 7f, -15f),      new Vector3(0f, 2f, 0f),     62f, true),
                new AllavoCamera.Shot(4.9f,  AllavoCamera.Anchor.Target, new Vector3(-15.5f, 8f, -16.5f),  new Vector3(0f, 2f, 0f),     62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "SasukeShippudenBody"; it defines coreHeight, the key
        /// MoonCore reads.
        /// </summary>
        static AllavoCombo ChibakuKirinCombo()
        {
            var combo = new AllavoCombo
            {
                id = ChibakuKirin, a = "SasukeRinneganBody", b = "SasukeShippudenBody",
                duration = 5f, radius = 16f,
            };

            combo.numbers["cast"]          = 0.1f;
            combo.numbers["kirin"]         = 1f;
            // bolts, boltInterval and boltCount are read by no helper in this class.
            combo.numbers["bolts"]         = 1.6f;
            combo.numbers["boltInterval"]  = 0.3f;
            combo.numbers["strike"]        = 3.3f;
            combo.numbers["burst"]         = 3.75f;
            combo.numbers["standDistance"] = 16f;
            combo.numbers["standSide"]     = 1.4f;

            // coreHeight 11 is the same as IceMoon's, so MoonCore gives both combos the same core,
            // lowered only when world geometry lies within 14 above the point half a unit over the
            // target.
            combo.numbers["coreHeight"]    = 11f;
            combo.numbers["fieldRadius"]   = 15f;
            combo.numbers["boltCount"]     = 5f;
            combo.numbers["boltDamage"]    = 2f;
            combo.numbers["crushDamage"]   = 5f;

            // kirin (1), strike (3.3) and burst (3.75) open shot pairs, and three of the six pairs
            // set tilt.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.A,      new Vector3(1.5f, 1.5f, 2.8f),      new Vector3(0f, 1.5f, 0f), 44f, true),
                new AllavoCamera.Shot(0.97f, AllavoCamera.Anchor.A,      new Vector3(1.3f, 1.5f, 2.5f),      new Vector3(0f, 1.5f, 0f), 44f, false),
                new AllavoCamera.Shot(1f,    AllavoCamera.Anchor.Target, new Vector3(-8f, 1.5f, -14f),       new Vector3(0f, 9f, 0f),   62f, true){ tilt = true },
                new AllavoCamera.Shot(1.97f, AllavoCamera.Anchor.Target, new Vector3(-9f, 1.5f, -15f),       new Vector3(0f, 10f, 0f),  62f, false){ tilt = true },
                new AllavoCamera.Shot(2f,    AllavoCamera.Anchor.B,      new Vector3(1.7f, 2.2f, 2.2f),      new Vector3(0f, 1.8f, 0f), 44f, true),
                new AllavoCamera.Shot(2.57f, AllavoCamera.Anchor.B,      new Vector3(1.5f, 2.4f, 2f),        new Vector3(0f, 1.8f, 0f), 44f, false),
                new AllavoCamera.Shot(2.6f,  AllavoCamera.Anchor.Target, new Vector3(-24f, 6f, -14f),        new Vector3(0f, 14f, 0f),  64f, true){ tilt = true },
                new AllavoCamera.Shot(3.28f, AllavoCamera.Anchor.Target, new Vector3(-23f, 6f, -13f),        new Vector3(0f, 12f, 0f),  64f, false){ tilt = true },
                new AllavoCamera.Shot(3.3f,  AllavoCamera.Anchor.Target, new Vector3(-11f, 2f, -13f),        new Vector3(0f, 8f, 0f),   64f, true){ tilt = true },
                new AllavoCamera.Shot(3.72f, AllavoCamera.Anchor.Target, new Vector3(-11.5f, 2f, -13.5f),    new Vector3(0f, 3f, 0f),   64f, false){ tilt = true },
                new AllavoCamera.Shot(3.75f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -22f),          new Vector3(0f, 3f, 0f),   64f, true),
                new AllavoCamera.Shot(5f,    AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -24f),        new Vector3(0f, 3f, 0f),   64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "SasukeMangekyouBody"; stakeCount 6 feeds KagutsuchiCount.
        /// </summary>
        static AllavoCombo KagutsuchiBladeCombo()
        {
            var combo = new AllavoCombo
            {
                id = KagutsuchiBlade, a = "SasukeRinneganBody", b = "SasukeMangekyouBody",
                duration = 4.8f, radius = 14f,
            };

            combo.numbers["ribs"]          = 0.1f;
            combo.numbers["eye"]           = 0.5f;
            combo.numbers["ignite"]        = 1.1f;
            // Two slashes 0.7 apart (1.6, 2.3), then stakes at 3; slash1, stakes and burst open
            // shot pairs.
            combo.numbers["slash1"]        = 1.6f;
            combo.numbers["slash2"]        = 2.3f;
            combo.numbers["stakes"]        = 3f;
            combo.numbers["burst"]         = 3.7f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["sasukeSide"]    = -1.3f;
            combo.numbers["takaSide"]      = 1.6f;
            combo.numbers["takaBack"]      = 0.6f;
            combo.numbers["cutDelay"]      = 0.18f;
            combo.numbers["cutDamage"]     = 3f;
            combo.numbers["cutRadius"]     = 9f;
            combo.numbers["flameDamage"]   = 2f;
            // Six stakes, so KagutsuchiWay spaces their headings 60 degrees apart from 15: 15, 75,
            // 135, 195, 255 and 315.
            combo.numbers["stakeCount"]    = 6f;
            combo.numbers["stakeRing"]     = 4.5f;
            combo.numbers["stakeDamage"]   = 1.2f;

            // The pair at 0.5 uses the same close-up offsets as EntonRasenShuriken's pair at 1.3.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.A,      new Vector3(1.8f, 1.1f, 4.4f),    new Vector3(0f, 2f, 0f),       54f, true),
                new AllavoCamera.Shot(0.47f, AllavoCamera.Anchor.A,      new Vector3(1.6f, 1.1f, 4f),      new Vector3(0f, 2.2f, 0f),     54f, false),
                new AllavoCamera.Shot(0.5f,  AllavoCamera.Anchor.B,      new Vector3(-0.4f, 1.6f, 1.15f),  new Vector3(0.05f, 1.56f, 0f), 30f, true),
                new AllavoCamera.Shot(1.07f, AllavoCamera.Anchor.B,      new Vector3(-0.32f, 1.6f, 0.95f), new Vector3(0.05f, 1.57f, 0f), 28f, false),
                new AllavoCamera.Shot(1.1f,  AllavoCamera.Anchor.Mid,    new Vector3(-5f, 2.4f, 4.5f),     new Vector3(0f, 3f, 0.5f),     56f, true),
                new AllavoCamera.Shot(1.57f, AllavoCamera.Anchor.Mid,    new Vector3(-4.5f, 2.4f, 4.2f),   new Vector3(0f, 3.2f, 0.5f),   56f, false),
                new AllavoCamera.Shot(1.6f,  AllavoCamera.Anchor.Target, new Vector3(5.5f, 2f, 7.5f),      new Vector3(0f, 2f, -6f),      64f, true),
                new AllavoCamera.Shot(2.97f, AllavoCamera.Anchor.Target, new Vector3(6.5f, 2.4f, 8.5f),    new Vector3(0f, 2f, -6f),      64f, false),
                new AllavoCamera.Shot(3f,    AllavoCamera.Anchor.Target, new Vector3(0f, 13f, -9f),        new Vector3(0f, 0.5f, 0f),     62f, true),
                new AllavoCamera.Shot(3.67f, AllavoCamera.Anchor.Target, new Vector3(-2f, 13.5f, -8.5f),   new Vector3(0f, 0.5f, 0f),     62f, false),
                new AllavoCamera.Shot(3.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 2.6f, -15.5f),    new Vector3(0f, 3f, 0f),       64f, true),
                new AllavoCamera.Shot(4.8f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -17f),        new Vector3(0f, 3f, 0f),       64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "NarutoShippudenBody"; the Swap helpers read its
        /// standDistance, narutoSide, sasukeSide, strikeRing, overHeight and behindDistance.
        /// </summary>
        static AllavoCombo ShadowSwapCombo()
        {
            var combo = new AllavoCombo
            {
                id = ShadowSwap, a = "SasukeRinneganBody", b = "NarutoShippudenBody",
                duration = 4.6f, radius = 13f,
            };

            // run, eye, swap, clash and burst each fall on a shot flagged true.
            combo.numbers["seal"]          = 0.05f;
            combo.numbers["form"]          = 0.45f;
            combo.numbers["run"]           = 0.9f;
            combo.numbers["chidori"]       = 1.1f;
            combo.numbers["eye"]           = 1.55f;
            combo.numbers["swap"]          = 1.95f;
            combo.numbers["clash"]         = 2.4f;
            combo.numbers["burst"]         = 3.5f;
            combo.numbers["standDistance"] = 12f;
            // The sides have opposite signs: SwapStand puts the naruto fighter 0.8 to the right
            // and the other 1.8 to the left, both 12 back, and SwapCloneStand lines the clones up
            // further right, from 2.3.
            combo.numbers["sasukeSide"]    = -1.8f;
            combo.numbers["narutoSide"]    = 0.8f;
            combo.numbers["runTime"]       = 0.35f;
            // strikeRing 2.4 puts the two clone strikes at 215 and 145 degrees; overHeight 9 and
            // behindDistance 8 feed SwapOver and SwapBehind.
            combo.numbers["strikeRing"]    = 2.4f;
            combo.numbers["cloneDamage"]   = 4f;
            combo.numbers["cloneRadius"]   = 6f;
            combo.numbers["overHeight"]    = 9f;
            combo.numbers["behindDistance"] = 8f;
            combo.numbers["ticks"]         = 5f;
            combo.numbers["tickDamage"]    = 1f;
            combo.numbers["tickRadius"]    = 7f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(1.8f, 1.5f, 6.5f),    new Vector3(2f, 1.3f, 0f),       58f, true),
                new AllavoCamera.Shot(0.87f, AllavoCamera.Anchor.Mid,    new Vector3(1.8f, 1.5f, 5.9f),    new Vector3(2f, 1.3f, 0f),       58f, false),
                new AllavoCamera.Shot(0.9f,  AllavoCamera.Anchor.Target, new Vector3(9.5f, 2.2f, -7f),     new Vector3(0f, 2f, -1f),        64f, true),
                new AllavoCamera.Shot(1.52f, AllavoCamera.Anchor.Target, new Vector3(10f, 2.8f, -7.5f),    new Vector3(0f, 3.5f, 0f),       64f, false),
                new AllavoCamera.Shot(1.55f, AllavoCamera.Anchor.A,      new Vector3(-0.45f, 1.5f, 1.2f),  new Vector3(-0.05f, 1.46f, 0f),  30f, true),
                new AllavoCamera.Shot(1.92f, AllavoCamera.Anchor.A,      new Vector3(-0.38f, 1.5f, 1f),    new Vector3(-0.05f, 1.46f, 0f),  28f, false),
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Target, new Vector3(-17f, 5f, -5f),       new Vector3(0f, 3.5f, -3.5f),    66f, true),
                new AllavoCamera.Shot(2.38f, AllavoCamera.Anchor.Target, new Vector3(-15f, 4.5f, -3f),     new Vector3(0f, 2.5f, 0f),       64f, false),
                new AllavoCamera.Shot(2.4f,  AllavoCamera.Anchor.Target, new Vector3(6.5f, 1.4f, -6f),     new Vector3(0f, 1.8f, 0f),       60f, true),
                new AllavoCamera.Shot(3.47f, AllavoCamera.Anchor.Target, new Vector3(7.5f, 1.9f, -7f),     new Vector3(0f, 1.8f, 0f),       60f, false),
                new AllavoCamera.Shot(3.5f,  AllavoCamera.Anchor.Target, new Vector3(-13f, 6f, -14f),      new Vector3(0f, 2f, 0f),         62f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(-14.5f, 7f, -15.5f),  new Vector3(0f, 2f, 0f),         62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "NarutoSageBody"; its keys, such as skyHeight,
        /// sphereHeight, sphereShare and ticks, are read by no helper in this class.
        /// </summary>
        private static AllavoCombo SwapShurikenCombo()
        {
            var combo = new AllavoCombo
            {
                id = SwapShuriken, a = "SasukeRinneganBody", b = "NarutoSageBody",
                duration = 5f, radius = 14f,
            };

            combo.numbers["form"]          = 0.05f;
            combo.numbers["ribs"]          = 0.1f;
            // throw (1.5), eye (2.1), swap (2.4), dive (3.3) and explode (3.75) each open a shot
            // pair, and the pairs at 1.5, 2.4 and 3.3 are tilted.
            combo.numbers["throw"]         = 1.5f;
            combo.numbers["release"]       = 1.7f;
            combo.numbers["eye"]           = 2.1f;
            combo.numbers["swap"]          = 2.4f;
            combo.numbers["dive"]          = 3.3f;
            combo.numbers["explode"]       = 3.75f;
            combo.numbers["standDistance"] = 16f;
            combo.numbers["skyHeight"]     = 17f;
            combo.numbers["sphereHeight"]  = 1.5f;
            combo.numbers["sphereShare"]   = 0.7f;
            combo.numbers["ticks"]         = 7f;
            combo.numbers["tickDamage"]    = 1.8f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Target, new Vector3(2.8f, 1.3f, -5.5f), new Vector3(0f, 1.7f, 0f), 54f, true),
                new AllavoCamera.Shot(0.62f, AllavoCamera.Anchor.Target, new Vector3(2.5f, 1.3f, -5f),   new Vector3(0f, 1.8f, 0f), 54f, false),
                new AllavoCamera.Shot(0.65f, AllavoCamera.Anchor.B,      new Vector3(2.4f, 1.3f, 3f),    new Vector3(0f, 1.9f, 0f), 50f, true),
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.B,      new Vector3(2f, 1.5f, 3.4f),    new Vector3(0f, 2.3f, 0f), 52f, false),
                new AllavoCamera.Shot(1.5f,  AllavoCamera.Anchor.B,      new Vector3(0.9f, 1.6f, -4.5f), new Vector3(0f, 6f, 9f),   60f, true){ tilt = true },
                new AllavoCamera.Shot(2.07f, AllavoCamera.Anchor.B,      new Vector3(0.9f, 1.6f, -5f),   new Vector3(0f, 9f, 9f),   60f, false){ tilt = true },
                new AllavoCamera.Shot(2.1f,  AllavoCamera.Anchor.Target, new Vector3(0.8f, 6f, -3.6f),   new Vector3(0f, 1.4f, 0f), 44f, true),
                new AllavoCamera.Shot(2.38f, AllavoCamera.Anchor.Target, new Vector3(0.7f, 5.4f, -3.2f), new Vector3(0f, 1.4f, 0f), 42f, false),
                new AllavoCamera.Shot(2.4f,  AllavoCamera.Anchor.Target, new Vector3(-10f, 1.5f, -12f),  new Vector3(0f, 8f, 0f),   68f, true){ tilt = true },
                new AllavoCamera.Shot(3.28f, AllavoCamera.Anchor.Target, new Vector3(-11f, 1.5f, -13f),  new Vector3(0f, 8.5f, 0f), 68f, false){ tilt = true },
                new AllavoCamera.Shot(3.3f,  AllavoCamera.Anchor.Target, new Vector3(-5f, 1f, -7f),      new Vector3(0f, 10f, 0f),  62f, true){ tilt = true },
                new AllavoCamera.Shot(3.72f, AllavoCamera.Anchor.Target, new Vector3(-5.5f, 1f, -7.5f),  new Vector3(0f, 3f, 0f),   62f, false){ tilt = true },
                new AllavoCamera.Shot(3.75f, AllavoCamera.Anchor.Target, new Vector3(0f, 3f, -21f),      new Vector3(0f, 3f, 0f),   64f, true),
                new AllavoCamera.Shot(5f,    AllavoCamera.Anchor.Target, new Vector3(0f, 3.6f, -23f),    new Vector3(0f, 3f, 0f),   64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "MinatoBody"; OutOfTimeSpot reads its strikeRing of 3.2.
        /// </summary>
        private static AllavoCombo OutOfTimeCombo()
        {
            var combo = new AllavoCombo
            {
                id = OutOfTime, a = "SasukeRinneganBody", b = "MinatoBody",
                duration = 4.8f, radius = 13f,
            };

            combo.numbers["kunai"]         = 0.1f;
            combo.numbers["flash"]         = 0.6f;
            combo.numbers["flashInterval"] = 0.3f;
            // rounds 4 is a count stored as a float; OutOfTimeSpot takes r directly, and r = 0..3
            // give four distinct pairs of opposite headings.
            combo.numbers["rounds"]        = 4f;
            combo.numbers["away"]          = 1.9f;
            combo.numbers["echoes"]        = 2.5f;
            combo.numbers["echoInterval"]  = 0.11f;
            combo.numbers["burst"]         = 3.7f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["standSide"]     = 1.2f;
            combo.numbers["kunaiFlight"]   = 0.3f;
            combo.numbers["strikeRing"]    = 3.2f;
            combo.numbers["echoDamage"]    = 2.25f;
            combo.numbers["echoRadius"]    = 6f;

            // Pairs open at flash (0.6), away (1.9) and burst (3.7).
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.4f),      new Vector3(0f, 1.3f, 0f), 50f, true),
                new AllavoCamera.Shot(0.57f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4f),        new Vector3(0f, 1.3f, 0f), 50f, false),
                new AllavoCamera.Shot(0.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 9f, -7f),         new Vector3(0f, 0.8f, 0f), 60f, true),
                new AllavoCamera.Shot(1.87f, AllavoCamera.Anchor.Target, new Vector3(-3f, 9.5f, -6f),      new Vector3(0f, 0.8f, 0f), 60f, false),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.Target, new Vector3(0f, 1.3f, -15.5f),    new Vector3(0f, 1.6f, 0f), 46f, true),
                new AllavoCamera.Shot(3.37f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.2f, -14f),      new Vector3(0f, 1.8f, 0f), 46f, false),
                new AllavoCamera.Shot(3.4f,  AllavoCamera.Anchor.Target, new Vector3(4.5f, 1.2f, -6.5f),   new Vector3(0f, 1.5f, 0f), 60f, true),
                new AllavoCamera.Shot(3.68f, AllavoCamera.Anchor.Target, new Vector3(4.8f, 1.2f, -7f),     new Vector3(0f, 1.5f, 0f), 60f, false),
                new AllavoCamera.Shot(3.7f,  AllavoCamera.Anchor.Target, new Vector3(-13f, 6f, -14f),      new Vector3(0f, 2f, 0f),   62f, true),
                new AllavoCamera.Shot(4.8f,  AllavoCamera.Anchor.Target, new Vector3(-14.5f, 7f, -15.5f),  new Vector3(0f, 2f, 0f),   62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoShippudenBody" and "NarutoSageBody"; fanArc and fanRadius feed
        /// TarenganCloneSpot, and its timing keys are read by no helper here.
        /// </summary>
        private static AllavoCombo RasenTarenganCombo()
        {
            var combo = new AllavoCombo
            {
                id = RasenTarengan, a = "NarutoShippudenBody", b = "NarutoSageBody",
                duration = 5f,
            };

            combo.numbers["seal"]          = 0.05f;
            combo.numbers["clones"]        = 0.3f;
            combo.numbers["sage"]          = 1.1f;
            combo.numbers["form"]          = 1.5f;
            combo.numbers["waves"]         = 1.9f;
            combo.numbers["waveInterval"]  = 0.25f;
            combo.numbers["leap"]          = 2.5f;
            combo.numbers["apex"]          = 3.2f;
            combo.numbers["dive"]          = 3.55f;
            combo.numbers["impact"]        = 3.9f;
            combo.numbers["standDistance"] = 9f;
            combo.numbers["standSide"]     = 1.3f;
            // A 150-degree fan 6 out from the target on the side opposite forward: the eight
            // clones of tarenganClones, from +75 to −75 degrees.
            combo.numbers["fanRadius"]     = 6f;
            combo.numbers["fanArc"]        = 150f;
            combo.numbers["cloneCharge"]   = 0.3f;
            combo.numbers["apexHeight"]    = 8f;
            combo.numbers["cloneDamage"]   = 2.25f;
            combo.numbers["cloneRadius"]   = 6f;

            // Pairs open at form (1.5), waves (1.9), leap (2.5) and apex (3.2); the last shot is
            // at 4.4, before the duration of 5.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1f, 4.6f),       new Vector3(0f, 1.3f, 0f),    50f, true),
                new AllavoCamera.Shot(0.28f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.1f, 4.1f),     new Vector3(0f, 1.3f, 0f),    50f, false),
                new AllavoCamera.Shot(0.32f, AllavoCamera.Anchor.Target, new Vector3(0f, 9f, -17f),       new Vector3(0f, 1f, -1f),     60f, true),
                new AllavoCamera.Shot(1.05f, AllavoCamera.Anchor.Target, new Vector3(0f, 8.5f, -16f),     new Vector3(0f, 1f, -1f),     60f, false),
                new AllavoCamera.Shot(1.08f, AllavoCamera.Anchor.B,      new Vector3(-1f, 1.65f, 2.2f),   new Vector3(0f, 1.55f, 0f),   38f, true),
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.B,      new Vector3(-0.9f, 1.6f, 2f),    new Vector3(0f, 1.55f, 0f),   36f, false),
                new AllavoCamera.Shot(1.5f,  AllavoCamera.Anchor.Target, new Vector3(-11f, 2.5f, -4f),    new Vector3(0f, 1.2f, -1f),   55f, true),
                new AllavoCamera.Shot(1.88f, AllavoCamera.Anchor.Target, new Vector3(-10.5f, 2.4f, -3f),  new Vector3(0f, 1.2f, -1f),   55f, false),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.Target, new Vector3(6f, 1.3f, 5f),       new Vector3(0f, 1f, -2f),     64f, true),
                new AllavoCamera.Shot(2.48f, AllavoCamera.Anchor.Target, new Vector3(6.5f, 1.6f, 6f),     new Vector3(0f, 1f, -2f),     64f, false),
                new AllavoCamera.Shot(2.5f,  AllavoCamera.Anchor.Target, new Vector3(-5f, 0.8f, -12f),    new Vector3(0f, 6f, -4f),     62f, true),
                new AllavoCamera.Shot(3.15f, AllavoCamera.Anchor.Target, new Vector3(-5f, 0.8f, -11f),    new Vector3(0f, 8.5f, -1f),   62f, false),
                new AllavoCamera.Shot(3.2f,  AllavoCamera.Anchor.Target, new Vector3(-3f, 0.6f, -5f),     new Vector3(0f, 8.8f, -0.5f), 60f, true),
                new AllavoCamera.Shot(3.53f, AllavoCamera.Anchor.Target, new Vector3(-2.8f, 0.6f, -4.6f), new Vector3(0f, 8.8f, -0.5f), 60f, false),
                new AllavoCamera.Shot(3.57f, AllavoCamera.Anchor.Target, new Vector3(-14f, 6f, -13f),     new Vector3(0f, 2f, 0f),      62f, true),
                new AllavoCamera.Shot(4.4f,  AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -14f),     new Vector3(0f, 2f, 0f),      62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeShippudenBody" and "SasukeMangekyouBody"; HawkCutEnd reads cutStep and
        /// cutRadius.
        /// </summary>
        private static AllavoCombo HawkCrossCutCombo()
        {
            var combo = new AllavoCombo
            {
                id = HawkCrossCut, a = "SasukeShippudenBody", b = "SasukeMangekyouBody",
                duration = 4.5f,
            };

            combo.numbers["flashA"]      = 0.15f;
            combo.numbers["flashB"]      = 0.55f;
            // Eight cuts 0.3 apart from 1 give a last start of 1 + 0.3 × 7 = 3.1, before sheathe
            // at 3.45.
            combo.numbers["cuts"]        = 1f;
            combo.numbers["cutInterval"] = 0.3f;
            combo.numbers["cutCount"]    = 8f;
            combo.numbers["sheathe"]     = 3.45f;
            combo.numbers["cross"]       = 3.6f;
            combo.numbers["burst"]       = 3.95f;
            combo.numbers["backOffset"]  = 0.4f;
            combo.numbers["startBefore"] = 6f;
            combo.numbers["cutRadius"]   = 6f;
            // cutStep 112.5, with HawkCutEnd's extra 90 on odd cuts, sends k = 0..7 to 0, 202.5,
            // 225, 67.5, 90, 292.5, 315 and 157.5 degrees, 6 out.
            combo.numbers["cutStep"]     = 112.5f;
            combo.numbers["cutDamage"]   = 1.2f;
            combo.numbers["cutReach"]    = 7.5f;
            combo.numbers["endSide"]     = 4f;
            combo.numbers["endBefore"]   = 1f;

            // One long overhead pair runs from 1 to 3.4 across the cuts; the close pairs at 0.15
            // and 0.55 mirror each other in x.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.1f, -4.3f),      new Vector3(0f, 1.15f, 0f),    50f, true),
                new AllavoCamera.Shot(0.13f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.1f, -4.1f),      new Vector3(0f, 1.15f, 0f),    50f, false),
                new AllavoCamera.Shot(0.15f, AllavoCamera.Anchor.Mid,    new Vector3(-1.35f, 1.58f, 0.35f), new Vector3(-0.4f, 1.55f, 0f), 30f, true),
                new AllavoCamera.Shot(0.52f, AllavoCamera.Anchor.Mid,    new Vector3(-1.25f, 1.58f, 0.3f),  new Vector3(-0.4f, 1.55f, 0f), 30f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.Mid,    new Vector3(1.35f, 1.58f, 0.35f),  new Vector3(0.4f, 1.55f, 0f),  30f, true),
                new AllavoCamera.Shot(0.97f, AllavoCamera.Anchor.Mid,    new Vector3(1.25f, 1.58f, 0.3f),   new Vector3(0.4f, 1.55f, 0f),  30f, false),
                new AllavoCamera.Shot(1f,    AllavoCamera.Anchor.Target, new Vector3(0f, 11f, -10f),        new Vector3(0f, 0.5f, 0f),     62f, true),
                new AllavoCamera.Shot(3.4f,  AllavoCamera.Anchor.Target, new Vector3(-5f, 11.5f, -8.5f),    new Vector3(0f, 0.5f, 0f),     62f, false),
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.4f, -10.5f),     new Vector3(0f, 1.6f, 0f),     58f, true),
                new AllavoCamera.Shot(3.92f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.35f, -10f),      new Vector3(0f, 1.6f, 0f),     58f, false),
                new AllavoCamera.Shot(3.95f, AllavoCamera.Anchor.Target, new Vector3(0f, 2.3f, -13.5f),     new Vector3(0f, 2f, 0f),       64f, true),
                new AllavoCamera.Shot(4.5f,  AllavoCamera.Anchor.Target, new Vector3(0f, 2.6f, -14.5f),     new Vector3(0f, 2f, 0f),       64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoShippudenBody" and "SasukeMangekyouBody"; radius and damageCoefficient are
        /// given as int literals (10, 29), which C# converts implicitly to the fields' type.
        /// </summary>
        private static AllavoCombo TeamSevenFumaCombo()
        {
            var combo = new AllavoCombo
            {
                id = TeamSevenFuma, a = "NarutoShippudenBody", b = "SasukeMangekyouBody",
                duration = 4.5f, radius = 10, damageCoefficient = 29,
            };

            // throw (0.45), drill (3) and burst (3.75) each fall on a shot flagged true.
            combo.numbers["henge"]         = 0.1f;
            combo.numbers["throw"]         = 0.45f;
            combo.numbers["release"]       = 0.8f;
            combo.numbers["drill"]         = 3f;
            combo.numbers["impact"]        = 3.35f;
            combo.numbers["burst"]         = 3.75f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["narutoSide"]    = -1f;
            combo.numbers["takaSide"]      = 1.2f;
            // loopRadius, loopTurns, flightHeight, maxHits, fumaDamage and drillHeight are read by
            // no helper in this class.
            combo.numbers["loopRadius"]    = 6f;
            combo.numbers["loopTurns"]     = 1.25f;
            combo.numbers["flightHeight"]  = 0.6f;
            combo.numbers["maxHits"]       = 8f;
            combo.numbers["fumaDamage"]    = 4f;
            combo.numbers["drillHeight"]   = 3f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.2f),      new Vector3(0f, 1.3f, 0f),    50f, true),
                new AllavoCamera.Shot(0.42f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 3.7f),      new Vector3(0f, 1.3f, 0f),    50f, false),
                new AllavoCamera.Shot(0.45f, AllavoCamera.Anchor.B,      new Vector3(2.8f, 1.5f, 1.8f),    new Vector3(0f, 1.35f, 0.3f), 46f, true),
                new AllavoCamera.Shot(0.82f, AllavoCamera.Anchor.B,      new Vector3(2.6f, 1.5f, 1.6f),    new Vector3(0f, 1.35f, 0.3f), 46f, false),
                new AllavoCamera.Shot(0.85f, AllavoCamera.Anchor.A,      new Vector3(1.5f, 1.6f, -2.2f),   new Vector3(0f, 1f, 0f),      42f, true),
                new AllavoCamera.Shot(1.4f,  AllavoCamera.Anchor.A,      new Vector3(1.8f, 1.8f, -2.6f),   new Vector3(0f, 1f, 0f),      44f, false),
                new AllavoCamera.Shot(1.45f, AllavoCamera.Anchor.A,      new Vector3(0f, 3.8f, -6.5f),     new Vector3(0f, 1f, 2f),      60f, true),
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.A,      new Vector3(0f, 4.2f, -7f),       new Vector3(0f, 1f, 2f),      60f, false),
                new AllavoCamera.Shot(3f,    AllavoCamera.Anchor.Target, new Vector3(-4f, 1.2f, -6f),      new Vector3(0f, 2.8f, 0f),    58f, true),
                new AllavoCamera.Shot(3.72f, AllavoCamera.Anchor.Target, new Vector3(-4.5f, 1.3f, -6.5f),  new Vector3(0f, 1.6f, 0f),    58f, false),
                new AllavoCamera.Shot(3.75f, AllavoCamera.Anchor.Target, new Vector3(-11f, 6f, -13f),      new Vector3(0f, 1.5f, 0f),    62f, true),
                new AllavoCamera.Shot(4.5f,  AllavoCamera.Anchor.Target, new Vector3(-12f, 6.5f, -14f),    new Vector3(0f, 1.5f, 0f),    62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSageBody" and "SasukeShippudenBody"; GoemonFront reads wave, flood,
        /// standDistance, waveStart and waveBeyond.
        /// </summary>
        static AllavoCombo GoemonCombo()
        {
            var combo = new AllavoCombo
            {
                id = Goemon, a = "NarutoSageBody", b = "SasukeShippudenBody",
                duration = 4.7f, radius = 14f,
            };

            combo.numbers["toads"]         = 0.1f;
            combo.numbers["seals"]         = 0.7f;
            combo.numbers["oil"]           = 1.25f;
            combo.numbers["breath"]        = 1.5f;
            // wave (1.6) and flood (2.5) give GoemonFront a span of 0.9, and shot pairs open at
            // both times.
            combo.numbers["wave"]          = 1.6f;
            combo.numbers["flood"]         = 2.5f;
            combo.numbers["burst"]         = 3.6f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["standSide"]     = 1.4f;
            // The front starts at −13 + 3 = −10 and ends at 8, an 18-unit sweep; waveWidth and the
            // tick keys are read by no helper here.
            combo.numbers["waveStart"]     = 3f;
            combo.numbers["waveBeyond"]    = 8f;
            combo.numbers["waveWidth"]     = 14f;
            combo.numbers["ticks"]         = 6f;
            combo.numbers["tickDamage"]    = 1f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.A,    new Vector3(0.7f, 1.9f, 3.8f),  new Vector3(0f, 1.55f, 0f), 46f, true),
                new AllavoCamera.Shot(0.67f,  AllavoCamera.Anchor.A,  new Vector3(0.5f, 1.8f, 3.2f),   new Vector3(0f, 1.55f, 0f), 46f, false),
                new AllavoCamera.Shot(0.7f,  AllavoCamera.Anchor.B,    new Vector3(-1.6f, 1.5f, 2.4f),  new Vector3(0f, 1.45f, 0f), 42f, true),
                new AllavoCamera.Shot(1.22f,  AllavoCamera.Anchor.B,  new Vector3(-1.4f, 1.5f, 2.2f),  new Vector3(0f, 1.45f, 0f), 42f, false),
                new AllavoCamera.Shot(1.25f,  AllavoCamera.Anchor.Mid,    new Vector3(5.5f, 1.3f, 4.5f),   new Vector3(0f, 1.6f, 0.5f), 58f, true),
                new AllavoCamera.Shot(1.57f,  AllavoCamera.Anchor.Mid,    new Vector3(6f, 1.4f, 4f),   new Vector3(0f, 1.6f, 1.5f), 58f, false),
                new AllavoCamera.Shot(1.6f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 4.5f, -6f),   new Vector3(0f, 0.5f, 10f), 62f, true),
                new AllavoCamera.Shot(2.47f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 5.5f, -7.5f),   new Vector3(0f, 0.5f, 13f), 62f, false),
                new AllavoCamera.Shot(2.5f,  AllavoCamera.Anchor.Target,    new Vector3(-18f, 7f, -7f), new Vector3(0f, 1.5f, 0f), 62f, true),
                new AllavoCamera.Shot(3.57f,  AllavoCamera.Anchor.Target, new Vector3(-19.5f, 8f, -8f), new Vector3(0f, 2f, 0f), 62f, false),
                new AllavoCamera.Shot(3.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3.2f, -21f),   new Vector3(0f, 4f, 0f), 64f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3.8f, -23f),   new Vector3(0f, 4f, 0f), 64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoShippudenBody" and "MinatoBody"; none of its keys is read by a helper in
        /// this class.
        /// </summary>
        private static AllavoCombo DoubleRasenganCombo()
        {
            var combo = new AllavoCombo
            {
                id = DoubleRasengan, a = "NarutoShippudenBody", b = "MinatoBody",
                duration = 4.6f, radius = 12f, damageCoefficient = 32f,
            };

            // form, vanish, clash and burst each fall on a shot flagged true.
            combo.numbers["throw"]         = 0.1f;
            combo.numbers["form"]          = 0.55f;
            combo.numbers["vanish"]        = 1.5f;
            combo.numbers["appear"]        = 1.6f;
            combo.numbers["clash"]         = 1.95f;
            combo.numbers["burst"]         = 3f;
            combo.numbers["standDistance"] = 9f;
            combo.numbers["narutoSide"]    = -0.6f;
            combo.numbers["minatoSide"]    = 0.15f;
            combo.numbers["minatoBack"]    = 0.45f;
            combo.numbers["kunaiSide"]     = 3.4f;
            combo.numbers["clashSide"]     = 1f;
            combo.numbers["kunaiFlight"]   = 0.35f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.2f),       new Vector3(0f, 1.3f, 0f),  50f, true),
                new AllavoCamera.Shot(0.52f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 3.7f),       new Vector3(0f, 1.3f, 0f),  50f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.Mid,    new Vector3(-1.5f, 1f, 2.6f),      new Vector3(0f, 1.25f, 0f), 42f, true),
                new AllavoCamera.Shot(1.47f, AllavoCamera.Anchor.Mid,    new Vector3(-1.3f, 1.1f, 2.3f),    new Vector3(0f, 1.25f, 0f), 40f, false),
                new AllavoCamera.Shot(1.5f,  AllavoCamera.Anchor.Target, new Vector3(-9f, 6f, -11f),        new Vector3(0f, 1f, 0f),    58f, true),
                new AllavoCamera.Shot(1.92f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 6.3f, -11.5f),  new Vector3(0f, 1f, 0f),    58f, false),
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Target, new Vector3(0f, 0.8f, -4.8f),      new Vector3(0f, 1.3f, 0f),  58f, true),
                new AllavoCamera.Shot(2.97f, AllavoCamera.Anchor.Target, new Vector3(0f, 0.75f, -4.2f),     new Vector3(0f, 1.5f, 0f),  60f, false),
                new AllavoCamera.Shot(3f,    AllavoCamera.Anchor.Target, new Vector3(-12f, 6f, -14f),       new Vector3(0f, 1.5f, 0f),  62f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(-13f, 7f, -15f),       new Vector3(0f, 1.5f, 0f),  62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSageBody" and "MinatoBody"; ShurikenStop reads stopRadius.
        /// </summary>
        private static AllavoCombo HiraishinRasenShurikenCombo()
        {
            var combo = new AllavoCombo
            {
                id = HiraishinRasenShuriken, a = "NarutoSageBody", b = "MinatoBody",
                duration = 5f, damageCoefficient = 29f,
            };

            combo.numbers["form"]          = 0.05f;
            combo.numbers["kunai"]         = 0.3f;
            combo.numbers["throw"]         = 1.4f;
            combo.numbers["release"]       = 1.6f;
            combo.numbers["catch"]         = 1.9f;
            // hops from 2, every 0.32, start at 2, 2.32, 2.64 and 2.96 for four stops, before
            // final at 3.3.
            combo.numbers["hops"]          = 2f;
            combo.numbers["hopInterval"]   = 0.32f;
            combo.numbers["final"]         = 3.3f;
            combo.numbers["burst"]         = 3.35f;
            combo.numbers["explode"]       = 4.4f;
            combo.numbers["standDistance"] = 14f;
            combo.numbers["sageSide"]      = -1f;
            combo.numbers["minatoSide"]    = 1.4f;
            // stopCount 4 matches ShurikenStop's four diagonal headings; ShurikenStop itself does
            // not read stopCount, and it repeats after i = 3.
            combo.numbers["stopCount"]     = 4f;
            combo.numbers["stopRadius"]    = 8f;
            combo.numbers["kunaiFlight"]   = 0.4f;
            combo.numbers["smallDamage"]   = 3f;
            combo.numbers["smallRadius"]   = 6f;
            combo.numbers["sphereShare"]   = 0.7f;
            combo.numbers["ticks"]         = 6f;

            // Pairs open at throw (1.4), catch (1.9), final (3.3) and explode (4.4).
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.6f, 5f),    new Vector3(0f, 1.8f, 0f), 52f, true),
                new AllavoCamera.Shot(1.37f,  AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.7f, 4.5f), new Vector3(0f, 1.9f, 0f), 52f, false),
                new AllavoCamera.Shot(1.4f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 2.6f, -4.5f), new Vector3(0f, 2f, 10f), 58f, true),
                new AllavoCamera.Shot(1.88f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 3f, -5.2f),  new Vector3(0f, 1.6f, 12f), 60f, false),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.Target,    new Vector3(0f, 15f, -12f),   new Vector3(0f, 0f, 0f),  64f, true),
                new AllavoCamera.Shot(3.27f,  AllavoCamera.Anchor.Target, new Vector3(-4f, 15.5f, -11f), new Vector3(0f, 0f, 0f), 64f, false),
                new AllavoCamera.Shot(3.3f,  AllavoCamera.Anchor.Target,    new Vector3(-15f, 7f, -14f), new Vector3(0f, 3f, 0f), 62f, true),
                new AllavoCamera.Shot(4.35f,  AllavoCamera.Anchor.Target, new Vector3(-17f, 8f, -16f), new Vector3(0f, 3.5f, 0f), 64f, false),
                new AllavoCamera.Shot(4.4f,  AllavoCamera.Anchor.Target,    new Vector3(0f, 3f, -20f), new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(5f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3.5f, -22f),  new Vector3(0f, 3f, 0f), 62f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeShippudenBody" and "MinatoBody"; CageKunai and CageCutEnd read kunaiCount
        /// and ringRadius.
        /// </summary>
        private static AllavoCombo LightningCageCombo()
        {
            var combo = new AllavoCombo
            {
                id = LightningCage, a = "SasukeShippudenBody", b = "MinatoBody",
                duration = 4.8f,
            };

            combo.numbers["ring"]          = 0.1f;
            combo.numbers["gather"]        = 0.7f;
            combo.numbers["dash"]          = 1.3f;
            combo.numbers["fence"]         = 1.6f;
            // Eight cuts from 1.95, every 0.17, give a last start of 1.95 + 0.17 × 7 = 3.14,
            // before kirin at 3.35.
            combo.numbers["cuts"]          = 1.95f;
            combo.numbers["cutInterval"]   = 0.17f;
            combo.numbers["kirin"]         = 3.35f;
            combo.numbers["strike"]        = 3.95f;
            combo.numbers["standDistance"] = 8f;
            combo.numbers["sasukeSide"]    = -1.2f;
            combo.numbers["minatoSide"]    = 1.2f;
            // Eight kunai 7 out at 22.5, 67.5, … 337.5 degrees; CageCutEnd's jump of three visits
            // all eight, because 3 and 8 share no factor.
            combo.numbers["kunaiCount"]    = 8f;
            combo.numbers["ringRadius"]    = 7f;
            combo.numbers["kunaiFlight"]   = 0.4f;
            combo.numbers["fenceInterval"] = 0.4f;
            combo.numbers["fenceDamage"]   = 1.2f;
            combo.numbers["cutCount"]      = 8f;
            combo.numbers["cutDamage"]     = 1.5f;
            combo.numbers["cutReach"]      = 4.5f;

            // Pairs open at gather (0.7), dash (1.3), kirin (3.35) and strike (3.95); one overhead
            // pair spans fence and the cuts.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.5f), new Vector3(0f, 1.3f, 0f), 52f, true),
                new AllavoCamera.Shot(0.67f,  AllavoCamera.Anchor.Mid,  new Vector3(0f, 1.5f, 4f), new Vector3(0f, 1.3f, 0f), 52f, false),
                new AllavoCamera.Shot(0.7f,  AllavoCamera.Anchor.A,    new Vector3(1.4f, 1.2f, 2f), new Vector3(0f, 1f, 0f), 42f, true),
                new AllavoCamera.Shot(1.28f,  AllavoCamera.Anchor.A,  new Vector3(1.2f, 1.1f, 1.8f), new Vector3(0f, 0.9f, 0f), 40f, false),
                new AllavoCamera.Shot(1.3f,  AllavoCamera.Anchor.Target,    new Vector3(0f, 13f, -11f), new Vector3(0f, 0f, 0f), 62f, true),
                new AllavoCamera.Shot(3.32f,  AllavoCamera.Anchor.Target, new Vector3(-5f, 13.5f, -9f), new Vector3(0f, 0f, 0f), 62f, false),
                new AllavoCamera.Shot(3.35f,  AllavoCamera.Anchor.Target,    new Vector3(2.5f, 0.8f, -4.5f), new Vector3(0f, 4f, 0f), 60f, true),
                new AllavoCamera.Shot(3.92f,  AllavoCamera.Anchor.Target, new Vector3(2.8f, 0.8f, -5f),  new Vector3(0f, 6f, 0f), 62f, false),
                new AllavoCamera.Shot(3.95f,  AllavoCamera.Anchor.Target,    new Vector3(-14f, 7f, -15f), new Vector3(0f, 1.5f, 0f), 64f, true),
                new AllavoCamera.Shot(4.8f,  AllavoCamera.Anchor.Target, new Vector3(-15f, 7.5f, -16f), new Vector3(0f, 1.5f, 0f), 64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeMangekyouBody" and "MinatoBody"; BlackKunaiHop reads hopRadius, and
        /// BlackKunaiCut reads cutRadius.
        /// </summary>
        private static AllavoCombo BlackKunaiCombo()
        {
            var combo = new AllavoCombo
            {
                id = BlackKunai, a = "SasukeMangekyouBody", b = "MinatoBody",
                duration = 4.6f,
            };

            // eye, ignite, throw, senko, end and burst each fall on a shot flagged true.
            combo.numbers["eye"]           = 0.25f;
            combo.numbers["ignite"]        = 0.9f;
            combo.numbers["throw"]         = 1.35f;
            combo.numbers["release"]       = 1.45f;
            combo.numbers["stick"]         = 1.75f;
            combo.numbers["senko"]         = 1.9f;
            combo.numbers["hopInterval"]   = 0.2f;
            combo.numbers["cuts"]          = 2f;
            combo.numbers["cutInterval"]   = 0.3f;
            combo.numbers["end"]           = 3.3f;
            combo.numbers["pillar"]        = 3.5f;
            combo.numbers["burst"]         = 3.6f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["takaSide"]      = -1f;
            combo.numbers["minatoSide"]    = 1f;
            // Six hops 5 out at 15, 165, 315, 105, 255 and 45 degrees, and four cuts 6 out at 80,
            // 192.5, 305 and 57.5.
            combo.numbers["hopCount"]      = 6f;
            combo.numbers["hopRadius"]     = 5f;
            combo.numbers["hopDamage"]     = 2f;
            combo.numbers["hopReach"]      = 5f;
            combo.numbers["cutCount"]      = 4f;
            combo.numbers["cutRadius"]     = 6f;
            combo.numbers["cutDamage"]     = 1.5f;
            combo.numbers["cutReach"]      = 7f;
            combo.numbers["endSide"]       = 4f;
            combo.numbers["endBefore"]     = 1f;

            // The pair at 0.25 uses the same close-up offsets as EntonRasenShuriken's pair at 1.3,
            // but anchored to A rather than B.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 1.4f, 4.2f),    new Vector3(0f, 1.3f, 0f), 50f, true),
                new AllavoCamera.Shot(0.22f,  AllavoCamera.Anchor.Mid,  new Vector3(0f, 1.4f, 4f),   new Vector3(0f, 1.3f, 0f), 50f, false),
                new AllavoCamera.Shot(0.25f,  AllavoCamera.Anchor.A, new Vector3(-0.4f, 1.6f, 1.15f),  new Vector3(0.05f, 1.56f, 0f), 30f, true),
                new AllavoCamera.Shot(0.87f,  AllavoCamera.Anchor.A, new Vector3(-0.32f, 1.6f, 0.95f), new Vector3(0.05f, 1.57f, 0f), 28f, false),
                new AllavoCamera.Shot(0.9f,  AllavoCamera.Anchor.B,    new Vector3(-1.2f, 1.5f, 1.6f), new Vector3(0.3f, 1.2f, 0.3f),  40f, true),
                new AllavoCamera.Shot(1.32f,  AllavoCamera.Anchor.B,  new Vector3(-1.05f, 1.45f, 1.45f), new Vector3(0.3f, 1.2f, 0.3f), 38f, false),
                new AllavoCamera.Shot(1.35f,  AllavoCamera.Anchor.Mid,    new Vector3(0.5f, 2.2f, -4f), new Vector3(0f, 1.2f, 10f), 56f, true),
                new AllavoCamera.Shot(1.87f,  AllavoCamera.Anchor.Mid,    new Vector3(0.5f, 2.6f, -4.6f), new Vector3(0f, 1f, 11f), 58f, false),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.Target,    new Vector3(0f, 12f, -10f),  new Vector3(0f, 0.5f, 0f), 62f, true),
                new AllavoCamera.Shot(3.27f,  AllavoCamera.Anchor.Target, new Vector3(-4.5f, 12.5f, -8.5f), new Vector3(0f, 0.5f, 0f), 62f, false),
                new AllavoCamera.Shot(3.3f,  AllavoCamera.Anchor.Target,    new Vector3(0f, 1.6f, -11f),  new Vector3(0f, 3f, 0f), 60f, true),
                new AllavoCamera.Shot(3.58f,  AllavoCamera.Anchor.Target, new Vector3(0f, 1.7f, -11.5f),   new Vector3(0f, 3.2f, 0f), 60f, false),
                new AllavoCamera.Shot(3.6f,  AllavoCamera.Anchor.Target,    new Vector3(0f, 3f, -15f),   new Vector3(0f, 3f, 0f), 64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 3.4f, -16f),  new Vector3(0f, 3f, 0f), 64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoShippudenBody" and "HakuBody"; HakuMirror, ReflectionMirror, ReflectionLeap
        /// and ReflectionOverhead read its keys.
        /// </summary>
        private static AllavoCombo ThousandReflectionsCombo()
        {
            var combo = new AllavoCombo
            {
                id = ThousandReflections, a = "NarutoShippudenBody", b = "HakuBody",
                duration = 4.8f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["mirrors"]       = 0.05f;
            combo.numbers["seal"]          = 0.55f;
            combo.numbers["form"]          = 0.65f;
            // first 1.15 and gap 0.3 give six leaps from 1.15 to 2.65 through ReflectionLeap,
            // ending before vanish at 2.75.
            combo.numbers["first"]         = 1.15f;
            combo.numbers["gap"]           = 0.3f;
            combo.numbers["cloneFlight"]   = 0.2f;
            combo.numbers["vanish"]        = 2.75f;
            combo.numbers["dive"]          = 3.1f;
            combo.numbers["impact"]        = 3.5f;
            combo.numbers["needles"]       = 3.65f;
            combo.numbers["burst"]         = 4.2f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["narutoSide"]    = -2.2f;
            combo.numbers["hakuSide"]      = 2.2f;
            // Six mirrors, the number ReflectionMirror's fixed order covers, at 30, 90, … 330
            // degrees, 6.5 out, centred 1.785 above the ground.
            combo.numbers["mirrorCount"]   = 6f;
            combo.numbers["mirrorRadius"]  = 6.5f;
            combo.numbers["mirrorTurn"]    = 30f;
            combo.numbers["mirrorScale"]   = 1.05f;
            // overHeight 9 is read by ReflectionOverhead for the point above the target; the clone
            // and needle keys are read by no helper here.
            combo.numbers["overHeight"]    = 9f;
            combo.numbers["cloneDamage"]   = 2f;
            combo.numbers["cloneRadius"]   = 4.5f;
            combo.numbers["needleWaves"]   = 6f;
            combo.numbers["needleGap"]     = 0.07f;
            combo.numbers["needleDamage"]  = 1f;
            combo.numbers["needleRadius"]  = 6f;

            // Eight pairs; the last shot is at 4.8, equal to duration.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -5.5f),     new Vector3(0f, 2f, 9f),     60f, true),
                new AllavoCamera.Shot(0.52f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.6f, -6.2f),     new Vector3(0f, 2.4f, 9f),   62f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.A,      new Vector3(-2.4f, 1.9f, 3f),     new Vector3(0.4f, 1.3f, 0f), 46f, true),
                new AllavoCamera.Shot(1.1f,  AllavoCamera.Anchor.A,      new Vector3(-2.2f, 2f, 2.8f),     new Vector3(0.4f, 1.4f, 0f), 46f, false),
                new AllavoCamera.Shot(1.12f, AllavoCamera.Anchor.Target, new Vector3(-11f, 3f, -7f),       new Vector3(0f, 1.4f, 0f),   58f, true),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.Target, new Vector3(-11.5f, 3.4f, -6f),   new Vector3(0f, 1.4f, 0f),   58f, false),
                new AllavoCamera.Shot(1.92f, AllavoCamera.Anchor.Target, new Vector3(10f, 3.5f, -8f),      new Vector3(0f, 1.4f, 0f),   58f, true),
                new AllavoCamera.Shot(2.72f, AllavoCamera.Anchor.Target, new Vector3(10.5f, 3.8f, -7.5f),  new Vector3(0f, 1.6f, 0f),   58f, false),
                new AllavoCamera.Shot(2.75f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.5f, -10.5f),    new Vector3(0f, 8f, 0f),     64f, true),
                new AllavoCamera.Shot(3.08f, AllavoCamera.Anchor.Target, new Vector3(0f, 1.6f, -11f),      new Vector3(0f, 7.5f, 0f),   64f, false),
                new AllavoCamera.Shot(3.1f,  AllavoCamera.Anchor.Target, new Vector3(0f, 4.5f, -13f),      new Vector3(0f, 4f, 0f),     60f, true),
                new AllavoCamera.Shot(3.62f, AllavoCamera.Anchor.Target, new Vector3(0f, 4.2f, -13.5f),    new Vector3(0f, 2f, 0f),     60f, false),
                new AllavoCamera.Shot(3.65f, AllavoCamera.Anchor.Target, new Vector3(-14f, 7f, -9f),       new Vector3(0f, 2f, 0f),     62f, true),
                new AllavoCamera.Shot(4.18f, AllavoCamera.Anchor.Target, new Vector3(-15f, 7.5f, -9.5f),   new Vector3(0f, 2f, 0f),     62f, false),
                new AllavoCamera.Shot(4.2f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),        new Vector3(0f, 2f, 0f),     64f, true),
                new AllavoCamera.Shot(4.8f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),      new Vector3(0f, 2f, 0f),     64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSageBody" and "HakuBody"; only its mirror keys are read by a helper in this
        /// class, through HakuMirror.
        /// </summary>
        private static AllavoCombo IceSongCombo()
        {
            var combo = new AllavoCombo
            {
                id = IceSong, a = "NarutoSageBody", b = "HakuBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["mirrors"]       = 0.05f;
            combo.numbers["toads"]         = 0.35f;
            // croak (1), echo (1.25) and implode (3.35) each fall on a shot flagged true, and song
            // (2.65) falls just after the pair that opens at 2.63.
            combo.numbers["croak"]         = 1f;
            combo.numbers["echo"]          = 1.25f;
            combo.numbers["echoGap"]       = 0.15f;
            combo.numbers["song"]          = 2.65f;
            combo.numbers["implode"]       = 3.35f;
            combo.numbers["burst"]         = 3.55f;
            combo.numbers["standDistance"] = 13f;
            combo.numbers["sageSide"]      = -2.2f;
            combo.numbers["hakuSide"]      = 2.2f;
            combo.numbers["toadsAhead"]    = 1.8f;
            combo.numbers["toadsApart"]    = 1.1f;
            // Eight mirrors at 22.5 + 45 × i degrees, 7 out, centred 1.7 × 1.1 = 1.87 above the
            // ground.
            combo.numbers["mirrorCount"]   = 8f;
            combo.numbers["mirrorRadius"]  = 7f;
            combo.numbers["mirrorTurn"]    = 22.5f;
            combo.numbers["mirrorScale"]   = 1.1f;
            combo.numbers["croakDamage"]   = 4f;
            combo.numbers["croakRadius"]   = 7f;
            combo.numbers["echoDamage"]    = 0.8f;
            combo.numbers["echoRadius"]    = 5f;
            combo.numbers["songTicks"]     = 4f;
            combo.numbers["songDamage"]    = 1f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.4f, -6f),        new Vector3(0f, 2f, 10f),     60f, true),
                new AllavoCamera.Shot(0.33f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.6f, -6.5f),      new Vector3(0f, 2.2f, 10f),   61f, false),
                new AllavoCamera.Shot(0.35f, AllavoCamera.Anchor.A,      new Vector3(0.8f, 1.5f, 4.4f),     new Vector3(0f, 0.9f, 1.2f),  50f, true),
                new AllavoCamera.Shot(0.98f, AllavoCamera.Anchor.A,      new Vector3(0.6f, 1.6f, 4.2f),     new Vector3(0f, 1f, 1.2f),    50f, false),
                new AllavoCamera.Shot(1f,    AllavoCamera.Anchor.A,      new Vector3(-2.5f, 2.4f, -3f),     new Vector3(1.5f, 1.4f, 9f),  56f, true),
                new AllavoCamera.Shot(1.22f, AllavoCamera.Anchor.A,      new Vector3(-2.6f, 2.5f, -3.3f),   new Vector3(1.5f, 1.5f, 9f),  56f, false),
                new AllavoCamera.Shot(1.25f, AllavoCamera.Anchor.Target, new Vector3(0f, 14f, -4f),         new Vector3(0f, 0f, 0f),      70f, true),
                new AllavoCamera.Shot(2.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 15f, -4.5f),       new Vector3(0f, 0f, 0.3f),    70f, false),
                new AllavoCamera.Shot(2.63f, AllavoCamera.Anchor.A,      new Vector3(2f, 1.2f, 3.4f),       new Vector3(0f, 1.2f, 0.6f),  46f, true),
                new AllavoCamera.Shot(3.32f, AllavoCamera.Anchor.A,      new Vector3(1.9f, 1.25f, 3.2f),    new Vector3(0f, 1.25f, 0.6f), 44f, false),
                new AllavoCamera.Shot(3.35f, AllavoCamera.Anchor.Target, new Vector3(-12f, 5f, -11f),       new Vector3(0f, 2f, 0f),      62f, true),
                new AllavoCamera.Shot(3.9f,  AllavoCamera.Anchor.Target, new Vector3(-12.5f, 5.5f, -11.5f), new Vector3(0f, 2f, 0f),      62f, false),
                new AllavoCamera.Shot(3.92f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -19f),         new Vector3(0f, 2f, 0f),      64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -21f),       new Vector3(0f, 2f, 0f),      64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeShippudenBody" and "HakuBody"; FireballMirror and FireballBounce read
        /// firstMirror, bounce and bounceGap, and HakuMirror reads the mirror keys.
        /// </summary>
        private static AllavoCombo MirrorFireballCombo()
        {
            var combo = new AllavoCombo
            {
                id = MirrorFireball, a = "SasukeShippudenBody", b = "HakuBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["mirrors"]       = 0.05f;
            combo.numbers["katon"]         = 0.35f;
            combo.numbers["breath"]        = 0.85f;
            // Six bounces, from 1.15 to 2.45, follow FireballMirror's order 2, 1, 0, 5, 4, 3;
            // close at 2.71 is where a seventh would fall.
            combo.numbers["bounce"]        = 1.15f;
            combo.numbers["bounceGap"]     = 0.26f;
            combo.numbers["close"]         = 2.71f;
            combo.numbers["chidori"]       = 2.8f;
            combo.numbers["dash"]          = 3.25f;
            combo.numbers["hit"]           = 3.55f;
            // needles (2.85) falls between chidori and dash in time, though it is listed after
            // hit; numbers is read by key, so the listing order has no effect.
            combo.numbers["needles"]       = 2.85f;
            combo.numbers["burst"]         = 3.8f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["sasukeSide"]    = 2.2f;
            combo.numbers["hakuSide"]      = -2.2f;
            // Six mirrors 8 out at 30, 90, … 330 degrees, centred 1.87 up; mirror 2, the first one
            // bounced off, is at 150 degrees.
            combo.numbers["mirrorCount"]   = 6f;
            combo.numbers["mirrorRadius"]  = 8f;
            combo.numbers["mirrorTurn"]    = 30f;
            combo.numbers["mirrorScale"]   = 1.1f;
            combo.numbers["firstMirror"]   = 2f;
            combo.numbers["bounceDamage"]  = 1.2f;
            combo.numbers["bounceRadius"]  = 4.5f;
            combo.numbers["fireTicks"]     = 4f;
            combo.numbers["fireDamage"]    = 0.8f;
            combo.numbers["needleWaves"]   = 5f;
            combo.numbers["needleGap"]     = 0.08f;
            combo.numbers["needleDamage"]  = 0.6f;
            combo.numbers["needleRadius"]  = 6f;

            // The shots at 3.25 and 3.53 are identical, so that pair holds still.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -5.5f),      new Vector3(0f, 2f, 9f),        60f, true),
                new AllavoCamera.Shot(0.33f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.5f, -6f),        new Vector3(0f, 2.2f, 9f),      61f, false),
                new AllavoCamera.Shot(0.35f, AllavoCamera.Anchor.A,      new Vector3(2.2f, 1.8f, 3f),       new Vector3(-0.3f, 1.5f, 0f),   44f, true),
                new AllavoCamera.Shot(0.83f, AllavoCamera.Anchor.A,      new Vector3(2f, 1.85f, 2.8f),      new Vector3(-0.3f, 1.55f, 0f),  44f, false),
                new AllavoCamera.Shot(0.85f, AllavoCamera.Anchor.A,      new Vector3(2.6f, 2.2f, -3f),      new Vector3(-2f, 1.4f, 9f),     55f, true),
                new AllavoCamera.Shot(1.13f, AllavoCamera.Anchor.A,      new Vector3(2.7f, 2.3f, -3.3f),    new Vector3(-2f, 1.4f, 9f),     55f, false),
                new AllavoCamera.Shot(1.15f, AllavoCamera.Anchor.Target, new Vector3(0f, 16f, -4f),         new Vector3(0f, 0f, 0f),        72f, true),
                new AllavoCamera.Shot(2.69f, AllavoCamera.Anchor.Target, new Vector3(0f, 17f, -4.5f),       new Vector3(0f, 0f, 0.3f),      72f, false),
                new AllavoCamera.Shot(2.71f, AllavoCamera.Anchor.Target, new Vector3(-12f, 3f, -8f),        new Vector3(0f, 1.5f, 0f),      60f, true),
                new AllavoCamera.Shot(3.23f, AllavoCamera.Anchor.Target, new Vector3(-12.5f, 3.2f, -8.5f),  new Vector3(0f, 1.5f, 0f),      60f, false),
                new AllavoCamera.Shot(3.25f, AllavoCamera.Anchor.A,      new Vector3(1.6f, 1.8f, -3.4f),    new Vector3(0f, 1.4f, 8f),      54f, true),
                new AllavoCamera.Shot(3.53f, AllavoCamera.Anchor.A,      new Vector3(1.6f, 1.8f, -3.4f),    new Vector3(0f, 1.4f, 8f),      54f, false),
                new AllavoCamera.Shot(3.55f, AllavoCamera.Anchor.Target, new Vector3(10f, 3f, -9f),         new Vector3(0f, 1.5f, 0f),      58f, true),
                new AllavoCamera.Shot(3.78f, AllavoCamera.Anchor.Target, new Vector3(10.3f, 3.2f, -9.3f),   new Vector3(0f, 1.5f, 0f),      58f, false),
                new AllavoCamera.Shot(3.8f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),         new Vector3(0f, 2f, 0f),        64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),       new Vector3(0f, 2f, 0f),        64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeMangekyouBody" and "HakuBody"; AmaterasuMirror, AmaterasuMirrorCount and
        /// AmaterasuBeam read its dome and beam keys.
        /// </summary>
        private static AllavoCombo MirrorAmaterasuCombo()
        {
            var combo = new AllavoCombo
            {
                id = MirrorAmaterasu, a = "SasukeMangekyouBody", b = "HakuBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["dome"]          = 0.05f;
            combo.numbers["eye"]           = 0.5f;
            // Fifteen steps of reflectGap from 1.1 end at 1.1 + 0.035 × 14 = 1.59, just before
            // beams at 1.6.
            combo.numbers["reflect"]       = 1.1f;
            combo.numbers["reflectGap"]    = 0.035f;
            // beams from 1.6 every 0.07 for the fifteen mirrors run from 1.6 to 2.58 in
            // AmaterasuBeam.
            combo.numbers["beams"]         = 1.6f;
            combo.numbers["beamGap"]       = 0.07f;
            combo.numbers["beamTime"]      = 0.45f;
            combo.numbers["sphere"]        = 2.9f;
            combo.numbers["burst"]         = 3.6f;
            combo.numbers["shatter"]       = 3.85f;
            combo.numbers["standDistance"] = 11.5f;
            combo.numbers["takaSide"]      = 2.2f;
            combo.numbers["hakuSide"]      = -2.2f;
            // Ten ground mirrors every 36 degrees and five raised ones every 72 degrees from 36,
            // all 7.5 from the target, with the raised ring tilted 40 degrees up.
            combo.numbers["lowCount"]      = 10f;
            combo.numbers["highCount"]     = 5f;
            combo.numbers["highAngle"]     = 40f;
            combo.numbers["domeRadius"]    = 7.5f;
            combo.numbers["mirrorScale"]   = 1.03f;
            combo.numbers["sphereHeight"]  = 1.6f;
            combo.numbers["beamDamage"]    = 0.5f;
            combo.numbers["beamRadius"]    = 4f;

            // Pairs open at eye (0.5), reflect (1.1), beams (1.6) and sphere (2.9).
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.4f, -6f),         new Vector3(0f, 2.6f, 10f),   60f, true),
                new AllavoCamera.Shot(0.48f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.6f, -6.5f),       new Vector3(0f, 2.8f, 10f),   61f, false),
                new AllavoCamera.Shot(0.5f,  AllavoCamera.Anchor.A,      new Vector3(1.6f, 1.75f, 3f),       new Vector3(0f, 1.55f, 0f),   34f, true),
                new AllavoCamera.Shot(1.08f, AllavoCamera.Anchor.A,      new Vector3(1.5f, 1.75f, 2.8f),     new Vector3(0f, 1.56f, 0f),   32f, false),
                new AllavoCamera.Shot(1.1f,  AllavoCamera.Anchor.Target, new Vector3(-6f, 2f, -9.5f),        new Vector3(0f, 3f, 0f),      66f, true),
                new AllavoCamera.Shot(1.58f, AllavoCamera.Anchor.Target, new Vector3(-6.3f, 2.1f, -9.8f),    new Vector3(0f, 3f, 0f),      66f, false),
                new AllavoCamera.Shot(1.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 15f, -5f),          new Vector3(0f, 1f, 0f),      70f, true),
                new AllavoCamera.Shot(2.4f,  AllavoCamera.Anchor.Target, new Vector3(0f, 16f, -5.5f),        new Vector3(0f, 1f, 0.3f),    70f, false),
                new AllavoCamera.Shot(2.42f, AllavoCamera.Anchor.Target, new Vector3(9f, 3f, -10f),          new Vector3(0f, 2f, 0f),      58f, true),
                new AllavoCamera.Shot(2.88f, AllavoCamera.Anchor.Target, new Vector3(9.4f, 3.2f, -10.4f),    new Vector3(0f, 2f, 0f),      58f, false),
                new AllavoCamera.Shot(2.9f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 1.6f, -4f),       new Vector3(0f, 2f, 10f),     52f, true),
                new AllavoCamera.Shot(3.3f,  AllavoCamera.Anchor.Mid,    new Vector3(0.6f, 1.7f, -4.4f),     new Vector3(0f, 2.1f, 10f),   52f, false),
                new AllavoCamera.Shot(3.32f, AllavoCamera.Anchor.Target, new Vector3(-14f, 6f, -10f),        new Vector3(0f, 2f, 0f),      62f, true),
                new AllavoCamera.Shot(3.83f, AllavoCamera.Anchor.Target, new Vector3(-14.5f, 6.4f, -10.5f),  new Vector3(0f, 2f, 0f),      62f, false),
                new AllavoCamera.Shot(3.85f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 2f, 0f),      64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 2f, 0f),      64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "MinatoBody" and "HakuBody"; TowerCount, TowerMirror, TowerOut, TowerClimb and
        /// TowerTop read its tower keys.
        /// </summary>
        private static AllavoCombo CrystalRasenganCombo()
        {
            var combo = new AllavoCombo
            {
                id = CrystalRasengan, a = "MinatoBody", b = "HakuBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["tower"]         = 0.05f;
            combo.numbers["form"]          = 0.35f;
            // climb from 0.85 every 0.22 for six steps runs from 0.85 to 1.95, then top at 2.2.
            combo.numbers["climb"]         = 0.85f;
            combo.numbers["climbGap"]      = 0.22f;
            combo.numbers["top"]           = 2.2f;
            combo.numbers["freeze"]        = 2.45f;
            combo.numbers["dive"]          = 2.95f;
            combo.numbers["impact"]        = 3.4f;
            combo.numbers["burst"]         = 3.6f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["minatoSide"]    = -2.2f;
            combo.numbers["hakuSide"]      = 2.2f;
            // Six mirrors winding 100 degrees per step around a 3.2 radius from straight back,
            // rising 1.9 per step from 2.4 to 11.9. mirrorScale is defined, but the tower helpers
            // don't read it.
            combo.numbers["towerCount"]    = 6f;
            combo.numbers["towerRadius"]   = 3.2f;
            combo.numbers["towerBase"]     = 2.4f;
            combo.numbers["towerStep"]     = 1.9f;
            combo.numbers["towerTurn0"]    = 0f;
            combo.numbers["towerTurn"]     = 100f;
            combo.numbers["mirrorScale"]   = 0.85f;
            // topHeight 15 sits 3.1 above the last mirror; the damage and needle keys are read by
            // no helper here.
            combo.numbers["topHeight"]     = 15f;
            combo.numbers["climbDamage"]   = 0.8f;
            combo.numbers["needleWaves"]   = 4f;
            combo.numbers["needleDamage"]  = 0.8f;

            // Pairs open at climb (0.85), freeze (2.45) and dive (2.95).
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -6f),          new Vector3(0f, 4.5f, 9f),     62f, true),
                new AllavoCamera.Shot(0.83f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6.6f),      new Vector3(0f, 5.5f, 9f),     63f, false),
                new AllavoCamera.Shot(0.85f, AllavoCamera.Anchor.Target, new Vector3(-9f, 2f, -8f),         new Vector3(0f, 6f, 0f),       66f, true),
                new AllavoCamera.Shot(1.95f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 2.5f, -8.5f),   new Vector3(0f, 10f, 0f),      66f, false),
                new AllavoCamera.Shot(1.97f, AllavoCamera.Anchor.Target, new Vector3(7f, 10f, -9f),         new Vector3(0f, 13.5f, 0f),    58f, true),
                new AllavoCamera.Shot(2.43f, AllavoCamera.Anchor.Target, new Vector3(7.3f, 10.5f, -9.3f),   new Vector3(0f, 14f, 0f),      58f, false),
                new AllavoCamera.Shot(2.45f, AllavoCamera.Anchor.A,      new Vector3(3f, 2.4f, 3.6f),       new Vector3(0.3f, 2.2f, 0f),   46f, true),
                new AllavoCamera.Shot(2.93f, AllavoCamera.Anchor.A,      new Vector3(2.8f, 2.45f, 3.4f),    new Vector3(0.3f, 2.25f, 0f),  44f, false),
                new AllavoCamera.Shot(2.95f, AllavoCamera.Anchor.Target, new Vector3(8f, 2.5f, -10f),       new Vector3(0f, 6f, 0f),       64f, true),
                new AllavoCamera.Shot(3.53f, AllavoCamera.Anchor.Target, new Vector3(8.4f, 2.8f, -10.4f),   new Vector3(0f, 2.5f, 0f),     64f, false),
                new AllavoCamera.Shot(3.55f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -19f),         new Vector3(0f, 2f, 0f),       64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -21f),       new Vector3(0f, 2f, 0f),       64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "HakuBody". It is the only combo with mirrorLift, so its
        /// mirrors float instead of being grounded.
        /// </summary>
        private static AllavoCombo TruthReflectedCombo()
        {
            var combo = new AllavoCombo
            {
                id = TruthReflected, a = "NarutoSixPathsBody", b = "HakuBody",
                duration = 4.7f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["mirrors"]       = 0.05f;
            combo.numbers["orbs"]          = 0.6f;
            // enter from 1.05 every 0.05 for nine mirrors runs from 1.05 to 1.45 through
            // TruthEnter.
            combo.numbers["enter"]         = 1.05f;
            combo.numbers["enterGap"]      = 0.05f;
            // rain from 1.7 every 0.045 over 27 slots (9 mirrors × 3 copies) runs from 1.7 to 2.87
            // through TruthRain, before gather at 3.1.
            combo.numbers["rain"]          = 1.7f;
            combo.numbers["rainGap"]       = 0.045f;
            combo.numbers["rainFlight"]    = 0.3f;
            combo.numbers["gather"]        = 3.1f;
            combo.numbers["slam"]          = 3.55f;
            combo.numbers["burst"]         = 3.9f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["narutoSide"]    = -2.2f;
            combo.numbers["hakuSide"]      = 2.2f;
            // Nine mirrors at 20 + 40 × i degrees, 7 out and 6 above the target; HakuMirror's
            // lifted branch does not read mirrorScale.
            combo.numbers["mirrorCount"]   = 9f;
            combo.numbers["mirrorRadius"]  = 7f;
            combo.numbers["mirrorTurn"]    = 20f;
            combo.numbers["mirrorLift"]    = 6f;
            combo.numbers["mirrorScale"]   = 1f;
            combo.numbers["copies"]        = 3f;
            combo.numbers["orbDamage"]     = 0.7f;
            combo.numbers["orbRadius"]     = 3.5f;
            combo.numbers["gatherHeight"]  = 4.5f;

            // Pairs open at orbs (0.6), enter (1.05), rain (1.7) and gather (3.1).
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -5.5f),        new Vector3(0f, 4f, 9f),      62f, true),
                new AllavoCamera.Shot(0.58f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6f),        new Vector3(0f, 4.5f, 9f),    63f, false),
                new AllavoCamera.Shot(0.6f,  AllavoCamera.Anchor.A,      new Vector3(-2.2f, 2.4f, 2.8f),    new Vector3(0.3f, 1.8f, 0f),  46f, true),
                new AllavoCamera.Shot(1.03f, AllavoCamera.Anchor.A,      new Vector3(-2.1f, 2.5f, 2.6f),    new Vector3(0.3f, 1.9f, 0f),  46f, false),
                new AllavoCamera.Shot(1.05f, AllavoCamera.Anchor.Target, new Vector3(-7f, 2f, -8f),         new Vector3(0f, 6f, 0f),      66f, true),
                new AllavoCamera.Shot(1.68f, AllavoCamera.Anchor.Target, new Vector3(-7.3f, 2.1f, -8.4f),   new Vector3(0f, 5.5f, 0f),    66f, false),
                new AllavoCamera.Shot(1.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 18f, -4f),         new Vector3(0f, 0f, 0f),      72f, true),
                new AllavoCamera.Shot(2.5f,  AllavoCamera.Anchor.Target, new Vector3(0f, 19f, -4.5f),       new Vector3(0f, 0f, 0.3f),    72f, false),
                new AllavoCamera.Shot(2.52f, AllavoCamera.Anchor.Target, new Vector3(11f, 3f, -9f),         new Vector3(0f, 2.5f, 0f),    58f, true),
                new AllavoCamera.Shot(3.08f, AllavoCamera.Anchor.Target, new Vector3(11.4f, 3.2f, -9.4f),   new Vector3(0f, 2.5f, 0f),    58f, false),
                new AllavoCamera.Shot(3.1f,  AllavoCamera.Anchor.Target, new Vector3(-9f, 2f, -10f),        new Vector3(0f, 4f, 0f),      62f, true),
                new AllavoCamera.Shot(3.53f, AllavoCamera.Anchor.Target, new Vector3(-9.4f, 2.2f, -10.4f),  new Vector3(0f, 3f, 0f),      62f, false),
                new AllavoCamera.Shot(3.55f, AllavoCamera.Anchor.Target, new Vector3(0f, 5f, -16f),         new Vector3(0f, 2f, 0f),      62f, true),
                new AllavoCamera.Shot(3.88f, AllavoCamera.Anchor.Target, new Vector3(0f, 5.3f, -16.5f),     new Vector3(0f, 2f, 0f),      62f, false),
                new AllavoCamera.Shot(3.9f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),         new Vector3(0f, 2f, 0f),      64f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),       new Vector3(0f, 2f, 0f),      64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "HakuBody"; MoonCore and MoonAt read coreHeight, fall,
        /// impact and moonRadius, and HakuMirror reads the mirror keys.
        /// </summary>
        private static AllavoCombo IceMoonCombo()
        {
            var combo = new AllavoCombo
            {
                id = IceMoon, a = "SasukeRinneganBody", b = "HakuBody",
                duration = 4.8f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["mirrors"]       = 0.05f;
            combo.numbers["cast"]          = 0.6f;
            combo.numbers["pull"]          = 1f;
            combo.numbers["pullGap"]       = 0.08f;
            combo.numbers["pullTime"]      = 0.6f;
            combo.numbers["freeze"]        = 2.3f;
            // The moon stays at its core until fall (2.8) and reaches its low point at impact
            // (3.3), speeding up over the 0.5 between them.
            combo.numbers["fall"]          = 2.8f;
            combo.numbers["impact"]        = 3.3f;
            combo.numbers["burst"]         = 3.5f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["sasukeSide"]    = -2.2f;
            combo.numbers["hakuSide"]      = 2.2f;
            // Ten mirrors at 18 + 36 × i degrees, 8 out, centred 1.7 up (scale 1).
            combo.numbers["mirrorCount"]   = 10f;
            combo.numbers["mirrorRadius"]  = 8f;
            combo.numbers["mirrorTurn"]    = 18f;
            combo.numbers["mirrorScale"]   = 1f;
            // With no ceiling within 14, the core sits 11 above the target, and the fall ends 0.6
            // × 3.3 = 1.98 above it; moonSize and fieldRadius are read by no helper here.
            combo.numbers["coreHeight"]    = 11f;
            combo.numbers["fieldRadius"]   = 16f;
            combo.numbers["moonSize"]      = 6f;
            combo.numbers["moonRadius"]    = 3.3f;
            combo.numbers["needleWaves"]   = 5f;
            combo.numbers["needleDamage"]  = 0.8f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -6f),           new Vector3(0f, 3f, 9f),       60f, true),
                new AllavoCamera.Shot(0.58f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.3f, -6.5f),       new Vector3(0f, 3.5f, 9f),     61f, false),
                new AllavoCamera.Shot(0.6f,  AllavoCamera.Anchor.A,      new Vector3(-1.6f, 1.8f, 2.6f),     new Vector3(0.5f, 1.8f, 0f),   44f, true),
                new AllavoCamera.Shot(0.98f, AllavoCamera.Anchor.A,      new Vector3(-1.5f, 1.85f, 2.4f),    new Vector3(0.5f, 1.9f, 0f),   44f, false),
                new AllavoCamera.Shot(1f,    AllavoCamera.Anchor.Target, new Vector3(-9f, 1.5f, -9f),        new Vector3(0f, 7f, 0f),       66f, true),
                new AllavoCamera.Shot(2.25f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 1.6f, -9.5f),    new Vector3(0f, 9f, 0f),       66f, false),
                new AllavoCamera.Shot(2.27f, AllavoCamera.Anchor.Target, new Vector3(6f, 9f, -8f),           new Vector3(0f, 10.5f, 0f),    56f, true),
                new AllavoCamera.Shot(2.78f, AllavoCamera.Anchor.Target, new Vector3(6.3f, 9.3f, -8.4f),     new Vector3(0f, 10.5f, 0f),    56f, false),
                new AllavoCamera.Shot(2.8f,  AllavoCamera.Anchor.Target, new Vector3(-13f, 4f, -11f),        new Vector3(0f, 5f, 0f),       62f, true),
                new AllavoCamera.Shot(3.43f, AllavoCamera.Anchor.Target, new Vector3(-13.5f, 4.3f, -11.5f),  new Vector3(0f, 2.5f, 0f),     62f, false),
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 2f, 0f),       64f, true),
                new AllavoCamera.Shot(4.8f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 2f, 0f),       64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "ZabuzaBody" and "HakuBody"; IceDragonApex reads apexBack and apexHeight.
        /// </summary>
        private static AllavoCombo IceDragonCombo()
        {
            var combo = new AllavoCombo
            {
                id = IceDragon, a = "ZabuzaBody", b = "HakuBody",
                duration = 4.9f, damageCoefficient = 25f, radius = 16f,
            };

            combo.numbers["dome"]          = 0.05f;
            // dragon, freeze, dive, leap and burst each fall on a shot flagged true.
            combo.numbers["dragon"]        = 0.85f;
            combo.numbers["freeze"]        = 1.9f;
            combo.numbers["dive"]          = 2.5f;
            combo.numbers["impact"]        = 2.85f;
            combo.numbers["needles"]       = 3.05f;
            combo.numbers["leap"]          = 3.45f;
            combo.numbers["burst"]         = 4.15f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["zabuzaSide"]    = -2.2f;
            combo.numbers["hakuSide"]      = 2.2f;
            combo.numbers["domeRadius"]    = 7.5f;
            // The apex is 2 against forward and 11 up from the target; diveTime 0.35 equals impact
            // − dive, 2.85 − 2.5.
            combo.numbers["apexBack"]      = 2f;
            combo.numbers["apexHeight"]    = 11f;
            combo.numbers["diveTime"]      = 0.35f;
            combo.numbers["impactRadius"]  = 7.5f;
            combo.numbers["impactDamage"]  = 6f;
            // Six waves 0.08 apart from needles at 3.05 put the sixth at 3.05 + 0.08 × 5 = 3.45,
            // the same time as leap.
            combo.numbers["needleWaves"]   = 6f;
            combo.numbers["needleDamage"]  = 1f;
            combo.numbers["needleGap"]     = 0.08f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -5.5f),       new Vector3(0f, 2f, 9f),       60f, true),
                new AllavoCamera.Shot(0.82f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.8f, -6.5f),       new Vector3(0f, 2.6f, 9f),     62f, false),
                new AllavoCamera.Shot(0.85f, AllavoCamera.Anchor.A,      new Vector3(-2.6f, 2.2f, 3.2f),     new Vector3(0.6f, 2.6f, 0f),   50f, true),
                new AllavoCamera.Shot(1.28f, AllavoCamera.Anchor.A,      new Vector3(-2.4f, 2.4f, 3f),       new Vector3(0.6f, 3f, 0f),     50f, false),
                new AllavoCamera.Shot(1.3f,  AllavoCamera.Anchor.Mid,    new Vector3(-6f, 1f, 1f),           new Vector3(0f, 8f, 6f),       66f, true),
                new AllavoCamera.Shot(1.87f, AllavoCamera.Anchor.Mid,    new Vector3(-6.5f, 1f, 0.5f),       new Vector3(0f, 10f, 6.5f),    66f, false),
                new AllavoCamera.Shot(1.9f,  AllavoCamera.Anchor.B,      new Vector3(1.1f, 1.5f, 2f),        new Vector3(0f, 1.4f, 0f),     38f, true),
                new AllavoCamera.Shot(2.2f,  AllavoCamera.Anchor.B,      new Vector3(1f, 1.5f, 1.8f),        new Vector3(0f, 1.45f, 0f),    36f, false),
                new AllavoCamera.Shot(2.22f, AllavoCamera.Anchor.Mid,    new Vector3(5f, 1.2f, -1f),         new Vector3(0f, 10f, 5.5f),    62f, true),
                new AllavoCamera.Shot(2.48f, AllavoCamera.Anchor.Mid,    new Vector3(5.5f, 1.3f, -1.5f),     new Vector3(0f, 9f, 6f),       62f, false),
                new AllavoCamera.Shot(2.5f,  AllavoCamera.Anchor.Target, new Vector3(-15f, 7f, -10f),        new Vector3(0f, 3f, 0f),       62f, true),
                new AllavoCamera.Shot(3.42f, AllavoCamera.Anchor.Target, new Vector3(-16f, 8f, -11f),        new Vector3(0f, 2.5f, 0f),     62f, false),
                new AllavoCamera.Shot(3.45f, AllavoCamera.Anchor.Target, new Vector3(9f, 3f, -11f),          new Vector3(0f, 2.5f, -3f),    56f, true),
                new AllavoCamera.Shot(4.12f, AllavoCamera.Anchor.Target, new Vector3(9.5f, 3.4f, -11.5f),    new Vector3(0f, 2f, -1f),      56f, false),
                new AllavoCamera.Shot(4.15f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 2f, 0f),       64f, true),
                new AllavoCamera.Shot(4.9f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 2f, 0f),       64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoShippudenBody" and "ZabuzaBody"; PrisonCenter reads prisonHeight.
        /// </summary>
        private static AllavoCombo WhirlpoolPrisonCombo()
        {
            var combo = new AllavoCombo
            {
                id = WhirlpoolPrison, a = "NarutoShippudenBody", b = "ZabuzaBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["seal"]          = 0.3f;
            combo.numbers["prison"]        = 0.55f;
            combo.numbers["prisonTicks"]   = 3f;
            // form, dash, plunge and geyser each fall on a shot flagged true, and prison (0.55)
            // falls just after the pair that opens at 0.52.
            combo.numbers["form"]          = 0.9f;
            combo.numbers["dash"]          = 1.85f;
            combo.numbers["plunge"]        = 2.25f;
            combo.numbers["geyser"]        = 3.35f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["narutoSide"]    = -2.2f;
            combo.numbers["zabuzaSide"]    = 2.2f;
            // The prison centre sits 1.7 above the target point; prisonRadius and the other keys
            // are read by no helper here.
            combo.numbers["prisonHeight"]  = 1.7f;
            combo.numbers["prisonRadius"]  = 3.3f;
            combo.numbers["prisonDamage"]  = 0.8f;
            combo.numbers["plungeShort"]   = 3.2f;
            combo.numbers["whirlTicks"]    = 5f;
            combo.numbers["whirlDamage"]   = 0.8f;
            combo.numbers["geyserHeight"]  = 14f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -5.5f),       new Vector3(0f, 1.8f, 9f),    60f, true),
                new AllavoCamera.Shot(0.5f,  AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6f),       new Vector3(0f, 2f, 9f),      60f, false),
                new AllavoCamera.Shot(0.52f, AllavoCamera.Anchor.Target, new Vector3(7f, 1.6f, -6.5f),     new Vector3(0f, 1.8f, 0f),    54f, true),
                new AllavoCamera.Shot(0.88f, AllavoCamera.Anchor.Target, new Vector3(7.3f, 1.7f, -6.8f),   new Vector3(0f, 1.8f, 0f),    54f, false),
                new AllavoCamera.Shot(0.9f,  AllavoCamera.Anchor.A,      new Vector3(-2.2f, 1.7f, 3f),     new Vector3(0.6f, 1.2f, 0f),  48f, true),
                new AllavoCamera.Shot(1.83f, AllavoCamera.Anchor.A,      new Vector3(-2f, 1.8f, 2.7f),     new Vector3(0.6f, 1.3f, 0f),  46f, false),
                new AllavoCamera.Shot(1.85f, AllavoCamera.Anchor.Target, new Vector3(-8f, 2f, -5f),        new Vector3(0f, 1.6f, -2f),   58f, true),
                new AllavoCamera.Shot(2.23f, AllavoCamera.Anchor.Target, new Vector3(-8.2f, 2.1f, -4f),    new Vector3(0f, 1.7f, -1f),   58f, false),
                new AllavoCamera.Shot(2.25f, AllavoCamera.Anchor.Target, new Vector3(2.5f, 1.2f, -9f),     new Vector3(0f, 2.2f, 0f),    60f, true),
                new AllavoCamera.Shot(3.33f, AllavoCamera.Anchor.Target, new Vector3(3f, 1.3f, -9.6f),     new Vector3(0f, 2.6f, 0f),    60f, false),
                new AllavoCamera.Shot(3.35f, AllavoCamera.Anchor.Target, new Vector3(-12f, 2f, -12f),      new Vector3(0f, 7f, 0f),      66f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(-13f, 2.4f, -13f),    new Vector3(0f, 9f, 0f),      66f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSageBody" and "ZabuzaBody"; MistStrikeCount, MistStrikeTime and
        /// MistStrikeSpot read its strike keys.
        /// </summary>
        private static AllavoCombo MistKumiteCombo()
        {
            var combo = new AllavoCombo
            {
                id = MistKumite, a = "NarutoSageBody", b = "ZabuzaBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["mist"]          = 0.05f;
            combo.numbers["sense"]         = 0.45f;
            combo.numbers["mark"]          = 1f;
            combo.numbers["vanish"]        = 1.2f;
            // Eight strikes from 1.5 every 0.26 run from 1.5 to 3.32, on a ring 2.6 around the
            // target, 135 degrees further each time from 30 off straight back.
            combo.numbers["strikes"]       = 1.5f;
            combo.numbers["strikeGap"]     = 0.26f;
            combo.numbers["strikeCount"]   = 8f;
            combo.numbers["strikeRadius"]  = 2.6f;
            combo.numbers["strikeTurn0"]   = 30f;
            combo.numbers["strikeTurn"]    = 135f;
            combo.numbers["strikeDamage"]  = 1.2f;
            combo.numbers["strikeReach"]   = 4f;
            // drop (3.55) and last (3.95) open the last two shot pairs.
            combo.numbers["drop"]          = 3.55f;
            combo.numbers["last"]          = 3.95f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["sageSide"]      = -2.2f;
            combo.numbers["zabuzaSide"]    = 2.2f;
            combo.numbers["mistRadius"]    = 12f;
            combo.numbers["sageLast"]      = 2.4f;
            combo.numbers["dropHeight"]    = 9f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.4f, -6f),        new Vector3(0f, 1.6f, 9f),   60f, true),
                new AllavoCamera.Shot(0.43f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.8f, -6.8f),      new Vector3(0f, 1.6f, 9f),   62f, false),
                new AllavoCamera.Shot(0.45f, AllavoCamera.Anchor.A,      new Vector3(-2.8f, 2.4f, 4.6f),    new Vector3(0f, 1.1f, 0f),   48f, true),
                new AllavoCamera.Shot(0.98f, AllavoCamera.Anchor.A,      new Vector3(-2.6f, 2.3f, 4.3f),    new Vector3(0f, 1.1f, 0f),   46f, false),
                new AllavoCamera.Shot(1f,    AllavoCamera.Anchor.Target, new Vector3(4f, 3f, -8f),          new Vector3(0f, 1.5f, 0f),   50f, true),
                new AllavoCamera.Shot(1.48f, AllavoCamera.Anchor.Target, new Vector3(4.4f, 3.2f, -8.6f),    new Vector3(0f, 1.5f, 0f),   50f, false),
                new AllavoCamera.Shot(1.5f,  AllavoCamera.Anchor.Target, new Vector3(-10f, 7f, -8f),        new Vector3(0f, 1f, 0f),     60f, true),
                new AllavoCamera.Shot(2.5f,  AllavoCamera.Anchor.Target, new Vector3(-11f, 7.5f, -5.5f),    new Vector3(0f, 1f, 0f),     60f, false),
                new AllavoCamera.Shot(2.52f, AllavoCamera.Anchor.Target, new Vector3(-6f, 1.6f, -6f),       new Vector3(0f, 1.4f, 0f),   54f, true),
                new AllavoCamera.Shot(3.53f, AllavoCamera.Anchor.Target, new Vector3(-6.4f, 1.7f, -5f),     new Vector3(0f, 1.5f, 0f),   54f, false),
                new AllavoCamera.Shot(3.55f, AllavoCamera.Anchor.Target, new Vector3(-3f, 1.2f, -7.5f),     new Vector3(0f, 4.5f, 0f),   62f, true),
                new AllavoCamera.Shot(3.93f, AllavoCamera.Anchor.Target, new Vector3(-3.2f, 1.3f, -7.8f),   new Vector3(0f, 2f, 0f),     62f, false),
                new AllavoCamera.Shot(3.95f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -19f),         new Vector3(0f, 2f, 0f),     64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -21f),       new Vector3(0f, 2f, 0f),     64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeShippudenBody" and "ZabuzaBody"; IceDragonApex and WaterKirinClouds read
        /// apexBack, apexHeight and cloudsOver.
        /// </summary>
        private static AllavoCombo WaterKirinCombo()
        {
            var combo = new AllavoCombo
            {
                id = WaterKirin, a = "SasukeShippudenBody", b = "ZabuzaBody",
                duration = 4.7f, damageCoefficient = 25f, radius = 15f,
            };

            // The keys are not in time order (kirin at 0.6 is listed after hold at 1.4); numbers
            // is read by key, so this has no effect.
            combo.numbers["dragon"]        = 0.35f;
            combo.numbers["hold"]          = 1.4f;
            combo.numbers["kirin"]         = 0.6f;
            combo.numbers["charge"]        = 1.65f;
            combo.numbers["boltTicks"]     = 3f;
            // dive (2.35) to impact (2.7) is 0.35, the same as diveTime.
            combo.numbers["dive"]          = 2.35f;
            combo.numbers["impact"]        = 2.7f;
            combo.numbers["flood"]         = 2.85f;
            combo.numbers["floodTicks"]    = 4f;
            combo.numbers["leap"]          = 3.3f;
            combo.numbers["burst"]         = 3.9f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["sasukeSide"]    = 2.2f;
            combo.numbers["zabuzaSide"]    = -2.2f;
            // The apex is 1 against forward and 12 up, and the clouds are 13 above that, 25 above
            // the target.
            combo.numbers["apexBack"]      = 1f;
            combo.numbers["apexHeight"]    = 12f;
            combo.numbers["cloudsOver"]    = 13f;
            combo.numbers["diveTime"]      = 0.35f;
            combo.numbers["boltDamage"]    = 0.6f;
            combo.numbers["impactRadius"]  = 8f;
            combo.numbers["impactDamage"]  = 6f;
            combo.numbers["floodRadius"]   = 11f;
            combo.numbers["floodDamage"]   = 0.8f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -5.5f),         new Vector3(0f, 3f, 9f),        60f, true),
                new AllavoCamera.Shot(0.58f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6f),         new Vector3(0f, 4.5f, 9f),      62f, false),
                new AllavoCamera.Shot(0.6f,  AllavoCamera.Anchor.A,      new Vector3(0.8f, 1.6f, 3f),        new Vector3(-0.1f, 2f, 0f),     46f, true),
                new AllavoCamera.Shot(1.13f, AllavoCamera.Anchor.A,      new Vector3(0.75f, 1.6f, 2.8f),     new Vector3(-0.1f, 2.4f, 0f),   46f, false),
                new AllavoCamera.Shot(1.15f, AllavoCamera.Anchor.Mid,    new Vector3(-6f, 1f, 1f),           new Vector3(0f, 11f, 8f),       68f, true),
                new AllavoCamera.Shot(2.33f, AllavoCamera.Anchor.Mid,    new Vector3(-6.5f, 1.1f, 0.5f),     new Vector3(0f, 11.5f, 8.5f),   68f, false),
                new AllavoCamera.Shot(2.35f, AllavoCamera.Anchor.Target, new Vector3(13f, 6f, -10f),         new Vector3(0f, 3f, 0f),        62f, true),
                new AllavoCamera.Shot(3.28f, AllavoCamera.Anchor.Target, new Vector3(13.5f, 6.5f, -10.5f),   new Vector3(0f, 1.5f, 0f),      62f, false),
                new AllavoCamera.Shot(3.3f,  AllavoCamera.Anchor.Target, new Vector3(-9f, 3f, -11f),         new Vector3(0f, 2.5f, -3f),     56f, true),
                new AllavoCamera.Shot(3.88f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 3.4f, -11.5f),   new Vector3(0f, 2f, -1f),       56f, false),
                new AllavoCamera.Shot(3.9f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 2f, 0f),        64f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 2f, 0f),        64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeMangekyouBody" and "ZabuzaBody"; FlameBurnCount, FlameBurnTime,
        /// KagutsuchiCount, KagutsuchiWay and SilentKillSpot read its burn, stake and
        /// behindDistance keys.
        /// </summary>
        private static AllavoCombo UnquenchedFlamesCombo()
        {
            var combo = new AllavoCombo
            {
                id = UnquenchedFlames, a = "SasukeMangekyouBody", b = "ZabuzaBody",
                duration = 4.6f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["eye"]           = 0.3f;
            combo.numbers["ignite"]        = 0.75f;
            combo.numbers["dragon"]        = 0.55f;
            combo.numbers["impact"]        = 1.75f;
            combo.numbers["vanish"]        = 2.05f;
            // Four burns from 2.2 every 0.3 run from 2.2 to 3.1 through FlameBurnTime.
            combo.numbers["burns"]         = 2.2f;
            combo.numbers["burnGap"]       = 0.3f;
            combo.numbers["burnCount"]     = 4f;
            // kagutsuchi and strike share the time 3.35, which the shot pair at 3.35 opens on.
            combo.numbers["kagutsuchi"]    = 3.35f;
            combo.numbers["strike"]        = 3.35f;
            combo.numbers["last"]          = 3.7f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["takaSide"]      = 2.2f;
            combo.numbers["zabuzaSide"]    = -2.2f;
            combo.numbers["apexBack"]      = 5f;
            combo.numbers["apexHeight"]    = 7f;
            combo.numbers["igniteDamage"]  = 1.5f;
            combo.numbers["igniteRadius"]  = 4f;
            combo.numbers["impactDamage"]  = 5f;
            combo.numbers["impactRadius"]  = 7f;
            combo.numbers["steamRadius"]   = 13f;
            combo.numbers["burnDamage"]    = 0.8f;
            combo.numbers["burnRadius"]    = 5f;
            // Seven stakes at 15 + 51.4 × i degrees; even stakes lean 55 degrees from vertical and
            // odd ones 38.5.
            combo.numbers["stakeCount"]    = 7f;
            combo.numbers["stakeLength"]   = 6f;
            combo.numbers["stakeLean"]     = 55f;
            // behindDistance 3: SilentKillSpot grounds a spot 3 along forward, past the target.
            combo.numbers["behindDistance"] = 3f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -6f),           new Vector3(0f, 2.5f, 9f),   60f, true),
                new AllavoCamera.Shot(0.28f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6.4f),       new Vector3(0f, 2.5f, 9f),   60f, false),
                new AllavoCamera.Shot(0.3f,  AllavoCamera.Anchor.A,      new Vector3(-0.5f, 1.75f, 2.7f),    new Vector3(0f, 1.5f, 0f),   36f, true),
                new AllavoCamera.Shot(0.73f, AllavoCamera.Anchor.A,      new Vector3(-0.45f, 1.75f, 2.5f),   new Vector3(0f, 1.5f, 0f),   34f, false),
                new AllavoCamera.Shot(0.75f, AllavoCamera.Anchor.Target, new Vector3(-10f, 3f, -8f),         new Vector3(0f, 3f, 0f),     60f, true),
                new AllavoCamera.Shot(1.73f, AllavoCamera.Anchor.Target, new Vector3(-10.5f, 3.2f, -8.5f),   new Vector3(0f, 2.4f, 0f),   60f, false),
                new AllavoCamera.Shot(1.75f, AllavoCamera.Anchor.Target, new Vector3(10f, 2f, -8f),          new Vector3(0f, 2f, 0f),     60f, true),
                new AllavoCamera.Shot(2.98f, AllavoCamera.Anchor.Target, new Vector3(9f, 1.8f, -7f),         new Vector3(0f, 1.8f, 0f),   58f, false),
                new AllavoCamera.Shot(3f,    AllavoCamera.Anchor.Target, new Vector3(4f, 1.7f, -5f),         new Vector3(0f, 1.7f, 0f),   54f, true),
                new AllavoCamera.Shot(3.33f, AllavoCamera.Anchor.Target, new Vector3(3.7f, 1.7f, -4.6f),     new Vector3(0f, 1.8f, 0f),   54f, false),
                new AllavoCamera.Shot(3.35f, AllavoCamera.Anchor.Target, new Vector3(-11f, 3f, 2f),          new Vector3(0f, 2.5f, 0f),   60f, true),
                new AllavoCamera.Shot(3.68f, AllavoCamera.Anchor.Target, new Vector3(-11.4f, 3.2f, 2.2f),    new Vector3(0f, 2.2f, 0f),   60f, false),
                new AllavoCamera.Shot(3.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -19f),          new Vector3(0f, 2.5f, 0f),   64f, true),
                new AllavoCamera.Shot(4.6f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -21f),        new Vector3(0f, 2.5f, 0f),   64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "MinatoBody" and "ZabuzaBody"; FlashMarkPoint, FlashHopCount, FlashHopTime,
        /// FlashHop and FlashCatchPoint read its mark, hop and catch keys.
        /// </summary>
        private static AllavoCombo FlashCleaverCombo()
        {
            var combo = new AllavoCombo
            {
                id = FlashCleaver, a = "MinatoBody", b = "ZabuzaBody",
                duration = 4.7f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["throw"]         = 0.35f;
            combo.numbers["kunai"]         = 0.55f;
            combo.numbers["marked"]        = 0.85f;
            // Six hops from 1.05 every 0.3 run from 1.05 to 2.55 through FlashHopTime; hopTravel
            // is read by no helper here.
            combo.numbers["hops"]          = 1.05f;
            combo.numbers["hopGap"]        = 0.3f;
            combo.numbers["hopCount"]      = 6f;
            combo.numbers["hopTravel"]     = 0.2f;
            combo.numbers["toss"]          = 2.9f;
            combo.numbers["leap"]          = 3.1f;
            combo.numbers["catch"]         = 3.5f;
            combo.numbers["slam"]          = 3.95f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["minatoSide"]    = -2.2f;
            combo.numbers["zabuzaSide"]    = 2.2f;
            combo.numbers["markBack"]      = 4.5f;
            combo.numbers["markHeight"]    = 1.8f;
            // Hops cross the target 13 long at 1.3 up (1.9 on odd hops), on headings 60, 210, 0,
            // 150, 300 and 90.
            combo.numbers["hopRadius"]     = 6.5f;
            combo.numbers["hopHeight"]     = 1.3f;
            combo.numbers["hopTurn0"]      = 60f;
            combo.numbers["hopTurn"]       = 150f;
            // The catch point is 9 above the target; the damage keys are read by no helper here.
            combo.numbers["catchHeight"]   = 9f;
            combo.numbers["cutDamage"]     = 1.5f;
            combo.numbers["cutRadius"]     = 4f;
            combo.numbers["flashDamage"]   = 0.8f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -5.5f),         new Vector3(0f, 1.8f, 9f),   60f, true),
                new AllavoCamera.Shot(0.53f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6f),         new Vector3(0f, 1.9f, 9f),   60f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.A,      new Vector3(-2.4f, 1.8f, 3f),       new Vector3(1f, 1.6f, 4f),   52f, true),
                new AllavoCamera.Shot(1.03f, AllavoCamera.Anchor.A,      new Vector3(-2.3f, 1.9f, 2.8f),     new Vector3(1f, 1.7f, 4f),   52f, false),
                new AllavoCamera.Shot(1.05f, AllavoCamera.Anchor.Target, new Vector3(0f, 14f, -6f),          new Vector3(0f, 0.5f, 0f),   66f, true),
                new AllavoCamera.Shot(2.05f, AllavoCamera.Anchor.Target, new Vector3(1f, 14.5f, -6.5f),      new Vector3(0f, 0.5f, 0f),   66f, false),
                new AllavoCamera.Shot(2.07f, AllavoCamera.Anchor.Target, new Vector3(10f, 2f, -8f),          new Vector3(0f, 1.6f, 0f),   60f, true),
                new AllavoCamera.Shot(2.88f, AllavoCamera.Anchor.Target, new Vector3(10.4f, 2.2f, -8.4f),    new Vector3(0f, 1.8f, 0f),   60f, false),
                new AllavoCamera.Shot(2.9f,  AllavoCamera.Anchor.Target, new Vector3(-9f, 1.5f, -9f),        new Vector3(0f, 6.5f, 0f),   64f, true),
                new AllavoCamera.Shot(3.93f, AllavoCamera.Anchor.Target, new Vector3(-9.5f, 1.6f, -9.5f),    new Vector3(0f, 3f, 0f),     64f, false),
                new AllavoCamera.Shot(3.95f, AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 2f, 0f),     64f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 2f, 0f),     64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "NarutoSixPathsBody" and "ZabuzaBody"; TruthHilt, TruthOrbPlace and TruthOrbHit
        /// read its blade, orb and fall keys.
        /// </summary>
        private static AllavoCombo TruthCleaverCombo()
        {
            var combo = new AllavoCombo
            {
                id = TruthCleaver, a = "NarutoSixPathsBody", b = "ZabuzaBody",
                duration = 4.7f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["orbs"]          = 0.45f;
            // Nine orb hits from 0.85 every 0.06 run from 0.85 to 1.33.
            combo.numbers["orbHits"]       = 0.85f;
            combo.numbers["orbGap"]        = 0.06f;
            combo.numbers["forge"]         = 1.75f;
            combo.numbers["mount"]         = 2.05f;
            // Between fall (2.75) and impact (3.2), the hilt drops from 20.5 to 9.5 above the
            // target over 0.45.
            combo.numbers["fall"]          = 2.75f;
            combo.numbers["impact"]        = 3.2f;
            combo.numbers["jump"]          = 3.75f;
            combo.numbers["standDistance"] = 11f;
            combo.numbers["narutoSide"]    = -2.2f;
            combo.numbers["zabuzaSide"]    = 2.2f;
            // A blade 12 long, hung 8.5 up and sunk 2.5 at impact; the orbs zigzag 0.9 to either
            // side of it.
            combo.numbers["bladeLength"]   = 12f;
            combo.numbers["hangHeight"]    = 8.5f;
            combo.numbers["sink"]          = 2.5f;
            combo.numbers["orbSpread"]     = 0.9f;
            combo.numbers["orbDamage"]     = 0.7f;
            combo.numbers["orbRadius"]     = 4f;

            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -5.5f),         new Vector3(0f, 3f, 9f),     62f, true),
                new AllavoCamera.Shot(0.43f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6f),         new Vector3(0f, 3.5f, 9f),   62f, false),
                new AllavoCamera.Shot(0.45f, AllavoCamera.Anchor.Target, new Vector3(-11f, 3f, -7f),         new Vector3(0f, 4f, 0f),     64f, true),
                new AllavoCamera.Shot(1.73f, AllavoCamera.Anchor.Target, new Vector3(-11.5f, 3.5f, -7.5f),   new Vector3(0f, 8f, 0f),     66f, false),
                new AllavoCamera.Shot(1.75f, AllavoCamera.Anchor.Target, new Vector3(6f, 2.6f, -12f),        new Vector3(0f, 14f, 0f),    72f, true),
                new AllavoCamera.Shot(2.73f, AllavoCamera.Anchor.Target, new Vector3(6.4f, 2.7f, -12.5f),    new Vector3(0f, 16f, 0f),    72f, false),
                new AllavoCamera.Shot(2.75f, AllavoCamera.Anchor.Target, new Vector3(-14f, 5f, -12f),        new Vector3(0f, 8f, 0f),     66f, true),
                new AllavoCamera.Shot(3.18f, AllavoCamera.Anchor.Target, new Vector3(-14.5f, 5f, -12.5f),    new Vector3(0f, 4f, 0f),     66f, false),
                new AllavoCamera.Shot(3.2f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 4f, 0f),     64f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 4f, 0f),     64f, false),
            };
            return combo;
        }

        /// <summary>
        /// Pair "SasukeRinneganBody" and "ZabuzaBody"; ExecutionCount, ExecutionTime, ExecutionSpot
        /// and ExecutionBehind read its swap, spot and behind keys. It is last in all, at index 35.
        /// </summary>
        private static AllavoCombo ExecutionSwapCombo()
        {
            var combo = new AllavoCombo
            {
                id = ExecutionSwap, a = "SasukeRinneganBody", b = "ZabuzaBody",
                duration = 4.7f, damageCoefficient = 25f, radius = 15f,
            };

            combo.numbers["clones"]        = 0.25f;
            combo.numbers["eye"]           = 0.55f;
            // Six swaps from 0.95 every 0.36 run from 0.95 to 2.75, followed by chidori at 3 and
            // last at 3.25.
            combo.numbers["swaps"]         = 0.95f;
            combo.numbers["swapGap"]       = 0.36f;
            combo.numbers["swapCount"]     = 6f;
            combo.numbers["chidori"]       = 3f;
            combo.numbers["last"]          = 3.25f;
            combo.numbers["hit"]           = 3.7f;
            combo.numbers["standDistance"] = 10f;
            combo.numbers["sasukeSide"]    = -2.2f;
            combo.numbers["zabuzaSide"]    = 2.2f;
            // Swap spots 2.6 from the target at 200 + 137 × k degrees; behindDistance 5 feeds
            // ExecutionBehind.
            combo.numbers["spotRadius"]    = 2.6f;
            combo.numbers["spotTurn0"]     = 200f;
            combo.numbers["spotTurn"]      = 137f;
            combo.numbers["behindDistance"] = 5f;
            combo.numbers["cutDamage"]     = 3f;
            combo.numbers["cutRadius"]     = 4.5f;

            // The shots at 3 and 3.23 are identical, holding still across chidori.
            combo.shots = new[]
            {
                new AllavoCamera.Shot(0f,    AllavoCamera.Anchor.Mid,    new Vector3(0f, 3f, -5.5f),         new Vector3(0f, 1.8f, 9f),   60f, true),
                new AllavoCamera.Shot(0.53f, AllavoCamera.Anchor.Mid,    new Vector3(0f, 3.2f, -6f),         new Vector3(0f, 1.9f, 9f),   60f, false),
                new AllavoCamera.Shot(0.55f, AllavoCamera.Anchor.A,      new Vector3(-0.5f, 1.75f, 2.7f),    new Vector3(0f, 1.5f, 0f),   36f, true),
                new AllavoCamera.Shot(0.93f, AllavoCamera.Anchor.A,      new Vector3(-0.45f, 1.75f, 2.5f),   new Vector3(0f, 1.5f, 0f),   34f, false),
                new AllavoCamera.Shot(0.95f, AllavoCamera.Anchor.Target, new Vector3(-7f, 8f, -7f),          new Vector3(0f, 1f, 0f),     58f, true),
                new AllavoCamera.Shot(2.03f, AllavoCamera.Anchor.Target, new Vector3(-8f, 8.5f, -5f),        new Vector3(0f, 1f, 0f),     58f, false),
                new AllavoCamera.Shot(2.05f, AllavoCamera.Anchor.Target, new Vector3(8f, 3f, -7f),           new Vector3(0f, 1.4f, 0f),   56f, true),
                new AllavoCamera.Shot(2.98f, AllavoCamera.Anchor.Target, new Vector3(8.4f, 3.2f, -5.5f),     new Vector3(0f, 1.4f, 0f),   56f, false),
                new AllavoCamera.Shot(3f,    AllavoCamera.Anchor.A,      new Vector3(1f, 2f, -3.4f),         new Vector3(0f, 1.4f, 8f),   54f, true),
                new AllavoCamera.Shot(3.23f, AllavoCamera.Anchor.A,      new Vector3(1f, 2f, -3.4f),         new Vector3(0f, 1.4f, 8f),   54f, false),
                new AllavoCamera.Shot(3.25f, AllavoCamera.Anchor.Target, new Vector3(-10f, 3f, 2f),          new Vector3(0f, 2f, 0f),     58f, true),
                new AllavoCamera.Shot(3.68f, AllavoCamera.Anchor.Target, new Vector3(-10.4f, 3.2f, 2.2f),    new Vector3(0f, 1.8f, 0f),   58f, false),
                new AllavoCamera.Shot(3.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6f, -20f),          new Vector3(0f, 2f, 0f),     64f, true),
                new AllavoCamera.Shot(4.7f,  AllavoCamera.Anchor.Target, new Vector3(0f, 6.6f, -22f),        new Vector3(0f, 2f, 0f),     64f, false),
            };
            return combo;
        }
    }
}
