/*
 * Declares string key constants in five groups: checks, counts, places, shared keys and signals.
 * Each value has the form Owner.Name. The owner in a value does not always match the constant's
 * name; TakaMarked, for example, holds a SasukeMangekyou key. Code that compares keys must
 * therefore go by the value and not by the constant's name.
 */
namespace DravaRio
{
    /// <summary>
    /// Because these are const, each value is compiled into every assembly that uses it. Changing a
    /// value therefore needs those assemblies rebuilt too.
    /// </summary>
    public static class AllavoChecks
    {
        public const string TakaMarked = "SasukeMangekyou.Marked";
        public const string AmaterasuBurning = "SasukeMangekyou.Burning";
        public const string SageMeditating = "NarutoSage.Meditating";
        public const string NarutoClone = "NarutoShippuden.Clone";
        public const string MinatoMarked = "Minato.Marked";
        public const string MinatoFormulaClaim = "Minato.FormulaClaim";
        public const string RinneganBurning = "SasukeRinnegan.Burning";
        public const string HakuChilled = "Haku.Chilled";
        public const string SasukeShippudenElectrified = "SasukeShippuden.Electrified";
        public const string ZabuzaMisted = "Zabuza.Misted";
        public const string ZabuzaDemon = "Zabuza.Demon";
        public const string RinneganChibakuHeld = "SasukeRinnegan.ChibakuHeld";
    }
    /// <summary>
    /// Holds a single key so far.
    /// </summary>
    public static class AllavoCounts
    {
        public const string MinatoSeals = "Minato.Seals";
    }
    public static class AllavoPlaces
    {
        public const string MinatoKunai = "Minato.Kunai";
        public const string HakuMirrors = "Haku.Mirrors";
        public const string ZabuzaMists = "Zabuza.Mists";
        public const string NarutoSixPathsMirrorOrb = "NarutoSixPaths.MirrorOrb";
    }
    /// <summary>
    /// TakaBlackFlames and RinneganBlackFlames differ only in the owner part, so the owner is what
    /// keeps the two keys apart.
    /// </summary>
    public static class AllavoShared
    {
        public const string SageKumiteWave = "NarutoSage.KumiteWave";
        public const string SageEnergyStreak = "NarutoSage.EnergyStreak";
        public const string TakaSharinganFlash = "SasukeMangekyou.SharinganFlash";
        public const string MinatoFlash = "Minato.Flash";
        public const string MinatoSeal = "Minato.Seal";
        public const string NarutoSixPathsOrbBurst = "NarutoSixPaths.OrbBurst";
        public const string RinneganBlackFlames = "SasukeRinnegan.BlackFlames";
        public const string SasukeBolt = "SasukeShippuden.Bolt";
        public const string HakuShatter = "Haku.Shatter";
        public const string TakaBlackFlames = "SasukeMangekyou.BlackFlames";
    }
    /// <summary>
    /// The largest group. SasukeShippudenFinisher and SasukeShippudenFinisherHit are separate keys,
    /// one being the other with Hit added, so comparisons must use the whole value.
    /// </summary>
    public static class AllavoSignals
    {
        public const string SasukeShippudenFinisher = "SasukeShippuden.Finisher";
        public const string NarutoCloneGone = "NarutoShippuden.CloneGone";
        public const string TakaPerfectDodge = "SasukeMangekyou.PerfectDodge";
        public const string SageEnergyGained = "NarutoSage.EnergyGained";
        public const string SageKumiteHit = "NarutoSage.KumiteHit";
        public const string SasukeShippudenFinisherHit = "SasukeShippuden.FinisherHit";
        public const string MinatoAtClone = "Minato.AtClone";
        public const string NarutoSixPathsVolley = "NarutoSixPaths.Volley";
        public const string NarutoSixPathsOrbLanded = "NarutoSixPaths.OrbLanded";
        public const string NarutoSixPathsOrbStruck = "NarutoSixPaths.OrbStruck";
        public const string NarutoSixPathsShurikenHit = "NarutoSixPaths.ShurikenHit";
        public const string NarutoSixPathsBarrage = "NarutoSixPaths.Barrage";
        public const string SasukeRinneganSusanooBlow = "SasukeRinnegan.SusanooBlow";
        public const string SasukeRinneganChibaku = "SasukeRinnegan.Chibaku";
        public const string SasukeRinneganChibakuCaught = "SasukeRinnegan.ChibakuCaught";
        public const string SasukeRinneganAmaterasuHit = "SasukeRinnegan.AmaterasuHit";
        public const string NarutoShippudenRasengan = "NarutoShippuden.Rasengan";
        public const string SageArtHit = "NarutoSage.ArtHit";
        public const string SasukeShippudenKirin = "SasukeShippuden.Kirin";
        public const string MinatoArrived = "Minato.Arrived";
        public const string ZabuzaChilledCut = "Zabuza.ChilledCut";
        public const string SasukeShippudenTransformed = "SasukeShippuden.Transformed";
        public const string NarutoSixPathsOgi = "NarutoSixPaths.Ogi";
        public const string SasukeRinneganOgi = "SasukeRinnegan.Ogi";
        public const string HakuSwallows = "Haku.Swallows";
        public const string ZabuzaWaterCloneBurst = "Zabuza.WaterCloneBurst";
        public const string SasukeMangekyouAmaterasu = "SasukeMangekyou.Amaterasu";
        public const string MadaraDanceSpent = "Madara.DanceSpent";
    }
}
