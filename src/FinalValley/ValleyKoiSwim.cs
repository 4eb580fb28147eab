/*
 * moves one koi through three states: swimming its loop, leaping along its AllavoLeap, and hidden
 * after a splash. leapT is -1 while swimming and counts 0 to 1 along the way while leaping, and
 * hiddenFor counts down the hidden time. ValleyKoi.Make fills the public fields straight after
 * adding the component, before Start scales the koi and adds its trail.
 */
using RoR2;
using UnityEngine;

namespace DravaRio.FinalValley
{
    /// <summary>a koi swims round in a loop, facing the way it goes, and now
    /// and then, with a camera near, leaps along its way, leaving a trail, and
    /// splashes down at the far end. no animations: a wagging tail, a trail,
    /// and ripples on water.</summary>
    internal class ValleyKoiSwim : MonoBehaviour
    {
        const float SwimSpeed = 0.55f;
        const float BackAfter = 0.8f;
        const float RingEvery = 1.8f;
        float leapT = -1f;
        public Vector3 middle, lands;
        public float radius, size;
        public bool water;
        public Transform tail;
        public AllavoLeap way;
        float angle, nextLeap, hiddenFor, nextRing;
        TrailRenderer trail;
        Vector3 last;

        void Start()
        {
            // a random start angle and a first leap within five seconds keep koi out of step.
            angle = Random.value * Mathf.PI * 2f;
            transform.localScale = Vector3.one * size;

            trail = gameObject.AddComponent<TrailRenderer>();
            trail.sharedMaterial = ValleyKoi.Material;
            trail.time = 0.2f;
            trail.widthMultiplier = 0.12f;
            trail.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
            trail.startColor = trail.endColor = new Color32(205, 222, 228, 255);
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.emitting = false;

            nextLeap = Time.time + Random.value * ValleyKoi.LeapEvery;
        }

        static bool CameraNear(Vector3 at, float reach)
        {
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
                if (rig && rig.sceneCam && (rig.sceneCam.transform.position - at).sqrMagnitude < reach * reach)     return true;
            return false;
        }

        /// <summary>
        /// no koi leaps while any camera's body is being carried by an escort.
        /// </summary>
        static bool CameraRiding()
        {
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
                if (rig && rig.targetBody && rig.targetBody.GetComponent<ValleyKoiEscort>())                         return true;
            return false;
        }

        void Update()
        {
            ValleyKoi.FollowHour();
            // the tail swings 28 degrees either way, about one beat every 0.9 seconds while
            // swimming.
            if (tail)                                                                    // faster while she is leaping
                tail.localRotation = Quaternion.Euler(0f, Mathf.Sin(Time.time * (leapT >= 0f ? 16f : 7f)) * 28f, 0f);
            if (leapT >= 0f)                                                             // out of the water: along the way
            {
                Leaping();
                return;
            }
            if (hiddenFor > 0f)                                                          // has gone back in
            {
                hiddenFor -= Time.deltaTime;
                // back to full size; the next Swim puts it on its own loop again, not where it
                // landed.
                if (hiddenFor <= 0f) transform.localScale = Vector3.one * size;
                return;
            }

            Swim();
            // a leap needs its time reached, a way, a camera within 30 units of the loop centre
            // and no camera riding; otherwise the check repeats next frame.
            if (Time.time >= nextLeap && way != null && CameraNear(middle, ValleyKoi.Near) && !CameraRiding())
            {
                leapT = 0f;
                last = transform.position;
                trail.Clear();
                trail.emitting = true;
                // the koi is drawn 2.2 times larger in flight.
                transform.localScale = Vector3.one * size * ValleyKoi.FlightSize;
                Util.PlaySound(ValleyRoutes.splashSound, gameObject);
            }
        }

        void Swim()
        {
            // 0.55 radians a second makes one lap about 11.4 seconds; the facing is the loop's
            // tangent in the direction the angle grows.
            angle += Time.deltaTime * SwimSpeed;
            Vector3 around = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            transform.position = middle + around * radius;
            transform.rotation = Quaternion.LookRotation(new Vector3(-around.z, 0f, around.x));
            // a swimming koi makes ripples only on water, with a camera within 60 units, at most
            // one every 1.8 seconds.
            if (water && Time.time >= nextRing && CameraNear(middle, ValleyKoi.Near * 2f) && ValleyRipples.instance)
            {
                nextRing = Time.time + RingEvery;
                ValleyRipples.instance.Spawn(transform.position, BackAfter, 2.6f, 1.6f, 0.4f);
            }
        }

        void Leaping()
        {
            // progress is a share of the way's duration, with 0.1 seconds as a floor so a zero
            // duration cannot divide by zero.
            leapT += Time.deltaTime / Mathf.Max(0.1f, way.Duration);
            Vector3 at = way.At(Mathf.Min(1f, leapT)) + Vector3.up * 1.2f;
            Vector3 step = at - last;
            last = at;
            transform.position = at;
            // keeps LookRotation from a zero direction when the koi has hardly moved.
            if (step.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(step);
            if (leapT < 1f)                                                      return;
            leapT = -1f;
            trail.emitting = false;
            transform.localScale = Vector3.zero;
            hiddenFor = BackAfter;
            // the next leap is 5.8 seconds away: 0.8 hidden, then five swimming.
            nextLeap = Time.time + BackAfter + ValleyKoi.LeapEvery;
            ValleyRoutes.Splash(lands, 1.2f);
        }
    }
}
