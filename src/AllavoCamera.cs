/*
 * Plays a time-driven camera reel for one character's own viewer. Update(time) must be called
 * every frame with the reel time. The first time it sees a free rig targeting the body whose
 * viewer currently controls that body, it installs a Stand as that rig's override. The rig then
 * pulls states through the Stand into GetCameraState. Sample finds the keys around the time and
 * eases between them. Place turns each key's anchor-relative offset into a world point, lifted
 * over raised floors. GetCameraState keeps the eye in front of walls. Release hands the rig back,
 * and no rig is claimed after that.
 */
using System;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace DravaRio
{
    /// <summary>
    /// A scripted camera reel anchored to two standing people.
    /// </summary>
    public class AllavoCamera
    {
        /// <summary>
        /// Height above a point searched for a roof, and the height the downward floor probe starts
        /// from.
        /// </summary>
        const float groundProbe = 8f;

        /// <summary>
        /// The rig's non-public lerp state, found by reflection; when it is absent, Release skips
        /// writing it.
        /// </summary>
        static readonly FieldInfo lerpCameraState = typeof(CameraRigController).GetField("lerpCameraState", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Resolved to world points only by the anchorPosition delegate; here, Target is treated
        /// apart only in that it is not widened.
        /// </summary>
        public enum Anchor
        {
            Target,
            A,
            B,
            Mid
        }

        /// <summary>
        /// One reel key. Eye and look are offsets in the anchor's right/up/forward frame, and time
        /// is seconds on the reel. Cut makes the reel hold the previous key until this one's time
        /// instead of easing into it.
        /// </summary>
        public struct Shot
        {
            public float time;
            public Anchor anchor;
            public Vector3 eye;
            public Vector3 look;
            public float fov;
            public bool cut;
            /// <summary>
            /// Never set by the constructor. When set, the look point is raised by however much the
            /// floor lifted the eye.
            /// </summary>
            public bool tilt;

            public Shot(float time, Anchor anchor, Vector3 eye, Vector3 look, float fov = 55f, bool cut = false)
            {
                this.time = time;
                this.anchor = anchor;
                this.eye = eye;
                this.look = look;
                this.fov = fov;
                this.cut = cut;
                this.tilt = false;
            }
        }

        readonly GameObject body;
        readonly Func<Anchor, Vector3> anchorPosition;
        readonly Vector3 forward;
        readonly Vector3 right;
        /// <summary>The reel's shots, in order of time.</summary>
        readonly Shot[] shots;
        CameraRigController rig;
        Stand stand;
        bool released;
        float time;

        public AllavoCamera(GameObject body, Func<Anchor, Vector3> anchorPosition, Vector3 forward, Shot[] shots)
        {
            this.body = body;
            this.anchorPosition = anchorPosition;
            this.forward = Allavo.Level(forward, Vector3.forward);
            // Right is perpendicular to up and forward, so offset x maps to the right and offset z
            // to forward.
            right = Vector3.Cross(Vector3.up, this.forward).normalized;
            // Shots framed on one of the two people are widened by the body spacing; target shots are not.
            this.shots = shots != null ? (Shot[])shots.Clone() : new Shot[0];
            for (int i = 0; i < this.shots.Length; i++)
                if (this.shots[i].anchor != Anchor.Target)
                {
                    this.shots[i].eye *= 1.17f;
                    this.shots[i].look *= 1.17f;
                }
        }

        public void Update(float time)
        {
            this.time = time;
            // The time is always recorded, but claiming stops once a rig is held, after Release,
            // or for an empty reel.
            if (rig || released || shots.Length == 0)
                return;
            foreach (var candidate in CameraRigController.readOnlyInstancesList)
            {
                if (!candidate || candidate.target != body || candidate.hasOverride)
                    continue;
                if (!Own(candidate))
                    continue;
                rig = candidate;
                rig.enableFading = false;
                stand = Stand.Create(this, body);
                // A zero blend, so the reel's first shot starts at once.
                rig.SetOverrideCam(stand, 0f);
                return;
            }
        }

        /// <summary>A rig is this track's only when its viewer's current body is the one it was made for.</summary>
        bool Own(CameraRigController candidate)
        {
            // A rig without a viewer is never claimed.
            var viewed = candidate.viewer ? candidate.viewer.GetCurrentBody() : null;
            return viewed && viewed.gameObject == body;
        }

        public void Release(float blend)
        {
            released = true;
            if (rig)
            {
                rig.enableFading = true;
                if (stand && rig.IsOverrideCam(stand))
                {
                    // While the override is cleared, the rig's state faces the reel's forward.
                    // Afterwards the saved state is written back, into the reflected lerp state
                    // too when that field exists.
                    var state = rig.currentCameraState;
                    var hold = state;
                    hold.rotation = Quaternion.LookRotation(forward);
                    rig.currentCameraState = hold;
                    rig.SetOverrideCam(null, blend);
                    if (lerpCameraState != null)
                        lerpCameraState.SetValue(rig, state);
                    rig.currentCameraState = state;
                }
                rig = null;
            }
            // The Stand is destroyed even when the rig has already vanished.
            if (stand)
                UnityEngine.Object.Destroy(stand.gameObject);
            stand = null;
        }

        /// <summary>Reel -> Unity: the offset's x is our right, its z our forward and its y up.</summary>
        void Place(Shot shot, out Vector3 eye, out Vector3 look)
        {
            eye = Place(shot.anchor, shot.eye);
            if (!shot.tilt)
            {
                look = Place(shot.anchor, shot.look);
            } else {
                // In tilt mode the look height gets the eye's floor lift: Place's result minus the
                // unlifted eye height. An eye lifted 1.5 m raises the look point by 1.5 m.
                var centre = anchorPosition(shot.anchor);
                var flat = centre + right * shot.eye.x + forward * shot.eye.z + Vector3.up * shot.eye.y;
                look = centre + right * shot.look.x + forward * shot.look.z + Vector3.up * (shot.look.y + eye.y - flat.y);
            }
        }

        Vector3 Place(Anchor anchor, Vector3 offset)
        {
            var centre = anchorPosition(anchor);
            var flat = centre + right * offset.x + forward * offset.z;
            var level = flat + Vector3.up * offset.y;
            // Under a roof the marked height is kept; otherwise a floor higher than the anchor lifts the point.
            if (Physics.Raycast(level, Vector3.up, groundProbe, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                return level;
            RaycastHit hit;
            // The downward probe starts 8 m above the point and reaches down to the anchor's flat
            // height. With offset y 2 and floor 1 m above the anchor, the point ends 3 m above the
            // anchor.
            if (Physics.Raycast(level + Vector3.up * groundProbe, Vector3.down, out hit, groundProbe + offset.y, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && hit.point.y > flat.y)
                level.y = hit.point.y + offset.y;
            return level;
        }

        void GetCameraState(ref CameraState cameraState)
        {
            Vector3 eye, look;
            float fov;
            Sample(time, out eye, out look, out fov);
            var towards = eye - look;
            // The eye is pulled in front of any wall between it and what it looks at.
            var distanceOut = towards.magnitude;
            RaycastHit shut;
            // A 0.3 m sphere is swept from the look point outwards; the eye stops at the hit, but
            // no closer than 0.8 m.
            if (distanceOut > 0.01f && Physics.SphereCast(look, 0.3f, towards / distanceOut, out shut, distanceOut, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                eye = look + towards / distanceOut * Mathf.Max(0.8f, shut.distance);
            cameraState.position = eye;
            // If eye and look coincide, the camera faces the reel's forward.
            cameraState.rotation = Quaternion.LookRotation(((look - eye).sqrMagnitude > 0.0001f ? look - eye : forward));
            cameraState.fov = fov;
        }

        /// <summary>Where the reel says the camera is at `t`: eased between its
        /// keys, and cut where a key says cut.</summary>
        void Sample(float t, out Vector3 eye, out Vector3 look, out float fov)
        {
            int shot = 0;
            // Counts the keys at or before t, which leaves the index of the next key to come.
            while (shot < shots.Length && shots[shot].time <= t)
                shot++;
            var from = shots[Mathf.Max(0, shot - 1)];
            // Before the first key, after the last, or while the next key is a cut, the previous
            // key is held. With keys at 0 and 2 (cut), t 1.5 shows key 0 unchanged.
            if (shot == 0 || shot >= shots.Length || shots[shot].cut)
            {
                Place(from, out eye, out look);
                fov = from.fov;
                return;
            }
            var to = shots[shot];
            // Eased fraction between the two keys. For keys at 1 s and 3 s, t 2 gives 0.5.
            var k = Mathf.SmoothStep(0f, 1f, (t - from.time) / Mathf.Max(0.001f, to.time - from.time));
            Vector3 eyeFrom, lookFrom, eyeTo, lookTo;
            Place(from, out eyeFrom, out lookFrom);
            Place(to, out eyeTo, out lookTo);
            eye = Vector3.Lerp(eyeFrom, eyeTo, k);
            look = Vector3.Lerp(lookFrom, lookTo, k);
            fov = Mathf.Lerp(from.fov, to.fov, k);
        }

        /// <summary>The camera's own for the hold: takes the camera over from the controller, and is
        /// destroyed at the end.</summary>
        class Stand : MonoBehaviour, ICameraStateProvider
        {
            /// <summary>
            /// The reel this Stand reads from; every state it hands the rig comes from the owner.
            /// </summary>
            AllavoCamera owner;
            GameObject body;

            public static Stand Create(AllavoCamera owner, GameObject body)
            {
                var stand = new GameObject("AllavoCamera").AddComponent<Stand>();
                stand.owner = owner;
                stand.body = body;
                return stand;
            }

            void Update()
            {
                // Destroying this object is what returns the camera, so it goes once the body is gone.
                if (!body)
                    Destroy(gameObject);
            }

            public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
            {
                owner.GetCameraState(ref cameraState);
            }

            public bool IsUserLookAllowed(CameraRigController rig)
            {
                return false;
            }
            public bool IsUserControlAllowed(CameraRigController rig)
            {
                // The player keeps movement control while look and HUD stay locked.
                return true;
            }
            public bool IsHudAllowed(CameraRigController rig)
            {
                return false;
            }
        }
    }
}
