// Stand-in for the Wwise Unity integration (AkSoundEngine, AkBankManager): banks loaded and events posted and stopped are kept, with playing ids; no sound.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3, AkCurveInterpolation_Sine, AkCurveInterpolation_Log1, AkCurveInterpolation_InvSCurve,
    AkCurveInterpolation_Linear, AkCurveInterpolation_SCurve, AkCurveInterpolation_Exp1, AkCurveInterpolation_SineRecip,
    AkCurveInterpolation_Exp3, AkCurveInterpolation_LastFadeCurve = 8, AkCurveInterpolation_Constant
}

public static class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;

    // One posted event still playing: its name and the object it was posted on.
    public sealed class Playing { public uint id; public string eventName; public GameObject gameObject; }

    static uint nextId;
    static readonly List<Playing> playing = new List<Playing>();
    // Every event posted, in order (for the host and tests to read).
    public static readonly List<string> posted = new List<string>();

    // A fresh playing id, or 0 with no event name or no live object to post on.
    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName) || !gameObject) return AK_INVALID_PLAYING_ID;
        posted.Add(eventName);
        var p = new Playing { id = ++nextId, eventName = eventName, gameObject = gameObject };
        playing.Add(p);
        return p.id;
    }

    public static void StopPlayingID(uint playingId) => playing.RemoveAll(p => p.id == playingId);
    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation fadeCurve) => StopPlayingID(playingId);

    // The events still playing; those whose object is gone have stopped.
    public static Playing[] Current { get { playing.RemoveAll(p => !p.gameObject); return playing.ToArray(); } }
}

public static class AkBankManager
{
    static readonly Dictionary<string, int> banks = new Dictionary<string, int>();

    // Banks are counted: each load needs an unload before the bank goes.
    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        banks.TryGetValue(name, out int n);
        banks[name] = n + 1;
    }
    public static void UnloadBank(string name)
    {
        if (!banks.TryGetValue(name, out int n)) return;
        if (n <= 1) banks.Remove(name); else banks[name] = n - 1;
    }
    public static bool IsLoaded(string name) => banks.ContainsKey(name);
}
