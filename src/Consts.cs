// The Naruto family's shared names: the mods name their tracked statuses, places, effects and
// signals through these so each name is written once.

namespace DravaRio
{
    // tracked statuses
    public static class AllavoChecks
    {
        /// <summary>
        /// Each value is a prefix naming a character or form, a dot, then the name; these constants
        /// say Taka while their values use the SasukeMangekyou prefix, so the value is what has to
        /// match.
        /// </summary>
        public const string TakaMarked = "SasukeMangekyou.Marked";
        public const string AmaterasuBurning = "SasukeMangekyou.Burning";
        public const string SageMeditating = "NarutoSage.Meditating";
        public const string NarutoClone = "NarutoShippuden.Clone";
        public const string MinatoMarked = "Minato.Marked";
        public const string MinatoFormulaClaim = "Minato.FormulaClaim";
        public const string RinneganBurning = "SasukeRinnegan.Burning";
        public const string HakuChilled = "Haku.Chilled";
    }

    // places
    public static class AllavoPlaces
    {
        /// <summary>
        /// The single named place so far.
        /// </summary>
        public const string MinatoKunai = "Minato.Kunai";
    }

    // the shared effects
    public static class AllavoShared
    {
        /// <summary>
        /// Effect names, in the same prefix and dot form as the statuses.
        /// </summary>
        public const string SageKumiteWave = "NarutoSage.KumiteWave";
        public const string SageEnergyStreak = "NarutoSage.EnergyStreak";
        public const string TakaSharinganFlash = "SasukeMangekyou.SharinganFlash";
        public const string MinatoFlash = "Minato.Flash";
        public const string MinatoSeal = "Minato.Seal";
    }

    // the signals the mods send each other
    public static class AllavoSignals
    {
        /// <summary>
        /// Being const, these strings are copied into each assembly that uses them when it is
        /// built, so changing a value means rebuilding every mod that reads it.
        /// </summary>
        public const string SasukeShippudenFinisher    = "SasukeShippuden.Finisher";
        public const string NarutoCloneGone   = "NarutoShippuden.CloneGone";
        public const string TakaPerfectDodge   = "SasukeMangekyou.PerfectDodge";
        public const string SageEnergyGained  = "NarutoSage.EnergyGained";
        public const string SageKumiteHit     = "NarutoSage.KumiteHit";
        /// <summary>
        /// A separate name from SasukeShippudenFinisher above, so the two signals are never
        /// confused with each other.
        /// </summary>
        public const string SasukeShippudenFinisherHit     = "SasukeShippuden.FinisherHit";
        public const string MinatoAtClone     = "Minato.AtClone";
        public const string NarutoSixPathsVolley        = "NarutoSixPaths.Volley";
        public const string NarutoSixPathsOrbLanded     = "NarutoSixPaths.OrbLanded";
        public const string NarutoSixPathsOrbStruck     = "NarutoSixPaths.OrbStruck";
        public const string NarutoSixPathsShurikenHit   = "NarutoSixPaths.ShurikenHit";
        public const string NarutoSixPathsBarrage       = "NarutoSixPaths.Barrage";
        public const string SasukeRinneganSusanooBlow     = "SasukeRinnegan.SusanooBlow";
        public const string SasukeRinneganChibaku         = "SasukeRinnegan.Chibaku";
        public const string SasukeRinneganChibakuCaught   = "SasukeRinnegan.ChibakuCaught";
        public const string SasukeRinneganAmaterasuHit    = "SasukeRinnegan.AmaterasuHit";
        public const string NarutoShippudenRasengan       = "NarutoShippuden.Rasengan";
        public const string SageArtHit        = "NarutoSage.ArtHit";
        public const string SasukeShippudenKirin          = "SasukeShippuden.Kirin";
        public const string MinatoArrived      = "Minato.Arrived";
        public const string ZabuzaChilledCut   = "Zabuza.ChilledCut";
    }
}
