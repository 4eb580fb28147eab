/*
 * Runs a timed escort on one character: Begin builds three koi and, when the ripples' water
 * material exists, two trail threads under one holder object. Each LateUpdate then counts the
 * timer down, tracks the rider's heading from core-position motion, and places koi and threads in
 * a frame built from that heading. When the timer runs out or the body is gone, Over stops all
 * emission and starts a DiveFor-second fall in which the koi accelerate downward and shrink. The
 * component then destroys itself, and OnDestroy removes the holder with everything under it.
 */
using RoR2;
using UnityEngine;
using System.Collections.Generic;

namespace DravaRio.FinalValley {
    // While the ride runs, three koi swim in rings round a line along the rider's heading, and two water threads spiral round the rider; when it ends they dive and shrink away.
    internal class ValleyKoiEscort : MonoBehaviour {
        // one koi of the escort
        private class Koi {
            public Transform transform;
            public Transform tail;
            public ParticleSystem drops;
            public float angle;   // where on its ring
            public float ahead;   // how far along the heading its ring sits
            public float flight;  // phase of its wobble round the ring
            public float radius;  // each koi its own turn-radius round that line
            public Vector3 velocity, offset;
        }
        const float Size = 1.25f, Spin = 2.8f, Radius = 2.7f, Follow = 9f, DiveFor = 0.8f;
        const float ThreadSpin = 26f, ThreadRadius = 1.5f;
        private readonly List<Koi> koi = new List<Koi>();
        private readonly List<Transform> threads = new List<Transform>();
        private Vector3 heading = Vector3.up;
        private CharacterBody body;
        private GameObject holder;
        private ParticleSystem riderDrops;
        private float left;
        private float diving;
        private bool over;
        private Vector3 lastAt;

        /// <summary>
        /// Gives up and destroys the component when no CharacterBody shares its object. Koi start
        /// at the feet with offset set to foot minus core, so the first frames ease them up into
        /// place. Angles 0, 120 and 240 degrees spread them round the ring, ring positions 1.8,
        /// -0.6 and -2.4 stagger them along the heading, and radii are 0.85 × 2.7 ≈ 2.3 for the
        /// middle koi against 1.1 × 2.7 ≈ 3.0 for the other two.
        /// </summary>
        internal void Begin(float seconds) {
            left = seconds;
            body = GetComponent<CharacterBody>();
            if (!body) { Destroy(this); return; }
            lastAt = body.corePosition;
            holder = new GameObject("KoiEscort");
            ValleyRipples ripples = ValleyRipples.instance;
            for (int i = 0; i < 3; i++) {
                Koi one = new Koi { angle = i * Mathf.PI * 2f / 3f, ahead = i == 1 ? -0.6f : i == 0 ? 1.8f : -2.4f, flight = (i - 1) * 0.9f, radius = Radius * (i == 1 ? 0.85f : 1.1f), velocity = Vector3.up * 12f, offset = body.footPosition - body.corePosition };
                one.transform = ValleyKoi.Escort(holder.transform, body.footPosition, Size);
                one.tail = one.transform.Find("Tail");
                one.drops = ripples ? ripples.Stream(one.transform, 0.3f, 55f) : null;
                koi.Add(one);
            }
            // two water threads winding round the rider
            for (int i = 0; i < 2 && ripples && ripples.Water; i++) {
                GameObject thread = new GameObject("WaterThread");
                thread.transform.SetParent(holder.transform, false);
                thread.transform.position = body.footPosition;
                TrailRenderer trail = thread.AddComponent<TrailRenderer>();
                trail.sharedMaterial = ripples.Water;
                trail.time = 0.4f;
                trail.minVertexDistance = 0.25f;
                trail.widthMultiplier = 0.14f;
                // The trail tapers from full width at its head to nothing at its tail.
                trail.widthCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
                trail.startColor = new Color(0.5f, 0.78f, 1f, 0.45f);
                trail.endColor = new Color(0.5f, 0.78f, 1f, 0f);
                trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                threads.Add(thread.transform);
            }
            // The rider's drops hang under the holder but are moved to the core position each
            // frame.
            riderDrops = ripples ? ripples.Stream(holder.transform, 1f, 130f) : null;
            if (ripples) { ripples.Drops(body.footPosition, 2.4f, 1f); ValleyRoutes.Splash(body.footPosition, 2.2f); }
        }

