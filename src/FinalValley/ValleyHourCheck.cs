/*
 * for thirty seconds of unscaled time, every half second, sets ValleyLook's hour to the one the
 * seal's mark asks for whenever the two differ, then turns itself off.
 */
using UnityEngine;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// short while on the map, keeps the valley's hour right.
    /// the panel knows what the seal wants, and the first lighting update
    /// after joining can land after that.
    /// </summary>
    internal class ValleyHourCheck : MonoBehaviour
    {
        const float every = 0.5f, lasts = 30f;
        float age, next;

        void Update()
        {
            age += Time.unscaledDeltaTime;
            if (age > lasts)                  { enabled = false;       return; }
            // next starts at zero, so the very first frame already checks.
            if (age < next)                                            return;
            next = age + every;

            bool wanted = ValleySeal.ValleyMark == ValleySeal.Mark.Moon;
            if (wanted == ValleyLook.Night)                            return;
            Log.Info("the valley's hour put right: by " + (wanted ? "night" : "day"));
            ValleyLook.SetHour(wanted);
        }
    }
}
