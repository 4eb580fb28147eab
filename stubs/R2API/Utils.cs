// Stand-in for R2API.Utils (R2API core): the lobby compatibility attribute and its enums (recorded only; this machine has no peers).
using System;

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod, BreaksMultiplayer }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.DifferentModVersionsAreOk)
        {
            CompatibilityLevel = compatibility; VersionStrictness = versionStrictness;
        }
    }
}
