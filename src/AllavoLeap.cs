/*
 * Plans the path of a leap between two points and reports where along it the leaper is at any
 * fraction of the run. Plan samples the ground every two units under the flat line and tests one
 * raised arc against it. If any sample comes within two units of that arc, Around lays out a route
 * of climb, crossing and descent instead. The route is kept as points, each stretch between them
 * with a kind and an arc height, plus the fraction of total length at which each stretch ends. At
 * and Falling turn a run fraction into a stretch through those fractions, then shape the motion by
 * its kind.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace DravaRio;

/// <summary>
/// A leap from one point to another: a single arc when the ground allows it, otherwise a
/// route that climbs over the ground standing in the way and comes back down at the end.
/// </summary>
public class AllavoLeap
{
    private const float step = 8f;

    private const float clearance = 6f;

    /// <summary>
    /// How far before and past the blocking ground the route climbs and lands.
    /// </summary>
    private const float sideGap = 3f;

    /// <summary>
    /// The distance between ground samples along the way.
    /// </summary>
    private const float sample = 2f;

    /// <summary>
    /// Where the leap starts.
    /// </summary>
    public Vector3 From => points[0];

    /// <summary>
    /// Where the leap ends.
    /// </summary>
    public Vector3 To => points[points.Count - 1];

    /// <summary>
    /// How long the leap takes, from its length at the speed asked, within the limits asked.
    /// </summary>
    public float Duration { get; private set; }

    /// <summary>
    /// The points the route passes through, in order.
    /// </summary>
    private readonly List<Vector3> points = new();

    /// <summary>
    /// How each stretch between one point and the next is travelled: an arc raised by its
    /// height, an eased climb, an eased descent, or a straight line.
    /// </summary>
    public enum Kind { Hop, Rise, Fall, Across }

    /// <summary>
    /// One entry per stretch: kinds[i] and heights[i] describe the way from points[i] to points[i +
    /// 1]. Heights only matter for Hop stretches.
    /// </summary>
    private readonly List<Kind> kinds = new();
    private readonly List<float> heights = new();

    /// <summary>
    /// Where each stretch ends, as the fraction of the whole route's length reached by then,
    /// so every stretch is travelled at the same pace.
    /// </summary>
    private readonly List<float> ends = new();

    /// <summary>
    /// Plans a leap from one point to another. The ground along the way is sampled; if a
    /// simple arc clears it all, the leap is that arc, otherwise a route over it is laid out.
    /// </summary>
    public static AllavoLeap Plan(Vector3 from, Vector3 to, float speed = 30f,
        float minTime = 0.8f, float maxTime = 2.6f, float hop = -1f)
    {
        // Distances are measured flat, ignoring height. With no hop given, the arc rises at least
        // 8 units or 30 percent of the flat length: 40 units across gives 12, and a goal 10 units
        // higher adds 5, for 17.
        var leap = new AllavoLeap();

        Vector3 flat = to - from; flat.y = 0f;
        float length = flat.magnitude;
        Vector3 direction = length > 0.01f ? flat / length : Vector3.forward;

        if (hop < 0f) hop = Mathf.Max(8f, length * 0.3f);

        // The arc is raised further by half of any climb towards the end.
        float height = hop + Mathf.Max(0f, to.y - from.y) * 0.5f;

        // Sample the ground along the way and check the arc clears each sample.
        int samples = Mathf.Max(0, Mathf.FloorToInt(length / sample) - 1);
        // Samples lie every 2 units from 2 on and stop before the end: 11 units gives floor(5.5) -
        // 1 = 4 samples, at 2, 4, 6 and 8. Under 4 units there are none, so the plain arc is used.
        // Rays start 300 above the higher end.
        float top = Mathf.Max(from.y, to.y) + 300f;
        var ground = new float[samples];
        bool level = true;
        for (int i = 0; i < samples; i++)
        {
            float distance = sample * (i + 1);
            ground[i] = Ground(from + direction * distance, top);
            float t = distance / length;
            // The arc's height at fraction t is the straight line between the ends plus height
            // times 4t(1 - t), exactly height at t = 0.5. Length exceeds 2 whenever samples exist,
            // so t never divides by zero.
            if (Mathf.Lerp(from.y, to.y, t) + height * 4f * t * (1f - t) < ground[i] + 2f) level = false;
        }

        leap.points.Add(from);
        if (level) leap.Add(to, Kind.Hop, height);
        else leap.Around(from, to, direction, length, ground, hop);

        float covered = 0f;
        for (int i = 1; i < leap.points.Count; i++)
            covered += (leap.points[i] - leap.points[i - 1]).magnitude;
        // Follows the route actually laid out. Speed is floored at 1 so it never divides by zero:
        // a 60-unit route at 30 takes 2 seconds, and a 10-unit one is held at 0.8.
        leap.Duration = Mathf.Clamp(covered / Mathf.Max(1f, speed), minTime, maxTime);

        // Each stretch gets a share of the run in proportion to its length.
        float runTotal = 0f;
        for (int i = 1; i < leap.points.Count; i++)
            runTotal += (leap.points[i] - leap.points[i - 1]).magnitude;
        float passed = 0f;
        for (int i = 1; i < leap.points.Count; i++)
        {
            passed += (leap.points[i] - leap.points[i - 1]).magnitude;
            // A route with no length ends every stretch at 1, so Stretch picks the first.
            leap.ends.Add(runTotal > 0f ? passed / runTotal : 1f);
        }

        return leap;
    }

    /// <summary>
    /// Lays out a route over the ground in the way: up to a height above the highest ground
    /// before the first sample that stands well above the start, across, and down to the end
    /// past the last sample that stands well above the end.
    /// </summary>
    private void Around(Vector3 from, Vector3 to, Vector3 way, float length,
        float[] ground, float hop)
    {
        // current is the first sample standing more than 8 above the start, and target the last
        // standing more than 8 above the end. sky clears the highest sample and both ends by 6.
        int current = -1, target = -1;
        float over = float.NegativeInfinity;
        for (int i = 0; i < ground.Length; i++)
        {
            if (ground[i] > from.y + 8f && current < 0) current = i;
            if (ground[i] > to.y + 8f) target = i;

            over = Mathf.Max(over, ground[i]);
        }

        float sky = Mathf.Max(over, Mathf.Max(from.y, to.y)) + clearance;
        float peak = Mathf.Min(hop, 6f);

        if (current < 0 && target < 0)
        {
            // The ground blocked the arc but never rises 8 above either end, so one taller arc is
            // used, raised by hop plus the gap from sky down to the lower end.
            Add(to, Kind.Hop, hop + sky - Mathf.Min(from.y, to.y));
            return;
        }

        Vector3 above = from;
        if (current >= 0)
        {
            // The climb starts sideGap before the first high sample: sample 4 lies at 10 units, so
            // the climb starts 7 along. If that is 4 units or less, there is no lead-in hop and
            // the climb goes diagonally from the start.
            float rise = Mathf.Max(0f, sample * (current + 1) - sideGap);
            if (rise > 4f)
            {
                Vector3 beside = from + way * rise; beside.y = from.y;
                // A short arc at the start's height carries the leaper to below the climb point,
                // rising at least 4 units or a quarter of the distance.
                Add(beside, Kind.Hop, Mathf.Max(4f, rise * 0.25f));
            }

            above = from + way * rise;
            above.y = sky;
            Add(above, Kind.Rise, 0f);
        }

        if (target >= 0)
        {
            // The descent starts sideGap past the last high sample, capped at the full length so
            // it never passes the end horizontally.
            var far = from + way * Mathf.Min(
                length, sample * (target + 1) + sideGap);
            far.y = sky;
            // Skipped when it would land within 1 unit of the top of the climb. Without a climb,
            // this hop goes from the start straight up to sky height.
            if ((far - above).sqrMagnitude > 1f)
                Add(far, current >= 0 ? Kind.Across : Kind.Hop, peak);
            Add(to, Kind.Fall, 0f);
        }
        else
        {
            // No high ground near the end, so after the climb the route arcs down to the goal,
            // raised by at most 6.
            Add(to, Kind.Hop, peak);
        }
    }
    /// <summary>
    /// Moves the end of the route to a new destination.
    /// </summary>
    public void Retarget(Vector3 to)
    {
        // Only the last point moves. Stretch fractions and Duration keep their planned values, so
        // the final stretch is lengthened or shortened to fit.
        points[points.Count - 1] = to;
    }

    private void Add(Vector3 point, Kind kind, float height)
    {
        points.Add(point);
        kinds.Add(kind);
        heights.Add(height);
    }

    /// <summary>
    /// How high up the ground is at this spot, or lower than anything if there is none.
    /// </summary>
    private static float Ground(Vector3 at, float top)
    {
        // The ray runs from top down to 400 below the spot, hitting only world geometry and
        // ignoring triggers.
        if (Physics.Raycast(new Vector3(at.x, top, at.z), Vector3.down,
                out var hit, top - at.y + 400f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            return hit.point.y;
        // Negative infinity never blocks the arc and never counts as high ground in Around.
        return float.NegativeInfinity;
    }

    /// <summary>
    /// Which of the stretches the run is in at that fraction of it, and how done with that one.
    /// </summary>
    private int Stretch(float t, out float along)
    {
        float started = 0f;
        for (int i = 0; i < ends.Count; i++)
        {
            // Picks the first stretch whose end fraction reaches t; the last one takes anything
            // beyond. With ends 0.25 and 1, t = 0.4 is 0.2 of the way through stretch 1.
            if (t <= ends[i] || i == ends.Count - 1)
            {
                // A stretch of zero length counts as complete.
                along = ends[i] > started
                    ? Mathf.Clamp01((t - started) / (ends[i] - started))
                    : 1f;
                return i;
            }
            started = ends[i];
        }

        along = 1f;
        return ends.Count - 1;
    }

    /// <summary>
    /// Where the thing is the way through, at that fraction of it.
    /// </summary>
    public Vector3 At(float t)
    {
        int stretch = Stretch(Mathf.Clamp01(t), out float along);
        var from = points[stretch];
        var to = points[stretch + 1];
        // Across stretches keep this straight blend; the other kinds reshape it below.
        Vector3 at = Vector3.Lerp(from, to, along);

        switch (kinds[stretch])
        {
            // Climbs quickly at first and eases out near the top.
            case Kind.Rise:
                // At along 0.5, the climb is already 0.75 of the way up.
                at.y = Mathf.Lerp(from.y, to.y, 1f - (1f - along) * (1f - along));
                break;
            // Moves across quickly at first and only drops towards the end.
            case Kind.Fall:
                at = Vector3.Lerp(from, to, 1f - (1f - along) * (1f - along));
                // At halfway, the leaper is 0.75 of the way across but only 0.25 of the way down.
                at.y = Mathf.Lerp(from.y, to.y, along * along);
                break;
            // An arc raised by the stretch's height at its middle.
            case Kind.Hop:
                // Zero at both ends of the stretch and exactly its height at the middle.
                at.y += heights[stretch] * 4f * along * (1f - along);
                break;
        }
        return at;
    }

    /// <summary>
    /// Whether the run is on its way down in its last stretch.
    /// </summary>
    public bool Falling(float t)
    {
        int stretch = Stretch(Mathf.Clamp01(t), out float along);
        // Only the last stretch counts. A Fall counts throughout, while a Hop counts only after
        // its midpoint, where its arc turns down.
        if (stretch < kinds.Count - 1) return false;
        return kinds[stretch] == Kind.Fall || kinds[stretch] == Kind.Hop && along > 0.5f;
    }
}
