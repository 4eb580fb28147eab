using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace DravaRio
{
    // a figure occupying the valley. the stage builds the two from stock survivor skins
    // and owns the clock; the actor only ever answers to it (At/Tick/Reach/Follow)

    public abstract class AllavoValleyActor
    {
        public enum Moment { Perch, Vanish, Run, Stop, Meet, Burst, Gone }

        public AllavoValleyStage stage;
        public bool naruto;
        public GameObject model;
        public float runSpeed;                  // the curve's own stride, metres a second
        public float pace = 1f;                 // matches the animation to that stride when the run and the approach differ
        public float step;                      // the pelvis height in metres while running

        protected Animator animator;
        protected ChildLocator childLocator;    // the hand the jutsu lives in
        public ValleyClip perch;                // perch and run fall back to the idle and sprint states, which stock generics carry
        public AnimationClip perchPose;         // or a pose in a loop, which the generic states are not
        public float perchPoseAt;
        public ValleyClip run;
        public ValleyClip lunge;                // played once, partway down the curve
        public ValleyClip clash;                // played at the stop, and
        public ValleyClip hold;                 //   held after it once it has finished

        public string fullBodyLayer = "FullBody, Override";
        public string rateParameter = "Roll.playbackRate";
        public float jutsuScale = 1f;
        public float jutsuGrowth = 1.6f;        // how far it swells again over the meeting
        public string bodyLayer = "Body";
        public string handChild;
        public Color glow = new Color(0.55f, 0.75f, 1f);
        public GameObject jutsuPrefab;
        protected GameObject jutsu;
        bool jutsuOut;                          // it has left the hand for the stage
        ValleyClip playing;
        bool running;
        bool halting;
        bool lunged;

        const float haltTime = 0.25f;
        const float slowestPace = 0.35f;        //   how slowly the feet may go when the stride relaxes into the stop
        float jutsuSize;
        readonly HashSet<string> parameters = new HashSet<string>();
        int fullLayerIndex = -1, bodyLayerIndex = -1;
        readonly Dictionary<string, float> clipLengths = new Dictionary<string, float>();
        bool grounded = true;

        // the arm is found by where its joints are, not by what a joint happens to be called,
        // because a reskin's rig keeps the shapes and not the names
        Transform shoulder, elbow, palm;

        const float reachTime = 0.44999993f;
        const float straightness = 0.9f;
        const float meetTime = 0.2f;

        protected abstract GameObject MakeModel();

        public bool Make()
        {
            model = MakeModel();
            if (!model) return false;
            model.name = "AllavoValley " + GetType().Name;
            animator = model.GetComponentInChildren<Animator>();
            childLocator = model.GetComponentInChildren<ChildLocator>();
            if (animator)
            {
                animator.applyRootMotion = false;
                animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;  // keeps animating while out of sight

                foreach (var param in animator.parameters) parameters.Add(param.name);
                fullLayerIndex = animator.GetLayerIndex(fullBodyLayer);
                bodyLayerIndex = animator.GetLayerIndex(bodyLayer);
                if (animator.runtimeAnimatorController)
                    foreach (var clip in animator.runtimeAnimatorController.animationClips)
                        if (clip && !clipLengths.ContainsKey(clip.name)) clipLengths[clip.name] = clip.length;
            }
            FindArm();
            Perch();
            return true;
        }

        // the hand is named; shoulder and elbow are not, and a reskin keeps the shapes but not always the names
        void FindArm()
        {
            palm = handChild != null && childLocator ? childLocator.FindChild(handChild) : null;
            if (!palm) return;
            // walking back up, the first joint more than a hand's length from the palm is the elbow,
            // and the next one more than that from the elbow is the shoulder, so short seams in a limb are skipped
            float scale = Mathf.Max(0.01f, model.transform.lossyScale.x);
            for (Transform t = palm.parent; t && t != model.transform; t = t.parent)
                if (!elbow)
                {
                    if (Vector3.Distance(t.position, palm.position) / scale > 0.15f) elbow = t;
                }
                else if (Vector3.Distance(t.position, elbow.position) / scale > 0.15f) { shoulder = t; break; }
            Log.Info("Valley: " + GetType().Name + "'s arm: shoulder " + (shoulder ? shoulder.name : "-") + ", elbow " + (elbow ? elbow.name : "-") + ", palm " + palm.name);
        }

        // a figure off a survivor: the model copied away from its body,
        // and nothing the game does to a survivor in play is left standing to fight the clips
        public static GameObject ModelOf(GameObject bodyPrefab, params string[] dropComponents)
        {
            var locator = bodyPrefab ? bodyPrefab.GetComponent<ModelLocator>() : null;
            var source = locator ? locator.modelTransform : null;
            if (!source) return null;
            bool was = source.gameObject.activeSelf;
            source.gameObject.SetActive(false);   // so the copy comes out asleep, whatever the source's state is
            var copy = UnityEngine.Object.Instantiate(source.gameObject);
            source.gameObject.SetActive(was);
            var keep = new HashSet<string>(dropComponents ?? new string[0]);
            // joints and the game's parts first, colliders and rigidbodies after,
            // because the first depend on the second
            for (int pass = 0; pass < 2; pass++)
                foreach (var c in copy.GetComponentsInChildren<Component>(true))
                {
                    if (!c || c is Transform) continue;
                    bool phys = c is Joint || c is HurtBox || c is HurtBoxGroup || c is HitBox || c is HitBoxGroup
                        || c is AimAnimator || c is FootstepHandler || keep.Contains(c.GetType().Name);
                    bool coll = c is Collider || c is Rigidbody;
                    if (pass == 0 ? phys : coll) UnityEngine.Object.DestroyImmediate(c);
                }
            copy.SetActive(true);
            return copy;
        }

        public void At(Moment moment)
        {
            switch (moment)
            {
                case Moment.Perch:
                    running = false; grounded = true;
                    Perch();
                    break;
                case Moment.Vanish:
                case Moment.Gone:
                    running = false; grounded = true;
                    Unhalt();
                    DropJutsu();
                    break;
                case Moment.Run:
                    grounded = true; running = true;
                    Run();
                    MakeJutsu();
                    Formed();
                    break;
                case Moment.Stop:
                    running = false; grounded = true;
                    if (clash != null) Play(clash);
                    else halting = true;
                    break;
                case Moment.Meet:
                    if (jutsu) { jutsu.transform.SetParent(stage.transform, true); jutsuOut = true; }
                    Met();
                    break;
                case Moment.Burst:
                    DropJutsu();
                    Burst();
                    break;
            }
        }

        public void Tick(float time)
        {
            if (!Animating) return;
            if (lunge != null && running && !lunged && time >= 1.45f)
            { lunged = true; Play(lunge); }

            bool moving = running || halting;
            if (halting) animator.speed = Mathf.MoveTowards(animator.speed, 0f, Time.deltaTime / haltTime * slowestPace);
            else if (running) animator.speed = Mathf.Lerp(slowestPace, 1f, pace);
            Parameter("isGrounded", grounded);
            Parameter("isMoving", moving);
            Parameter("isSprinting", moving);
            Parameter("forwardSpeed", moving ? 1f : 0f);
            Parameter("rightSpeed", 0f);
            Parameter("aimPitchCycle", 0.5f);
            Parameter("aimYawCycle", 0.5f);
            Parameter("walkSpeed", moving ? runSpeed : 0f);
            Parameter("upSpeed", grounded ? 0f : -2f);

            if (playing != null && fullLayerIndex >= 0)
            {
                var info = animator.GetCurrentAnimatorStateInfo(fullLayerIndex);
                if (info.IsName(playing.state))
                {
                    if (playing == clash && hold != null && info.normalizedTime >= 0.98f) Play(hold);
                    else if (playing.holdAt >= 0f && info.normalizedTime >= playing.holdAt)
                        Parameter(rateParameter, 0f);
                }
            }
            // while in the hand it grows toward its full size
            if (jutsu && !jutsuOut)
            {
                float toward = jutsuScale * Mathf.Lerp(0.3f, 1f, Mathf.Clamp01((time - 0.3f) / 0.8f));
                jutsuSize = Mathf.MoveTowards(jutsuSize, toward, Time.deltaTime * jutsuScale * 4f);
                jutsu.transform.localScale = Vector3.one * jutsuSize;
            }
            if (time >= 1.95f && time < 3.5f) Holding((time - 1.95f) / 1.55f);   // how long the thrust presses before the burst
            Ticked(time);
        }

        // the elbow straightens and the shoulder turns the hand toward the target,
        // blended in over the reach
        public void Reach(float time, Vector3 target)
        {
            if (!shoulder || !elbow || !palm || !Animating) return;
            float w = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((time - 1.45f) / reachTime));
            if (w <= 0f) return;
            Vector3 arm = elbow.position - shoulder.position, fore = palm.position - elbow.position;
            if (arm.sqrMagnitude > 1e-6f && fore.sqrMagnitude > 1e-6f)
                elbow.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(fore, arm), w * straightness) * elbow.rotation;
            Vector3 to = palm.position - shoulder.position, goal = target - shoulder.position;
            if (to.sqrMagnitude > 1e-6f && goal.sqrMagnitude > 1e-6f)
                shoulder.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(to, goal), w) * shoulder.rotation;
        }

        // once out of the hand, the jutsu travels from the hand to the middle and swells as it goes
        public void Follow(float time, Vector3 middle)
        {
            if (!jutsu || !jutsuOut || !model) return;
            float p = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((time - 1.95f) / meetTime));
            jutsu.transform.position = Vector3.Lerp(Hand(), middle, p);
            // a small shimmer on top of the growth, kept small so the size doesn't jump
            float shimmer = 1f + 0.05f * Mathf.Sin(time * 40f) + 0.03f * Mathf.Sin(time * 23f);
            jutsuSize = jutsuScale * Mathf.Lerp(1f, jutsuGrowth, p) * shimmer;
            jutsu.transform.localScale = Vector3.one * jutsuSize * model.transform.lossyScale.x;
        }

        public void Show(bool shown)
        {
            if (model && model.activeSelf != shown) model.SetActive(shown);
            if (shown && !running && playing == null) Perch();   // a model that was inactive has lost its animator's state
        }

        public void PuffAt(Vector3 at, float size) { Puff(at, size); }

        public virtual void End()
        {
            DropJutsu();
            running = false; grounded = true;
            Perch();
        }

        public void Destroy()
        {
            End();
            if (model) UnityEngine.Object.Destroy(model);
        }

        protected virtual void Formed() { }
        protected virtual void Met() { }
        protected virtual void Holding(float share) { }   // the share of the hold from the meeting to the burst, 0 to 1
        protected virtual void Burst() { }
        protected virtual void Puff(Vector3 at, float size) { }
        protected virtual void Ticked(float time) { }

        // where the jutsu is held: the hand child in world space, or a point before the chest without one
        public Vector3 Hand()
        {
            Transform hand = handChild != null && childLocator ? childLocator.FindChild(handChild) : null;
            if (hand) return hand.position;
            if (!model) return Vector3.zero;   // no model yet, or none any more
            return model.transform.position + model.transform.up * chestHeight * model.transform.lossyScale.y
                + model.transform.forward * 0.5f;
        }

        public float chestHeight = 1.15f;   // metres up from the feet to a held hand, for a figure at full size

        // the shoulder's height off the ground, or negative before there is a figure wearing one
        public float ShoulderHeight
        {
            get
            {
                if (!shoulder || !model) return -1f;
                return shoulder.position.y - model.transform.position.y;
            }
        }

        // a one-off effect where the figure is, with no owner to hang off,
        // so it still plays where the figure stood
        protected static void Effect(GameObject effect, Vector3 at, float scale, Vector3 forward = default, bool flag = false)
        {
            if (!effect) return;
            var data = new EffectData { origin = at, scale = scale, genericBool = flag };
            if (forward != Vector3.zero) data.rotation = Quaternion.LookRotation(forward);
            EffectManager.SpawnEffect(effect, data, false);
        }

        protected void Sound(string sound)
        {
            if (model && !string.IsNullOrEmpty(sound)) Util.PlaySound(sound, model);
        }

        bool Animating { get { return animator && animator.isActiveAndEnabled; } }

        protected void Play(ValleyClip clip)
        {
            if (!Animating || clip == null) return;
            int layer = clip.fullBody ? fullLayerIndex : bodyLayerIndex;
            if (layer < 0) return;
            if (!animator.HasState(layer, Animator.StringToHash(clip.state)))
            { Log.Warning("Valley: " + GetType().Name + " has no state " + clip.state); return; }

            float rate = 1f;
            float length;
            if (clip.seconds > 0f && clipLengths.TryGetValue(clip.state, out length) && length > 0f) rate = length / clip.seconds;
            if (clip.fullBody)
            {
                Parameter(rateParameter, rate);
                playing = clip;
            }
            else
            {
                playing = null;
                Parameter(rateParameter, 1f);
                if (fullLayerIndex >= 0) animator.CrossFadeInFixedTime("BufferEmpty", 0.1f, fullLayerIndex);
            }
            animator.CrossFadeInFixedTime(clip.state, clip.blend, layer, 0f);
        }

        // a pose in a loop beats the generic idle state, which is just the figure standing
        protected void Perch()
        {
            playing = null;
            Unhalt();
            if (perchPose && animator && animator.gameObject.activeInHierarchy)
            {
                animator.enabled = false;
                perchPose.SampleAnimation(animator.gameObject, perchPoseAt);
                return;
            }
            if (!Animating) return;
            Parameter(rateParameter, 1f);
            if (perch != null) Play(perch);
            else if (fullLayerIndex >= 0) animator.CrossFadeInFixedTime("BufferEmpty", haltTime, fullLayerIndex);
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
            if (run != null) { Play(run); return; }
            playing = null;
            Parameter(rateParameter, 1f);
            if (fullLayerIndex >= 0) animator.CrossFadeInFixedTime("BufferEmpty", 0.05f, fullLayerIndex);
            if (bodyLayerIndex >= 0 && animator.HasState(bodyLayerIndex, Animator.StringToHash("Sprint")))
                animator.CrossFadeInFixedTime("Sprint", 0.05f, bodyLayerIndex);
        }

        void Unhalt()
        {
            halting = false;
            if (!animator) return;
            animator.speed = 1f;
            if (!animator.enabled) animator.enabled = true;   // the perch's pose took the animator off
        }

        void MakeJutsu()
        {
            DropJutsu();
            Transform hand = handChild != null && childLocator ? childLocator.FindChild(handChild) : null;
            if (!jutsuPrefab || !hand) return;
            jutsu = UnityEngine.Object.Instantiate(jutsuPrefab, hand);
            jutsu.transform.localPosition = Vector3.zero;
            jutsu.transform.localRotation = Quaternion.identity;
            jutsuSize = jutsuScale * 0.3f;   //   small at the start of the sequence and grows under the hand for a moment
            jutsu.transform.localScale = Vector3.one * jutsuSize;
        }

        protected void DropJutsu()
        {
            if (jutsu) UnityEngine.Object.Destroy(jutsu);
            jutsu = null;
            jutsuOut = false;
        }

        // sets the clash state to try ("stance" for none) and the jutsu's sizes, and reports them
        public string TryThrust(string state, float seconds, float holdAt, float growth, float scale)
        {
            clash = state == "stance" ? null : new ValleyClip(state, seconds, holdAt, true, 0.08f);
            hold = null;
            if (growth > 0f) jutsuGrowth = growth;
            if (scale > 0f) jutsuScale = scale;
            return $"{GetType().Name}: clash {state} {seconds:F2}s hold at {holdAt:F2}, growth {jutsuGrowth:F2}, scale {jutsuScale:F2}, "
                + $"has state: {animator && fullLayerIndex >= 0 && animator.HasState(fullLayerIndex, Animator.StringToHash(state))}";
        }

        // an animator without the parameter is left alone
        void Parameter(string name, bool value) { if (parameters.Contains(name)) animator.SetBool(name, value); }
        void Parameter(string name, float value) { if (parameters.Contains(name)) animator.SetFloat(name, value); }
    }
}
