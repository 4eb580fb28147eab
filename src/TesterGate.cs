/*
 * Allowed returns true for every call, whatever log source it is given.
 */
using BepInEx.Logging;

namespace DravaRio
{
    internal static class TesterGate
    {
        private const string Id = "";
        private const long ExpiryUtcTicks = 0L;
        private static readonly byte[] Tag = [];

        internal static bool Allowed(ManualLogSource log) => true;
    }
}
