/*
 * Stages one fighter in a scripted duel. Make builds a copy of the model, often through ModelOf,
 * which strips its combat components. It then caches the animator's layers, parameters and clip
 * lengths, records how each renderer is drawn, finds the arm bones and poses the model perched.
 * Callers step it through the sequence with At for each Moment and call Tick, Reach and Follow
 * every frame with the scene time in seconds, which fixes the lunge at 1.45 s, the meeting at 1.95
 * s and the hold until 3.5 s. Play, Perch, Run and Unhalt share the playing, halting and animator
 * speed state, so each transition clears what the one before it left behind.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace DravaRio
{
    // A hero on the stage, as itself - their own model, mask and all, posed and moved by their own animator
    // instead of a painted stand-in.
    public abstract class AllavoValleyActor
    {
        /// <summary>
        /// The jutsu is reparented to this transform at Moment.Meet, so it must be set before a
        /// Meet that finds a jutsu in the hand.
        /// </summary>
        public AllavoValleyStage stage;

        public bool naruto;

        /// <summary>
        /// Null until Make succeeds. Show, Hand, Describe, Follow and Sound each test it before
        /// touching it.
        /// </summary>
        public GameObject model;

        // How fast the legs move, given to the controller as walkSpeed while the actor is moving.
        public float runSpeed;

        public float step;

        /// <summary>
        /// Looked up anywhere under the model and may be null. Animating is then false, and all
        /// playback and parameter setting is skipped.
        /// </summary>
        protected Animator animator;
        protected ChildLocator childLocator;

        // The clips played of this character, by their own states, and the still pose taken when perched.
        public ValleyClip perch;
        public AnimationClip perchPose;

        // The time in the pose clip at which the perched pose is sampled.
        public float perchPoseAt;

        /// <summary>
        /// A null clip has a fallback: no run clip plays the body layer's Sprint state, no clash
        /// clip makes the actor skid to a halt at Stop, and no lunge clip skips the lunge.
        /// </summary>
        public ValleyClip run;
        public ValleyClip lunge;
        public ValleyClip clash;
        public ValleyClip hold;

        // The child that the jutsu is made around - named per model, since the name isn't standard across
        // models at all. Null where there is no arm to speak of.
        public string handChild;

        // The jutsu and its scale.
        public GameObject jutsuPrefab;
        /// <summary>
        /// Parented to the hand until Meet and to the stage afterwards. jutsuOut records which, and
        /// so decides whether Tick grows it in the hand or Follow flies it.
        /// </summary>
        protected GameObject jutsu;
        bool jutsuOut;
        /// <summary>
        /// The full-body clip last started, which Tick watches for its hold point. It is set to
        /// null whenever a body-layer clip, the run fallback or the perch takes over.
        /// </summary>
        ValleyClip playing;
        bool running;
        bool grounded = true;
        /// <summary>
        /// Set at Stop only when there is no clash clip. While it is true, Tick winds
        /// animator.speed down instead of setting it from pace.
        /// </summary>
        bool halting;
        /// <summary>
        /// Cleared by Run, so the lunge clip starts at most once per run.
        /// </summary>
        bool lunged;

        // How long it takes a running character to come to a stop, and the slowest its feet are allowed to be
        // kicking - the two together give the skid its slide rather than a flat turn-around and a freeze.
        const float haltTime = 0.25f;
        /// <summary>
        /// In a halt the speed falls by deltaTime / 0.25 * 0.35 each frame, which is 1.4 per
        /// second, so feet at full speed 1 come to rest in about 0.71 s. While running, the speed
        /// is Lerp(0.35, 1, pace): pace 0.5 gives 0.675.
        /// </summary>
        const float slowestPace = 0.35f;

        // How long the arm takes to reach out, how far the elbow is straightened, and how long the jutsu
        // takes to fly from the hand to the middle.
        const float reachTime = 0.44999993f;
        /// <summary>
        /// The elbow is turned by at most 90% of the rotation that lines the forearm up with the
        /// upper arm, so it ends just short of fully straight.
        /// </summary>
        const float straightness = 0.9f;
        /// <summary>
        /// With this, Follow's flight runs from 1.95 s to 2.15 s on the scene clock.
        /// </summary>
        const float meetTime = 0.2f;

        /// <summary>
        /// The last scale factor given to the jutsu, kept between frames so Tick can ease towards
        /// its target instead of jumping to it.
        /// </summary>
        float jutsuSize;

        // How fast the run plays, between the slowest pace and full speed.
        public float pace = 1f;

        /// <summary>
        /// Looked up by name in Make. A name the controller lacks gives layer index -1, and clips
        /// for that layer are then skipped.
        /// </summary>
        public string fullBodyLayer = "FullBody, Override";
        /// <summary>
        /// A float parameter that scales full-body playback. Play sets it per clip, Tick sets it to
        /// zero at a hold point, and Perch and the body-layer paths reset it to 1.
        /// </summary>
        public string rateParameter = "Roll.playbackRate";

        public string bodyLayer = "Body";
        public float jutsuScale = 1f;
        public float jutsuGrowth = 1.6f;
        public Color glow = new Color(0.55f, 0.75f, 1f);

        // How far up the body the chest is above the origin, in the model's own scale - the hand falls back
        // to it where there is no hand child.
        public float chestHeight = 1.15f;

        /// <summary>
        /// Set only by FindArm. If any of the three is missing, Reach does nothing and
        /// ShoulderHeight reports -1.
        /// </summary>
        Transform shoulder;
        Transform elbow;
        Transform palm;

        /// <summary>
        /// -1 means the layer was not found.
        /// </summary>
        int fullLayerIndex = -1;
        int bodyLayerIndex = -1;
        /// <summary>
        /// The parameter names the controller declares, filled once in Make and consulted by both
        /// Parameter overloads.
        /// </summary>
        readonly HashSet<string> parameters = new HashSet<string>();
        /// <summary>
        /// Keyed by clip name, but Play looks it up by state name, so retiming applies only where a
        /// state and its clip share a name. When several clips share a name, the first one's length
        /// is kept.
        /// </summary>
        readonly Dictionary<string, float> clipLengths = new Dictionary<string, float>();

        /// <summary>
        /// Returning null makes Make report failure and leaves the actor unbuilt.
        /// </summary>
        protected abstract GameObject MakeModel();

        /// <summary>
        /// Returns false without changing anything else when MakeModel gives no model. The renderer
        /// record is taken after the animator is configured, and FindArm runs before Perch, so the
        /// arm is measured from the pose the model had before being perched.
        /// </summary>
        public bool Make()
        {
            model = MakeModel();
            if (!model) return false;

            // Tagged with the subclass name so the copy can be told apart in the scene.
            model.name = "AllavoValley " + GetType().Name;
            animator = model.GetComponentInChildren<Animator>();
            childLocator = model.GetComponentInChildren<ChildLocator>();

            if (animator)
            {
                // Nothing reads root motion here, and a rig that sits off-frame in its bind pose would
                // otherwise be culled for the first frames.
                animator.applyRootMotion = false;
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

                foreach (AnimatorControllerParameter p in animator.parameters)
                    parameters.Add(p.name);
                fullLayerIndex = animator.GetLayerIndex(fullBodyLayer);
                bodyLayerIndex = animator.GetLayerIndex(bodyLayer);

                // The clips' own lengths, read off the controller rather than taken as constants, so a clip
                // can be retimed to last a given number of seconds.
                if (animator.runtimeAnimatorController)
                    foreach (AnimationClip c in animator.runtimeAnimatorController.animationClips)
                        if (c && !clipLengths.ContainsKey(c.name))
                            clipLengths[c.name] = c.length;

            }

            // Recorded last of all, once nothing of the model's own startup settings can touch them - whether
            // a renderer is drawn is itself something the character's own scripts decide, moment to moment.
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
                drawn[r] = new KeyValuePair<bool, ShadowCastingMode>(r.enabled, r.shadowCastingMode);
            FindArm();
            Perch();
            return true;
        }

        // The last record of how each renderer was to be drawn, taken once the model had finished starting
        // and put back when the character's own scripts have switched the renderers off.
        readonly Dictionary<Renderer, KeyValuePair<bool, ShadowCastingMode>> drawn =
            new Dictionary<Renderer, KeyValuePair<bool, ShadowCastingMode>>();

        /// <summary>
        /// With 10 renderers recorded as drawn and only 4 still enabled, 4 * 2 = 8 &lt; 10, so
        /// every recorded renderer gets its enabled flag and shadow mode back. With 5 enabled, 10
        /// &gt;= 10 and nothing is touched.
        /// </summary>
        void RestoreRenderers()
        {
            int shouldBeDrawn = 0, were = 0;
            foreach (KeyValuePair<Renderer, KeyValuePair<bool, ShadowCastingMode>> p in drawn)
                if (p.Key && p.Value.Key)
                {
                    shouldBeDrawn++;
                    if (p.Key.enabled) were++;
                }

            // Restored only when more than half are off - a character that is deliberately showing little has
            // some of its renderers off anyway and is left to it.
            if (shouldBeDrawn == 0 || were * 2 >= shouldBeDrawn) return;

            foreach (KeyValuePair<Renderer, KeyValuePair<bool, ShadowCastingMode>> p in drawn)
                if (p.Key)
                {
                    // Renderers that were recorded as off are set off again as well. Renderers
                    // destroyed since the record fail the null test and are skipped.
                    p.Key.enabled = p.Value.Key;
                    p.Key.shadowCastingMode = p.Value.Value;
                }
        }

        // The elbow and shoulder above the palm, found by distance rather than by bone names, since these
        // bones' own names say nothing about which is which.
        void FindArm()
        {
            // Resolved through the child locator by handChild. With no palm, the arm stays unfound
            // and elbow and shoulder stay null.
            palm = handChild != null && childLocator ? childLocator.FindChild(handChild) : null;
            if (!palm) return;

            // Each joint is the first parent more than a set share of the model's scale away from the one
            // below it - a bone rotated to aim the palm barely moves a parent close to it.
            float limb = Mathf.Max(0.01f, model.transform.lossyScale.x);
            // At scale 1 the threshold is 0.15 units. A parent 0.05 from the palm is skipped, the
            // first parent 0.28 away becomes the elbow, and the search then measures from the
            // elbow the same way to find the shoulder. The walk stops at the model root, so either
            // joint can stay null. The scale is clamped to 0.01 so it is never zero.
            for (Transform t = palm.parent; t && t != model.transform; t = t.parent)
            {
                if (!elbow)
                {
                    if (Vector3.Distance(t.position, palm.position) / limb > 0.15f) elbow = t;
                }
                else if (Vector3.Distance(t.position, elbow.position) / limb > 0.15f)
                {
                    shoulder = t;
                    break;
                }
            }

            Log.Info("Valley: " + GetType().Name + "'s arm: shoulder " + (shoulder ? shoulder.name : "-") +
                     ", elbow " + (elbow ? elbow.name : "-") + ", palm " + palm.name);
        }

        // A copy of a body prefab's model, with what would make it act as a real character dropped: its
        // joints, hurt and hit boxes, aiming and footsteps, colliders and rigidbodies, and any component
        // whose type is named in dropComponents.
        public static GameObject ModelOf(GameObject bodyPrefab, params string[] dropComponents)
        {
            // Returns null when the prefab, its ModelLocator or that locator's modelTransform is
            // missing.
            ModelLocator locator = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            Transform source = locator ? locator.modelTransform : null;
            if (!source) return null;

            // Cloned while switched off, whose copy arrives off too, and the source is left as it was.
            bool was = source.gameObject.activeSelf;
            // Because the copy starts inactive, its components do not wake until the drop passes
            // below have removed what has to go.
            source.gameObject.SetActive(false);
            GameObject model = UnityEngine.Object.Instantiate(source.gameObject);
            source.gameObject.SetActive(was);

            // Holds the extra type names to remove, matched against each component's short type
            // name. A null array gives an empty set.
            HashSet<string> dropped = new HashSet<string>(dropComponents ?? new string[0]);

            // Two passes: joints and the game's boxes and handlers first, then the colliders and rigidbodies
            // the joints may still depend on.
            for (int pass = 0; pass < 2; pass++)
            {
                // The component list is gathered afresh each pass, so components removed in the
                // first pass are not visited again.
                foreach (Component c in model.GetComponentsInChildren<Component>(true))
                    if (c && !(c is Transform))
                    {
                        bool joints = c is Joint || c is HurtBox || c is HurtBoxGroup || c is HitBox ||
                                      c is HitBoxGroup || c is AimAnimator || c is FootstepHandler || dropped.Contains(c.GetType().Name);
                        bool bodies = c is Collider || c is Rigidbody;
                        // DestroyImmediate removes each component at once, before the copy is
                        // switched on.
                        if (pass == 0 ? joints : bodies) UnityEngine.Object.DestroyImmediate(c);
                    }
            }

            // Switched on only after both passes, so only the components that remain wake up.
            model.SetActive(true);
            return model;
        }

        /// <summary>
        /// Applies one beat of the sequence. Each case sets the running and grounded flags it
        /// depends on, rather than relying on whichever moment came before.
        /// </summary>
        public void At(Moment moment)
        {
            switch (moment)
            {
                case Moment.Perch:
                    running = false;
                    grounded = true;
                    Perch();
                    break;

                case Moment.Vanish:
                case Moment.Gone:
                    // Vanish and Gone clear the halt, restore animator speed and destroy the
                    // jutsu, but start no pose.
                    running = false;
                    grounded = true;
                    Unhalt();
                    DropJutsu();
                    break;

                case Moment.Run:
                    grounded = true;
                    running = true;
                    // Run resets pace, step and the lunge flag and starts the run animation before
                    // MakeJutsu replaces any old jutsu. Formed is called only after the new one
                    // exists.
                    Run();
                    MakeJutsu();
                    Formed();
                    break;

                // A character with a clash clip plays it here, and every other character slows into a skid.
                case Moment.Stop:
                    running = false;
                    grounded = true;
                    // The clash clip is started only here. Without one, halting makes Tick slow
                    // the feet instead.
                    if (clash != null) Play(clash);
                    else halting = true;
                    break;

                case Moment.Meet:
                    // Handed to the stage rather than left on the hand, so that it can fly from the hand into
                    // the middle.
                    if (jutsu)
                    {
                        // worldPositionStays keeps the jutsu exactly where the hand held it.
                        // jutsuOut then stops Tick from scaling it and lets Follow move it.
                        jutsu.transform.SetParent(stage.transform, true);
                        jutsuOut = true;
                    }
                    Met();
                    break;

                case Moment.Burst:
                    // The jutsu is destroyed before the subclass's Burst hook runs, so that hook
                    // never sees it.
                    DropJutsu();
                    Burst();
                    break;
            }
        }

        public void Tick(float time)
        {
            // Show sets restoring to 20. It counts down once per Tick, and RestoreRenderers runs
            // when it reaches 17 and 0, on the third and the twentieth Tick. This happens even
            // when the animator is off.
            if (restoring > 0)
            {
                restoring--;

                // Put back a few frames after being shown, and again once the character's own scripts have
                // had their time.
                if (restoring == restoreFrames - 3 || restoring == 0) RestoreRenderers();
            }

            // Everything below needs a live animator.
            if (!Animating) return;

            // The lunge comes on once, partway through the run.
            if (lunge != null && running && !lunged && time >= 1.45f)
            {
                lunged = true;
                Play(lunge);
            }

            // A halt counts as moving, so the legs keep cycling while they slow.
            bool moving = running || halting;

            if (halting)
                animator.speed = Mathf.MoveTowards(animator.speed, 0f, Time.deltaTime / haltTime * slowestPace);
            else if (running)
                animator.speed = Mathf.Lerp(slowestPace, 1f, pace);

            // What tells the controller it is standing and how fast it is going, which picks its steps.
            Parameter("isGrounded", grounded);
            Parameter("isMoving", moving);
            Parameter("isSprinting", moving);
            Parameter("forwardSpeed", moving ? 1f : 0f);
            Parameter("rightSpeed", 0f);
            Parameter("aimPitchCycle", 0.5f);
            Parameter("aimYawCycle", 0.5f);
            Parameter("walkSpeed", moving ? runSpeed : 0f);
            Parameter("upSpeed", grounded ? 0f : -2f);

            // A full-body clip in play hands over to the hold once the clash has finished, or else stops at
            // its hold point.
            if (playing != null && fullLayerIndex >= 0)
            {
                AnimatorStateInfo c = animator.GetCurrentAnimatorStateInfo(fullLayerIndex);
                // Acts only once the animator has actually entered the clip's state, so a
                // crossfade still in progress is not frozen early.
                if (c.IsName(playing.state))
                {
                    // The clash hands over to the hold clip at 98% of its length. Otherwise a clip
                    // with holdAt 0.6 is frozen at 60% by setting the rate to zero, and a negative
                    // holdAt never freezes.
                    if (playing == clash && hold != null && c.normalizedTime >= 0.98f) Play(hold);
                    else if (playing.holdAt >= 0f && c.normalizedTime >= playing.holdAt) Parameter(rateParameter, 0f);
                }
            }

            if (jutsu && !jutsuOut)
            {
                // The charge grows towards its full size while it is held in the hand, nudged towards the
                // size targeted so it gathers rather than snaps.
                float size = jutsuScale * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01((time - 0.3f) / 0.8f));
                // At time 0.7 the target is jutsuScale * Lerp(0.3, 1, 0.5) = 0.65 * jutsuScale,
                // approached at up to 4 * jutsuScale per second. Full size is targeted from 1.1 s
                // on.
                jutsuSize = Mathf.MoveTowards(jutsuSize, size, Time.deltaTime * jutsuScale * 4f);
                jutsu.transform.localScale = Vector3.one * jutsuSize;
            }

            // Between the meeting and the burst the character is told how far the hold has come.
            if (time >= 1.95f && time < 3.5f)
                Holding((time - 1.95f) / 1.55f);
            // The share passed to Holding above runs from 0 at 1.95 s to just under 1 at 3.5 s,
            // for example 0.5 at 2.725 s. Ticked runs last on every animated frame.
            Ticked(time);
        }

        /// <summary>
        /// The public way to reach the subclass's Puff hook.
        /// </summary>
        public void PuffAt(Vector3 at, float size)
        {
            Puff(at, size);
        }

        public float ShoulderHeight
        {
            // The shoulder's world height above the model's origin. -1 stands for no shoulder
            // found.
            get { return shoulder && model ? shoulder.position.y - model.transform.position.y : -1f; }
        }

        public Vector3 Hand()
        {
            // Looked up on every call, so the point follows the animated bone.
            Transform c = handChild != null && childLocator ? childLocator.FindChild(handChild) : null;
            if (c) return c.position;
            if (!model) return Vector3.zero;
            // With no hand child, a model at scale 2 gives a point 1.15 * 2 = 2.3 up and 0.5
            // forward. The forward offset is not scaled.
            return model.transform.position + model.transform.up * chestHeight * model.transform.lossyScale.y +
                   model.transform.forward * 0.5f;
        }

        // The arm is turned towards the target as the lunge comes on, on top of whatever pose the animator
        // gave it.
        public void Reach(float time, Vector3 target)
        {
            // The rotations are applied on top of the bones' current rotations rather than set
            // outright.
            if (!shoulder || !elbow || !palm || !Animating) return;

            // blend is 0 until 1.45 s, then eases from 0 to 1 over the next 0.45 s and stays at 1
            // from 1.9 s.
            float blend = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((time - 1.45f) / reachTime));
            if (blend <= 0f) return;

            // Straightened first, then the palm is aimed at the target from the shoulder.
            Vector3 fore = elbow.position - shoulder.position;
            Vector3 arm = palm.position - elbow.position;
            // Skipped when a segment has near-zero length, where no direction can be taken from
            // it.
            if (fore.sqrMagnitude > 1e-6f && arm.sqrMagnitude > 1e-6f)
                elbow.rotation = Quaternion.Slerp(Quaternion.identity,
                                                  Quaternion.FromToRotation(arm, fore),
                                                  blend * straightness) * elbow.rotation;

            // Measured after the elbow has turned, because turning the elbow has already moved the
            // palm.
            Vector3 towardPalm = palm.position - shoulder.position;
            Vector3 towardTarget = target - shoulder.position;
            if (towardPalm.sqrMagnitude > 1e-6f && towardTarget.sqrMagnitude > 1e-6f)
                shoulder.rotation = Quaternion.Slerp(Quaternion.identity,
                                                     Quaternion.FromToRotation(towardPalm, towardTarget),
                                                     blend) * shoulder.rotation;
        }

        // Once handed to the stage, the jutsu flies from the hand to the middle and grows there.
        public void Follow(float time, Vector3 middle)
        {
            // Does nothing until Meet has handed the jutsu to the stage.
            if (!jutsu || !jutsuOut || !model) return;

            // t goes from 0 at 1.95 s to 1 at 2.15 s. The start point is the live Hand position,
            // so the flight starts from wherever the hand has moved.
            float t = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((time - 1.95f) / meetTime));
            jutsu.transform.position = Vector3.Lerp(Hand(), middle, t);

            // Rocked a little, so that it reads as held rather than frozen.
            float rock = 1f + 0.05f * Mathf.Sin(time * 40f) + 0.03f * Mathf.Sin(time * 23f);
            // With jutsuGrowth 1.6, t = 1 gives 1.6 * jutsuScale times the rock factor, which
            // stays between 0.92 and 1.08. The result is multiplied by the model's scale because
            // the jutsu no longer inherits the hand's.
            jutsuSize = jutsuScale * Mathf.Lerp(1f, jutsuGrowth, t) * rock;
            jutsu.transform.localScale = Vector3.one * jutsuSize * model.transform.lossyScale.x;
        }

        public void Show(bool shown)
        {
            // Acts only on a real change of state, so calling Show again with the same value does
            // not restart the restore count.
            if (model && model.activeSelf != shown)
            {
                model.SetActive(shown);

                // Once shown, the renderers are checked again over the next frames, since the character's own
                // scripts may switch them off.
                if (shown) restoring = restoreFrames;
            }
            // Re-perches only when neither the run nor a full-body clip is under way, so showing
            // the model mid-sequence leaves its motion alone.
            if (shown && !running && playing == null) Perch();
        }

        /// <summary>
        /// Frames left in the renderer check that starts when the model is shown. 0 means the check
        /// is idle.
        /// </summary>
        int restoring;

        // The frames over which the renderers are checked after the model is shown.
        const int restoreFrames = 20;

        // What the model, its renderers and its animator are doing, for the log.
        public string Describe()
        {
            // Reads state only and changes nothing, so it can be called at any point for the log.
            if (!model) return GetType().Name + ": no model";

            int total = 0, enabled = 0, visible = 0;
            // Starts as a zero-size box at the model's origin, so the logged bounds always include
            // the origin.
            Bounds bounds = new Bounds(model.transform.position, Vector3.zero);
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
            {
                total++;
                if (r.enabled && r.gameObject.activeInHierarchy) enabled++;
                if (r.isVisible) visible++;
                bounds.Encapsulate(r.bounds);
            }

            // Which renderers are not drawn - a character left with their mesh off while an animation is
            // meant to show them is otherwise invisible.
            System.Text.StringBuilder off = new System.Text.StringBuilder();
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
                if (!r.enabled || !r.gameObject.activeInHierarchy)
                    off.Append($"\n      off: {r.name} (enabled {r.enabled}, object {r.gameObject.activeSelf}/{r.gameObject.activeInHierarchy})");

            string layers = "";
            // Layers are listed only while the animator is active and enabled. Each shows its
            // weight and its first current clip, or "-".
            if (animator && animator.isActiveAndEnabled)
                for (int i = 0; i < animator.layerCount; i++)
                {
                    AnimatorClipInfo[] c = animator.GetCurrentAnimatorClipInfo(i);
                    layers += $" [{animator.GetLayerName(i)} w{animator.GetLayerWeight(i):F1} {(c.Length > 0 ? c[0].clip.name : "-")}]";
                }

            RoR2.CharacterModel characterModel = model.GetComponentInChildren<RoR2.CharacterModel>(true);
            return $"{GetType().Name}: active {model.activeSelf}, at {model.transform.position:F1} scale {model.transform.lossyScale.x:F2}, " +
                $"renderers {total} (on {enabled}, seen {visible}), bounds {bounds.center:F1} size {bounds.size:F1}, animator {(animator ? animator.enabled.ToString() : "-")}, " +
                $"characterModel {(characterModel ? characterModel.visibility.ToString() : "-")}, layers" + layers + off;
        }

        // Sets the clash clip and the jutsu's growth and scale to try, and returns what is now set so the
        // log shows it.
        public string TryThrust(string state, float seconds, float holdAt, float growth, float scale)
        {
            // "stance" clears the clash, so Stop skids instead. Any other state becomes a
            // full-body clash blended in over 0.08 s. The hold is cleared so the clash freezes at
            // holdAt instead of handing over, and a growth or scale of zero or less keeps the
            // current value.
            clash = state == "stance" ? null : new ValleyClip(state, seconds, holdAt, true, 0.08f);
            hold = null;
            if (growth > 0f) jutsuGrowth = growth;
            if (scale > 0f) jutsuScale = scale;
            return GetType().Name + $": clash {state} {seconds:F2}s hold at {holdAt:F2}, growth {jutsuGrowth:F2}, scale {jutsuScale:F2}, " +
                $"has state: {animator && fullLayerIndex >= 0 && animator.HasState(fullLayerIndex, Animator.StringToHash(state))}";
        }

        // A character may carry none of the parameters the locomotion blend reads, and then setting one
        // warns - so a parameter is set only where the controller declares it.
        void Parameter(string name, bool value)
        {
            // Setting a parameter the controller lacks is skipped silently.
            if (parameters.Contains(name)) animator.SetBool(name, value);
        }

        void Parameter(string name, float value)
        {
            if (parameters.Contains(name)) animator.SetFloat(name, value);
        }

        /// <summary>
        /// Brings the actor back to rest: the jutsu is gone, the flags are reset and the perch is
        /// taken again.
        /// </summary>
        public virtual void End()
        {
            DropJutsu();
            running = false;
            grounded = true;
            Perch();
        }

        public void Destroy()
        {
            // End runs first because a jutsu already handed to the stage is no longer under the
            // model and would outlive it.
            End();
            if (model) UnityEngine.Object.Destroy(model);
        }

        /// <summary>
        /// Subclass hooks: Formed runs right after a new jutsu is made at Run, Met at Meet, Holding
        /// with the hold share, Burst after the jutsu is dropped, Puff through PuffAt, and Ticked
        /// at the end of each animated Tick.
        /// </summary>
        protected virtual void Formed() { }
        protected virtual void Met() { }
        protected virtual void Holding(float share) { }
        protected virtual void Burst() { }
        protected virtual void Puff(Vector3 at, float size) { }
        protected virtual void Ticked(float time) { }

        // An effect spawned at a point, facing forward where a direction is given.
        protected static void Effect(GameObject effect, Vector3 at, float scale, Vector3 forward = default, bool flag = false)
        {
            if (!effect) return;
            EffectData data = new EffectData { origin = at, scale = scale, genericBool = flag };
            // A zero forward vector leaves the rotation unset.
            if (forward != Vector3.zero) data.rotation = Quaternion.LookRotation(forward);
            EffectManager.SpawnEffect(effect, data, false);
        }

        protected void Sound(string sound)
        {
            if (model && !string.IsNullOrEmpty(sound)) Util.PlaySound(sound, model);
        }

        bool Animating
        {
            get { return animator && animator.isActiveAndEnabled; }
        }

        /// <summary>
        /// Does nothing without a live animator, a clip, a found layer or the named state. Only a
        /// missing state is logged.
        /// </summary>
        protected void Play(ValleyClip clip)
        {
            if (!Animating || clip == null) return;
            int layer = clip.fullBody ? fullLayerIndex : bodyLayerIndex;
            if (layer < 0) return;

            if (!animator.HasState(layer, Animator.StringToHash(clip.state)))
            {
                Log.Warning("Valley: " + GetType().Name + " has no state " + clip.state);
                return;
            }

            // Retimed so that the clip lasts its given seconds, where it has any.
            float rate = 1f;
            float length;
            // A 1.2 s clip asked to last 0.6 s plays at rate 2. With no seconds given, or no known
            // length, the rate stays 1.
            if (clip.seconds > 0f && clipLengths.TryGetValue(clip.state, out length) && length > 0f)
                rate = length / clip.seconds;

            if (clip.fullBody)
            {
                // Only full-body clips are retimed and tracked in playing for Tick's hold check.
                Parameter(rateParameter, rate);
                playing = clip;
            }
            else
            {
                playing = null;
                Parameter(rateParameter, 1f);

                // A body-layer clip empties the full-body layer first.
                if (fullLayerIndex >= 0)
                    animator.CrossFadeInFixedTime("BufferEmpty", 0.1f, fullLayerIndex);
            }
            animator.CrossFadeInFixedTime(clip.state, clip.blend, layer);
        }

        /// <summary>
        /// Used at Make, Perch, Show and End. It clears any halt and full-body clip before choosing
        /// between the sampled pose and the animated perch.
        /// </summary>
        protected void Perch()
        {
            playing = null;
            Unhalt();
            // With a perch pose, the animator is switched off and the pose sampled onto the model.
            if (perchPose && animator && animator.gameObject.activeInHierarchy)
            {
                // The animator is switched off so it cannot overwrite the sampled pose. Unhalt
                // switches it back on when motion next starts.
                animator.enabled = false;
                perchPose.SampleAnimation(animator.gameObject, perchPoseAt);
                return;
            }

            // Otherwise the perch clip is played, or the full-body layer emptied, and the body layer idles.
            if (!Animating) return;
            Parameter(rateParameter, 1f);

            // Without a perch clip, the full-body layer fades out over haltTime, 0.25 s.
            if (perch != null) Play(perch);
            else if (fullLayerIndex >= 0) animator.CrossFadeInFixedTime("BufferEmpty", haltTime, fullLayerIndex);

            // Idle is played only where the body layer has that state and no body-layer perch clip holds it.
            if ((perch == null || perch.fullBody) && bodyLayerIndex >= 0 && animator.HasState(bodyLayerIndex, Animator.StringToHash("Idle")))
                animator.CrossFadeInFixedTime("Idle", haltTime, bodyLayerIndex);
        }

        void Run()
        {
            Unhalt();
            pace = 1f;
            step = 0f;
            lunged = false;
            if (!Animating) return;
            // A run clip replaces the fallback entirely, so Sprint and the full-body fade are
            // skipped.
            if (run != null) { Play(run); return; }

            playing = null;
            Parameter(rateParameter, 1f);
            // Without a run clip, the full-body layer is emptied quickly so the locomotion
            // parameters set in Tick drive the legs.
            if (fullLayerIndex >= 0) animator.CrossFadeInFixedTime("BufferEmpty", 0.05f, fullLayerIndex);
            if (bodyLayerIndex >= 0 && animator.HasState(bodyLayerIndex, Animator.StringToHash("Sprint")))
                animator.CrossFadeInFixedTime("Sprint", 0.05f, bodyLayerIndex);
        }

        void Unhalt()
        {
            halting = false;
            if (!animator) return;

            // Resets the speed that a halt may have wound down towards zero.
            animator.speed = 1f;

            // A sampled perch pose leaves the animator switched off.
            if (!animator.enabled) animator.enabled = true;
        }

        // The jutsu object, held in the hand and born small so the charge has somewhere to grow from.
        void MakeJutsu()
        {
            // Any earlier jutsu is destroyed first, so at most one exists per actor.
            DropJutsu();

            Transform hand = handChild != null && childLocator ? childLocator.FindChild(handChild) : null;
            // With no prefab or hand child, no jutsu is made, and Hand falls back to a point in
            // front of the chest.
            if (!jutsuPrefab || !hand) return;

            jutsu = UnityEngine.Object.Instantiate(jutsuPrefab, hand);
            jutsu.transform.localPosition = Vector3.zero;
            jutsu.transform.localRotation = Quaternion.identity;
            // Born at 0.3 of its scale, the same size Tick's growth target starts from.
            jutsuSize = jutsuScale * 0.3f;
            jutsu.transform.localScale = Vector3.one * jutsuSize;
        }

        protected void DropJutsu()
        {
            if (jutsu) UnityEngine.Object.Destroy(jutsu);
            // The reference and the out flag are cleared at once, so Tick and Follow stop using
            // the object straight away.
            jutsu = null;
            jutsuOut = false;
        }

        /// <summary>
        /// The beats At responds to.
        /// </summary>
        public enum Moment
        {
            Perch = 0,
            Vanish = 1,
            Run = 2,
            Stop = 3,
            Meet = 4,
            Burst = 5,
            Gone = 6,
        }
    }
}
