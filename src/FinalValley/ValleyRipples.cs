/*
 * Keeps a pool of copies of the scene's ripple template and a fixed set of splash particle
 * systems. Every frame it walks each character body, keeping a Walker per body with the last foot
 * position, distance since the last ring, time spent still, peak fall speed and grounding. A body
 * grounded on water near the camera leaves rings in step with its travel, a small ring while
 * standing still, and a splash with rings after a hard landing. Tremble, Burst, Drops and Stream
 * let other code ask for random rings over an area, splashes or steady fountains. Setup must run
 * first: it sets the static instance and fills the pools, or disables the component when the
 * templates are missing. Animate grows and fades each live ring and returns finished rings to the
 * free list.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio.FinalValley
{
    /// <summary>
    /// Ripples on the water: a ring where a body walks through it, a splash and rings where one lands
    /// hard, and rings at random while the water trembles.
    ///
    /// These are copies of the scene's Templates/Ripple and Templates/Splash objects, each ring opened
    /// and faded through a property block.
    /// </summary>
    internal class ValleyRipples : MonoBehaviour
    {
        /// <summary>
        /// The property id is looked up once and then set for every ring each frame.
        /// </summary>
        static readonly int FadeId = Shader.PropertyToID("_Fade");

        /// <summary>
        /// RingCount caps how many rings can show at once. SplashCount is the number of splash
        /// systems used in turn.
        /// </summary>
        const int RingCount = 64;
        const int SplashCount = 8;

        /// <summary>A body covers this of each ring's size in travel, between beats.</summary>
        const float Stride = 1.8f;

        /// <summary>The downward speed on the way back into the water, below which nothing splashes.</summary>
        const float Hard = 9f;

        /// <summary>Ripples under a body only while it is within this many meters of the camera.</summary>
        const float Reach = 150f;

        /// <summary>
        /// Together, free and live always hold all RingCount rings. Live stays in spawn order, so
        /// live[0] is the oldest.
        /// </summary>
        readonly List<Ring> free = new List<Ring>();
        readonly List<Ring> live = new List<Ring>();
        /// <summary>
        /// Used round robin through nextSplash.
        /// </summary>
        ParticleSystem[] splashes;
        int nextSplash;
        /// <summary>
        /// One block is shared by all rings. SetPropertyBlock copies its values into each renderer,
        /// so reusing it is fine.
        /// </summary>
        MaterialPropertyBlock block;

        readonly Dictionary<CharacterBody, Walker> walkers = new Dictionary<CharacterBody, Walker>();
        /// <summary>
        /// A scratch list, so that walkers is not changed while its keys are being enumerated.
        /// </summary>
        readonly List<CharacterBody> gone = new List<CharacterBody>();
        float cleanup;

        class Ring
        {
            public Transform transform;
            public MeshRenderer renderer;
            /// <summary>
            /// age and life are in seconds, from and to are ring scales, and strength is the peak
            /// fade.
            /// </summary>
            public float age, life, from, to, strength;
        }

        class Walker
        {
            /// <summary>
            /// last is the foot position from the previous frame, travelled is the horizontal
            /// distance since the last step ring, still is the time spent barely moving, fall is
            /// the peak downward speed while airborne, and grounded is the previous frame's
            /// grounding.
            /// </summary>
            public Vector3 last;
            public float travelled;
            public float still;
            public float fall;
            public bool grounded;
        }

        /// <summary>
        /// Set by Setup. The most recent Setup wins.
        /// </summary>
        internal static ValleyRipples instance;

        /// <summary>The scene's splash, for streams to be cloned from.</summary>
        GameObject splashTemplate;

        /// <summary>A tinted copy of the splash's material, for others to show with too.</summary>
        internal Material Water { get; private set; }

        /// <summary>A splash that does not stop, spraying up and falling back.</summary>
        internal ParticleSystem Stream(Transform parent, float radius, float rate)
        {
            // Null before Setup or when the templates were missing, and then no stream is made.
            if (!splashTemplate) return null;

            var fountain = UnityEngine.Object.Instantiate(splashTemplate, parent);
            fountain.name = "WaterStream";
            fountain.transform.localPosition = Vector3.zero;
            fountain.SetActive(true);

            var particles = fountain.GetComponent<ParticleSystem>();
            // Clears whatever the template copy carried before it is reconfigured, and Play
            // restarts it afterwards.
            particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = particles.main;
            main.loop = true;
            main.maxParticles = 240;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 3.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.18f, 0.55f);
            main.gravityModifier = 0.9f;
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.42f, 0.74f, 1f, 1f), new Color(0.62f, 0.86f, 1f, 1f));

            var emission = particles.emission;
            // With the bursts removed, emission is a steady rate only. A rate of 20 gives 20
            // particles a second.
            emission.SetBursts(new ParticleSystem.Burst[0]);
            emission.rateOverTime = rate;

            var shape = particles.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = radius;

            particles.Play();
            return particles;
        }

        internal void Setup(Transform templates)
        {
            instance = this;

            // Find is guarded, so a null templates root gives the warning below.
            var ripple = templates ? templates.Find("Ripple") : null;
            var splash = templates ? templates.Find("Splash") : null;
            if (!ripple || !splash)
            {
                Log.Warning("no Templates/Ripple or Templates/Splash in the scene: no ripples on the water");
                // While disabled, Update never runs and the pools stay empty.
                enabled = false;
                return;
            }

            splashTemplate = splash.gameObject;
            var renderer = splash.GetComponent<ParticleSystemRenderer>();
            if (renderer && renderer.sharedMaterial)
            {
                // A copy, so the template's own material is left unchanged.
                Water = new Material(renderer.sharedMaterial) { name = "matValleyKoiWater" };
                Water.SetTexture("_MainTex", null);
                Water.SetColor("_Color", new Color(0.86f, 0.97f, 1f, 1f));
                Water.SetFloat("_Light", 0.25f);
            }

            block = new MaterialPropertyBlock();

            for (var i = 0; i < RingCount; i++)
            {
                var copy = UnityEngine.Object.Instantiate(ripple.gameObject, transform);
                // Kept inactive until Spawn uses it.
                copy.SetActive(false);
                free.Add(new Ring
                {
                    transform = copy.transform,
                    renderer = copy.GetComponent<MeshRenderer>(),
                });
            }

            splashes = new ParticleSystem[SplashCount];
            for (var i = 0; i < SplashCount; i++)
            {
                var copy = UnityEngine.Object.Instantiate(splash.gameObject, transform);
                // Kept active so that Splash can Emit from it directly.
                copy.SetActive(true);
                splashes[i] = copy.GetComponent<ParticleSystem>();
            }
        }

        /// <summary>The position of the first local user's camera, if there is one.</summary>
        static Vector3? Eye()
        {
            // Returns the first rig that has a scene camera and a local viewer. It returns null
            // when there is none, and then every body counts as near.
            foreach (var rig in CameraRigController.readOnlyInstancesList)
            {
                if (rig && rig.sceneCam && rig.localUserViewer != null)
                    return rig.sceneCam.transform.position;
            }

            return null;
        }

        /// <summary>
        /// TrembleRate is the number of ring attempts per second. trembleDue carries the fractional
        /// part between frames, so at 60 fps it gains 0.5 per frame and makes an attempt every
        /// second frame.
        /// </summary>
        const float TrembleRate = 30f;
        float trembling;
        float trembleDue;

        void Update()
        {
            var dt = Time.deltaTime;
            var eye = Eye();

            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                var motor = body ? body.characterMotor : null;
                // A body with no motor has no grounding or velocity to read, so it is skipped.
                if (motor == null) continue;

                // A new walker starts with the current position and grounding, so its first frame
                // gives neither movement nor a landing.
                if (!walkers.TryGetValue(body, out var walker))
                    walkers[body] = walker = new Walker
                    {
                        last = body.footPosition,
                        grounded = motor.isGrounded,
                    };

                var position = body.footPosition;
                var grounded = motor.isGrounded;
                // Only near the camera, on the ground, and on the water.
                var near = !eye.HasValue || (position - eye.Value).sqrMagnitude < Reach * Reach;

                // The ray starts 0.6 m above the feet and runs 1.6 m, so it finds a surface from
                // 0.6 m above the feet to 1 m below them.
                if (near && grounded && Physics.Raycast(
                        position + Vector3.up * 0.6f, Vector3.down, out var hit, 1.6f,
                        LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                    ValleyNodes.IsWater(hit.collider))
                {
                    // A radius of 0.5 gives 1, a radius of 1 gives 2, and a radius of 4 is clamped
                    // to 6.
                    var scale = Mathf.Clamp(body.radius / 0.5f, 0.8f, 6f);
                    var moved = position - walker.last;
                    moved.y = 0f;

                    // A fall into the water: once, on the way back in, with a splash that is
                    // the harder for how fast the body was falling.
                    if (!walker.grounded && walker.fall > Hard)
                    {
                        // A fall of 9 gives 0, 29.5 gives 0.5, and 50 or more gives 1. With scale
                        // 1 and hard 0.5, the first ring grows from 1.2 to 7 over 1.5 s.
                        var hard = Mathf.InverseLerp(Hard, 50f, walker.fall);
                        Splash(hit.point, scale, hard);
                        Spawn(hit.point, scale * 1.2f, scale * (5f + 4f * hard), 1.5f, 0.9f);
                        Spawn(hit.point, scale * 0.6f, scale * (3f + 2f * hard), 2.1f, 0.5f);
                        // Travel restarts from the landing point, so no step ring follows straight
                        // away.
                        walker.travelled = 0f;
                    }
                    else if (moved.sqrMagnitude < 25f)
                    {
                        walker.travelled += moved.magnitude;
                        // At scale 1, a ring appears every 1.8 m of travel.
                        if (walker.travelled > Stride * scale)
                        {
                            walker.travelled = 0f;
                            walker.still = 0f;
                            // The max keeps a zero dt from dividing by zero. Lerp clamps its
                            // factor, so above 14 m/s the ring's final size stays at 3.4 times
                            // scale.
                            var speed = moved.magnitude / Mathf.Max(dt, 0.0001f);
                            // The ring is placed 0.3 times scale ahead along the motion.
                            Spawn(hit.point + moved.normalized * 0.3f * scale, scale * 0.7f,
                                scale * Mathf.Lerp(2.2f, 3.4f, speed / 14f), 1.15f, 0.6f);
                        }
                        else if (moved.sqrMagnitude < 0.0004f && (walker.still += dt) > 1.4f)
                        {
                            walker.still = 0f;
                            Spawn(hit.point, scale * 0.6f, scale * 2.4f, 2f, 0.3f);
                        }
                    }
                }

                // Keeps the largest downward speed while airborne and resets to zero on the
                // ground, so the landing frame reads the peak of the fall.
                walker.fall = grounded ? 0f : Mathf.Max(walker.fall, -motor.velocity.y);
                walker.grounded = grounded;
                walker.last = position;
            }

            Trembling(dt);
            Animate(dt);

            // Died and abandoned bodies, from time to time: a long freeplay would keep a walker
            // forever for each body that ever existed.
            if ((cleanup += dt) > 5f)
            {
                cleanup = 0f;
                // A destroyed body compares equal to null but is still held as a key, so it is
                // collected here.
                foreach (var body in walkers.Keys)
                    if (!body) gone.Add(body);
                foreach (var body in gone) walkers.Remove(body);
                gone.Clear();
            }
        }

        /// <summary>
        /// Ripples at random over the water, and now and then a splash, for at least this many seconds.
        /// </summary>
        internal void Tremble(float seconds)
        {
            // Taking the max means a shorter request never cuts a longer one short.
            trembling = Mathf.Max(trembling, seconds);
        }

        /// <summary>
        /// Random points are drawn inside these X and Z ranges, and rays are cast 40 m down from a
        /// height of -106.
        /// </summary>
        static readonly Vector2 TrembleX = new Vector2(-70f, 70f);
        static readonly Vector2 TrembleZ = new Vector2(-190f, 150f);

        void Trembling(float dt)
        {
            if (trembling <= 0f) return;

            trembling -= dt;
            trembleDue += TrembleRate * dt;
            while (trembleDue >= 1f)
            {
                if (Physics.Raycast(
                        new Vector3(Random.Range(TrembleX.x, TrembleX.y), -106f,
                            Random.Range(TrembleZ.x, TrembleZ.y)),
                        Vector3.down, out var hit, 40f,
                        LayerIndex.world.mask, QueryTriggerInteraction.Ignore) &&
                    ValleyNodes.IsWater(hit.collider))
                {
                    var size = Random.Range(1.5f, 3f);
                    Spawn(hit.point, size, size * Random.Range(4f, 7f), Random.Range(1.1f, 1.8f), 0.8f);
                    // Each ring has a 6% chance of a light splash as well.
                    if (Random.value < 0.06f) Splash(hit.point, size, 0.4f);
                }

                // Counted whether or not the ray hit water, so misses still use up the rate.
                trembleDue -= 1f;
            }
        }

        /// <summary>A splash and a wide ring at once.</summary>
        internal void Burst(Vector3 at, float size)
        {
            // splashes is null until Setup has run, and the rings are missing with it.
            if (splashes == null) return;
            Splash(at, size, 0.6f);
            Spawn(at, size, size * 6f, 1.5f, 0.8f);
        }

        /// <summary>A splash alone, once the splashes are there.</summary>
        internal void Drops(Vector3 at, float size, float hard)
        {
            // splashes is null until Setup has run.
            if (splashes != null) Splash(at, size, hard);
        }

        internal void Spawn(Vector3 at, float from, float to, float life, float strength)
        {
            // With every ring busy, one still going is reused rather than left behind a fainter one:
            // the oldest is the one that is nearly gone anyway.
            Ring ring;
            // Taking from the end of free avoids shifting the list.
            if (free.Count > 0)
            {
                ring = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
            }
            else
            {
                // The oldest live ring is reused, and it is appended again below as the newest.
                ring = live[0];
                live.RemoveAt(0);
            }

            ring.age = 0f;
            ring.life = life;
            ring.from = from;
            ring.to = to;
            ring.strength = strength;

            // Lifted 0.03 m so the ring sits just above the hit point.
            ring.transform.position = at + Vector3.up * 0.03f;
            // A random yaw, so neighbouring rings do not line up.
            ring.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            ring.transform.localScale = new Vector3(from, 1f, from);
            ring.transform.gameObject.SetActive(true);
            live.Add(ring);
        }

        void Animate(float dt)
        {
            // Walks backwards so that RemoveAt leaves the unvisited indices unchanged.
            for (var i = live.Count - 1; i >= 0; i--)
            {
                var ring = live[i];
                ring.age += dt;

                var t = ring.age / ring.life;
                if (t >= 1f)
                {
                    ring.transform.gameObject.SetActive(false);
                    live.RemoveAt(i);
                    free.Add(ring);
                    continue;
                }

                // Opening fast at first and resting as it goes, fading over the whole of it.
                var grow = 1f - (1f - t) * (1f - t);
                var size = Mathf.Lerp(ring.from, ring.to, grow);
                ring.transform.localScale = new Vector3(size, 1f, size);

                // Fades in over the first tenth of the ring's life, then falls as (1 - t)^1.6. At
                // t = 0.05 with strength 1, this gives about 0.5 × 0.92 = 0.46.
                block.SetFloat(FadeId,
                    ring.strength * Mathf.Clamp01(t * 10f) * Mathf.Pow(1f - t, 1.6f));
                ring.renderer.SetPropertyBlock(block);
            }
        }

        /// <summary>A burst of spray up off the water: surfacing and landing alike.</summary>
        void Splash(Vector3 at, float size, float hard)
        {
            // A ninth splash reuses the first system, which cuts short whatever it was still
            // showing.
            var splash = splashes[nextSplash];
            nextSplash = (nextSplash + 1) % splashes.Length;

            splash.transform.position = at + Vector3.up * 0.1f;
            var shape = splash.shape;
            shape.radius = 0.5f * size;
            var main = splash.main;
            // With size 4 and hard 0.5, the speed multiplier is 1.2 × 2 = 2.4. The count is 32 × 3
            // = 96, because size is capped at 3 for the count.
            main.startSpeedMultiplier = Mathf.Lerp(0.8f, 1.6f, hard) * Mathf.Sqrt(size);
            main.startSizeMultiplier = Mathf.Sqrt(size);
            splash.Emit(Mathf.RoundToInt(Mathf.Lerp(16f, 48f, hard) * Mathf.Min(size, 3f)));
        }
    }
}
