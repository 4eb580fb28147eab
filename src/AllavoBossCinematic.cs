/*
 * Runs a short boss cinematic that takes over every local player camera. A static registry keeps
 * at most one cinematic per boss. Begin spawns a host object with letterbox bars and, on the
 * server, gives live player bodies timed hidden invincibility. Each frame, Update claims any free
 * local rig and makes this object its camera provider, until the boss is gone, the time runs out
 * or Stop is called. Release then hands the rigs back with a blend, closes the bars and drops the
 * registry entry. GetCameraState frames the boss's visible mesh, turns slowly round it and pulls
 * the eye in front of walls.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace DravaRio
{
    /// <summary>
    /// A short boss cinematic: every local camera is handed to a lens that watches the boss, letterbox
    /// bars close in, and the players are made hidden-invincible for its length.
    /// </summary>
    public class AllavoBossCinematic : MonoBehaviour, ICameraStateProvider
    {
        public enum Kind { Entrance, PhaseTwo }

        /// <summary>
        /// Upper cap on a cinematic's length: Begin clamps the requested duration to 0.5–9 s, so 20
        /// becomes 9 and 0.1 becomes 0.5.
        /// </summary>
        const float longest = 9f;
        /// <summary>
        /// Blend time used when a rig is taken over. It is also added to the invincibility time and
        /// used as a factor on the mesh's half-height when sizing the framing gap.
        /// </summary>
        const float takeBlend = 0.6f;
        /// <summary>
        /// Blend time for handing the camera back when the cinematic ends by timeout, by the boss
        /// vanishing or by Stop.
        /// </summary>
        const float giveBlend = 0.8f;

        /// <summary>
        /// One live cinematic per boss object. Release removes an entry only when it still points
        /// at itself, so a replaced cinematic cannot unregister its successor.
        /// </summary>
        static readonly Dictionary<GameObject, AllavoBossCinematic> playing = new Dictionary<GameObject, AllavoBossCinematic>();

        public static void Play(CharacterBody boss, Kind kind, float duration)
        {
            Begin(boss, kind, duration, null);
        }

        /// <summary>The same, with the camera standing at a fixed point and only turning to the boss.</summary>
        public static void Play(CharacterBody boss, Kind kind, float duration, Vector3 stand)
        {
            Begin(boss, kind, duration, stand);
        }

        static void Begin(CharacterBody boss, Kind kind, float duration, Vector3? stand)
        {
            if (!boss) return;
            // A second Play on the same boss ends the earlier cinematic at once, with a zero
            // blend, before the new one is registered.
            if (playing.TryGetValue(boss.gameObject, out var prior) && prior) prior.Release(0f);

            var cine = new GameObject("AllavoBossCinematic").AddComponent<AllavoBossCinematic>();
            cine.boss = boss;
            cine.kind = kind;
            cine.stand = stand;
            cine.duration = Mathf.Clamp(duration, 0.5f, longest);
            playing[boss.gameObject] = cine;
            cine.bars = Letterbox.Create();

            // Buffs are only granted where the server is active. Every live player-controlled body
            // is invincible for the duration plus the take-over blend, for example 4 s gives 4.6
            // s.
            if (NetworkServer.active)
                foreach (var other in CharacterBody.readOnlyInstancesList)
                    if (other && other.isPlayerControlled && other.healthComponent && other.healthComponent.alive)
                        other.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, cine.duration + takeBlend);

            Log.Info($"AllavoBossCinematic: {boss.name} {kind}, {cine.duration:0.0} s");
        }

        public static void Stop(CharacterBody boss)
        {
            // Does nothing when the boss is not playing a cinematic; otherwise it ends with the
            // normal hand-back blend.
            if (boss && playing.TryGetValue(boss.gameObject, out var cine) && cine) cine.Release(giveBlend);
        }

        /// <summary>
        /// Rigs this cinematic has overridden, so that Release and OnDestroy restore only those.
        /// </summary>
        readonly List<CameraRigController> rigs = new List<CameraRigController>();
        CharacterBody boss;
        Kind kind;
        float duration;
        /// <summary>
        /// Seconds since spawn. It drives both the timeout and the orbit progress in
        /// GetCameraState.
        /// </summary>
        float age;
        /// <summary>
        /// Set once by Release. It makes Release run only once and tells OnDestroy that cleanup has
        /// already happened.
        /// </summary>
        bool done;
        Letterbox bars;
        Vector3 focus;
        /// <summary>
        /// False until the first camera frame, so the focus snaps to the boss at first and is
        /// smoothed after that.
        /// </summary>
        bool focused;
        /// <summary>
        /// Filled on the first frame the boss model exists and never refreshed after that.
        /// </summary>
        SkinnedMeshRenderer[] shapes;
        /// <summary>Where the camera's feet are, when they are fixed.</summary>
        Vector3? stand;

        void Update()
        {
            age += Time.deltaTime;
            if (done)
                return;

            if (!boss || age >= duration)
            {
                Release(giveBlend);
                return;
            }

            // Rigs are scanned every frame, so a rig that appears, or whose other override ends,
            // during the cinematic is still claimed.
            foreach (var rig in CameraRigController.readOnlyInstancesList)
            {
                // Skips rigs with no local viewer, rigs already held, and rigs under another
                // provider's override, so another override is never replaced.
                if (!rig || rig.localUserViewer == null || rigs.Contains(rig) || rig.hasOverride)
                    continue;
                // Fading is off while the rig is held; Release and OnDestroy turn it back on.
                rig.enableFading = false;
                rig.SetOverrideCam(this, takeBlend);
                rigs.Add(rig);
            }
        }

        void Release(float blend)
        {
            if (done)
                return;
            done = true;

            foreach (var rig in rigs)
            {
                if (!rig)
                    continue;
                rig.enableFading = true;
                // Fading is restored on every held rig, but the override is cleared only where it
                // is still this cinematic.
                if (rig.IsOverrideCam(this))
                    rig.SetOverrideCam(null, blend);
            }
            rigs.Clear();

            // Letterbox.Close floors the time at 0.1 s, so a zero-blend replacement still slides
            // the bars out over 0.1 s.
            if (bars) bars.Close(blend);
            bars = null;
            GameObject key = null;
            foreach (var entry in playing)
                if (ReferenceEquals(entry.Value, this)) key = entry.Key;
            if ((object)key != null) playing.Remove(key);
            // The host object lives briefly past the hand-back; OnDestroy then sees done and does
            // nothing.
            Destroy(gameObject, 0.05f);
        }

        void OnDestroy()
        {
            // Only reached when the object is destroyed without Release having run; the rigs and
            // bars are then handed back quickly over 0.3 s.
            if (done)
                return;
            foreach (var rig in rigs)
                if (rig && rig.IsOverrideCam(this))
                {
                    rig.enableFading = true;
                    rig.SetOverrideCam(null, 0.3f);
                }
            if (bars) bars.Close(0.3f);
        }

        /// <summary>
        /// A lens that looks at the boss: the focus is the visible mesh (a little above its centre) when
        /// there is one, else the body's core, and the eye drifts round and in over the cinematic's length.
        /// </summary>
        public void GetCameraState(CameraRigController rig, ref CameraState state)
        {
            if (!boss)
                return;
            // Framing size in metres, never below 1 however small the body's radius.
            float gap = Mathf.Max(boss.radius, 1f);

            // The boss's own mesh is cached; a boss whose renderer appears late is found on a later frame.
            if (shapes == null && boss.modelLocator && boss.modelLocator.modelTransform)
                shapes = boss.modelLocator.modelTransform.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // Bounds of all enabled, active skinned meshes are merged; seen stays false when none
            // is visible.
            bool seen = false;
            Bounds bounds = default;
            if (shapes != null)
                foreach (var shape in shapes)
                    if (shape && shape.enabled && shape.gameObject.activeInHierarchy)
                    {
                        if (!seen) bounds = shape.bounds; else bounds.Encapsulate(shape.bounds);
                        seen = true;
                    }
            var core = boss.corePosition + Vector3.up * gap * 0.5f;
            if (seen)
            {
                // Focus sits 30% of the half-height above the mesh centre. For a half-height of 2,
                // that is 0.6 above centre, and gap becomes at least 1.2.
                core = bounds.center + Vector3.up * bounds.extents.y * 0.3f;
                gap = Mathf.Max(gap, bounds.extents.y * takeBlend);
            }

            // The focus follows the target smoothly so the camera does not jump with it.
            focus = focused
                ? Vector3.Lerp(focus, core, 1f - Mathf.Exp(-Time.deltaTime * 8f))
                : core;
            // The smoothing factor 1 − e^(−8·dt) does not depend on frame rate: at 60 fps it
            // closes about 12.5% of the remaining gap each frame.
            focused = true;

            // With a fixed stand the eye never moves; it only turns to the smoothed focus, at
            // field of view 55.
            if (stand.HasValue)
            {
                state.position = stand.Value;
                state.rotation = Util.QuaternionSafeLookRotation(focus - stand.Value);
                state.fov = 55f;
                return;
            }

            // Which side of the boss the camera stands on: the side the viewer's body is on.
            var player = rig.targetBody;
            // With no viewer body, the camera starts behind the boss.
            var around = player ? player.corePosition - focus : -boss.transform.forward * 20f;
            around.y = 0f;
            // A viewer directly above or below the focus leaves almost no flat direction, so the
            // boss's forward is used instead.
            if (around.sqrMagnitude < 0.01f)
                around = boss.transform.forward;
            around.Normalize();

            // A slow turn round the boss over the cinematic's length.
            float t = Mathf.Clamp01(age / Mathf.Max(0.1f, duration));
            // Eased progress 0–1. The entrance swings from −28° to +14° round the boss; phase two
            // swings from 32° to −6°.
            float k = Mathf.SmoothStep(0f, 1f, t);
            around = Quaternion.AngleAxis(kind == Kind.Entrance
                                              ? Mathf.Lerp(-28f, 14f, k)
                                              : Mathf.Lerp(32f, -6f, k), Vector3.up) * around;

            // The base distance is 9 + 5·gap, clamped to 12 up to max(34, 3.4·gap). For gap 1 this
            // is 14, which the entrance scales from 17.5 down to 12.6. For gap 6, the 39 is capped
            // at 34.
            float distance = Mathf.Clamp(9f + gap * 5f, 12f, Mathf.Max(34f, gap * 3.4f))
                             * (kind == Kind.Entrance ? Mathf.Lerp(1.25f, 0.9f, k)
                                                      : Mathf.Lerp(1.05f, 0.72f, k));
            // Height of the eye's aim point below the focus; the entrance aims lower.
            float look = kind == Kind.Entrance ? -1.2f : -0.6f;
            var feet = boss.footPosition;
            // Eye height is the higher of 1.2 m above the boss's feet and focus plus look, raised
            // by 16% of the distance (2.24 m at distance 14).
            var eye = new Vector3(focus.x, Mathf.Max(feet.y + 1.2f, focus.y + look) + distance * 0.16f, focus.z)
                      + around * distance;

            // A camera behind a wall is useless: the eye is pulled in to the first wall between it and the focus.
            var toEye = eye - focus;
            float distanceOut = toEye.magnitude;
            // A 0.4 m sphere is swept from the focus outwards; on a hit the eye stops 0.3 m short,
            // but never closer than 2 m to the focus.
            if (distanceOut > 0.01f && Physics.SphereCast(focus, 0.4f, toEye / distanceOut,
                                                          out var shut, distanceOut, LayerIndex.world.mask,
                                                          QueryTriggerInteraction.Ignore))
                eye = focus + toEye / distanceOut * Mathf.Max(2f, shut.distance - 0.3f);

            state.position = eye;
            state.rotation = Util.QuaternionSafeLookRotation(focus - eye);
            state.fov = kind == Kind.Entrance ? 55f : 48f;
        }

        /// <summary>
        /// Look, movement input and HUD are all withheld from the viewer for the whole cinematic.
        /// </summary>
        public bool IsUserLookAllowed(CameraRigController rig)
        {
            return false;
        }
        public bool IsUserControlAllowed(CameraRigController rig)
        {
            return false;
        }
        public bool IsHudAllowed(CameraRigController rig)
        {
            return false;
        }

        /// <summary>Black bars top and bottom that slide in, and slide out again when closed.</summary>
        class Letterbox : MonoBehaviour
        {
            /// <summary>
            /// Each bar's share of the screen height at full size: 108 px on a 1080 px screen.
            /// </summary>
            const float share = 0.1f;
            const float openTime = 0.45f;

            RectTransform top;
            RectTransform bottom;
            /// <summary>
            /// Unscaled time is used throughout, so a slowed or paused time scale does not stall
            /// the bars.
            /// </summary>
            float opened;
            /// <summary>
            /// Negative while the bars are not closing; Update reads this as "still open".
            /// </summary>
            float closing = -1f;
            float closeTime = 0.5f;

            public static Letterbox Create()
            {
                var root = new GameObject("AllavoBossLetterbox");
                var canvas = root.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // A high sorting order so the bars draw above other overlay canvases.
                canvas.sortingOrder = 30000;
                var box = root.AddComponent<Letterbox>();
                box.top = Band(root.transform, 1f);
                box.bottom = Band(root.transform, 0f);
                box.opened = Time.unscaledTime;
                // Bars start at zero height and grow during Update.
                box.Apply(0f);
                return box;
            }

            static RectTransform Band(Transform parent, float edge)
            {
                // Edge 1 anchors and pivots the band to the screen top and edge 0 to the bottom,
                // so its height grows inward from that edge.
                var band = new GameObject(edge > 0.5f ? "Top" : "Bottom", typeof(RectTransform));
                band.transform.SetParent(parent, false);
                band.AddComponent<Image>().color = Color.black;
                var rect = (RectTransform)band.transform;
                rect.anchorMin = new Vector2(0f, edge);
                rect.anchorMax = new Vector2(1f, edge);
                rect.pivot = new Vector2(0.5f, edge);
                rect.anchoredPosition = Vector2.zero;
                return rect;
            }

            public void Close(float time)
            {
                closing = Time.unscaledTime;
                closeTime = Mathf.Max(share, time);
            }

            void Update()
            {
                // Never left hanging: bars that were not closed go on their own.
                if (closing < 0f && Time.unscaledTime - opened > 11f)
                    Close(0.5f);

                // Opening progress over 0.45 s; while closing it is multiplied down, so a close
                // during the opening shrinks from the current size.
                float k = Mathf.SmoothStep(0f, 1f, (Time.unscaledTime - opened) / openTime);
                if (closing >= 0f)
                {
                    // Closing progress; the bars are destroyed once it reaches 1.
                    float gone = (Time.unscaledTime - closing) / closeTime;
                    k *= 1f - Mathf.SmoothStep(0f, 1f, gone);
                    if (gone >= 1f)
                    {
                        Destroy(gameObject);
                        return;
                    }
                }
                Apply(k);
            }

            void Apply(float k)
            {
                float height = Screen.height * share * k;
                top.sizeDelta = new Vector2(0f, height);
                bottom.sizeDelta = new Vector2(0f, height);
            }
        }
    }
}