        /// <summary>
        /// The over flag makes repeated calls start the dive only once; StopEmitting lets particles
        /// already out finish rather than clearing them.
        /// </summary>
        internal void Over() {
            if (over) return;
            over = true;
            diving = DiveFor;
            if (riderDrops) riderDrops.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            foreach (Koi one in koi)
                if (one.drops) one.drops.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            if (body) ValleyRoutes.Splash(body.footPosition, 1.6f);
        }

        private void LateUpdate() {
            float dt = Time.deltaTime;
            // Precedence reads this as (!over && timer expired) || !body: the timer only counts
            // while not over, and a lost body ends the escort at once.
            if (!over && (left -= dt) <= 0f || !body) Over();
            if (over) {
                // The component is destroyed as soon as diving reaches zero, before that frame's
                // Dive step.
                if ((diving -= dt) <= 0f) { Destroy(this); return; }
                Dive(dt);
                return;
            }
            Vector3 at = body.corePosition;
            Vector3 travel = at - lastAt;
            lastAt = at;
            // Movement under 0.02 units this frame (0.0004 squared) leaves the heading as it was,
            // so standing still never normalizes a near-zero vector; the factor 1 - e^(-8dt) is
            // about 0.125 at 60 fps.
            if (travel.sqrMagnitude > 0.0004f)              // follow the rider's heading, easing through turns
                heading = Vector3.Slerp(heading, travel.normalized, 1f - Mathf.Exp(-8f * dt)).normalized;
            if (riderDrops) riderDrops.transform.position = at;  // the rider's drops follow the core position
            // Crossing with forward when the heading is nearly vertical keeps side from collapsing
            // to zero length.
            Vector3 side = Vector3.Cross(heading, Mathf.Abs(heading.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
            // Side and heading are perpendicular unit vectors, so their cross product is already
            // unit length.
            Vector3 up = Vector3.Cross(side, heading);
            foreach (Koi one in koi) {
                // each koi circles the heading line at its own distance ahead, phase and radius, easing toward that spot
                float turn = one.angle + Time.time * Spin + Mathf.Sin(Time.time * 1.3f + one.flight) * 0.5f;
                Vector3 target = heading * one.ahead + (side * Mathf.Cos(turn) + up * Mathf.Sin(turn)) * one.radius;
                one.offset = Vector3.Lerp(one.offset, target, 1f - Mathf.Exp(-Follow * dt));
                Vector3 goal = at + one.offset;
                // Velocity comes from this frame's displacement, so Place can face the koi along
                // its motion and Dive starts from the last swimming speed; the 0.001 floor avoids
                // dividing by a zero frame time.
                one.velocity = (goal - one.transform.position) / Mathf.Max(dt, 0.001f);
                Place(one, goal);
            }
            for (int i = 0; i < threads.Count; i++) {        // the two water threads spiral round the rider, opposite each other
                // At 26 rad/s each thread makes about four turns a second; adding π for the second
                // puts it half a turn behind.
                float turn = Time.time * ThreadSpin + i * Mathf.PI;
                threads[i].position = at + (side * Mathf.Cos(turn) + up * Mathf.Sin(turn)) * ThreadRadius;
            }
        }

        private void Dive(float dt) {
            // Scale falls linearly from Size to zero over DiveFor: at diving 0.4 it is 1.25 × 0.5
            // ≈ 0.63, and the 0.01 floor keeps it above zero.
            float shrink = Size * Mathf.Clamp01(diving / DiveFor);
            foreach (Koi one in koi) {
                // A downward pull of 45 units/s² bends each koi's last swimming velocity into a
                // fall.
                one.velocity += Vector3.down * 45f * dt;
                Place(one, one.transform.position + one.velocity * dt);
                one.transform.localScale = Vector3.one * Mathf.Max(0.01f, shrink);
            }
        }

        /// <summary>
        /// Turns the koi along its velocity only above 0.5 units/s (0.25 squared), so LookRotation
        /// never gets a near-zero vector; the tail swings ±30 degrees about local y at 16 rad/s,
        /// phased by angle.
        /// </summary>
        private static void Place(Koi one, Vector3 at) {
            one.transform.position = at;
            if (one.velocity.sqrMagnitude > 0.25f) one.transform.rotation = Quaternion.LookRotation(one.velocity);
            if (one.tail) one.tail.localRotation = Quaternion.Euler(0, Mathf.Sin(Time.time * 16f + one.angle) * 30f, 0);
        }

        /// <summary>
        /// Destroying the holder takes the koi, threads and rider drops with it, however the
        /// component ended.
        /// </summary>
        private void OnDestroy() {
            if (holder) Destroy(holder, 0f);
        }
    }
}
