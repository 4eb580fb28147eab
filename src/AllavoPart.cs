/*
 * Base entity state for one character's half of a paired move. The combo index, the partner's
 * network id, the shared target and the forward direction are written and read with the state, so
 * every copy builds the same frame. On enter it finds the combo, levels the forward direction,
 * decides whether this body is the combo's first member, stops aiming, stops the other machines on
 * the authority, suppresses fall damage and starts a camera; OnExit undoes each of these.
 * Subclasses drive the move with beat timing, frame coordinates and movement helpers, most of
 * which act only on the authority. The state returns to main once the combo's duration has passed,
 * or at once when no combo is found for the index.
 */
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.HudOverlay;

namespace DravaRio {

  // One half of a couple's move, run from a shared target and forward direction.
  public abstract class AllavoPart : BaseState {
    public int comboIndex = -1;
    public NetworkInstanceId partnerId;
    public Vector3 target, forward;

    public AllavoCombo combo { get; private set; }
    public bool isFirst { get; private set; }
    protected Vector3 right { get; private set; }
    protected CharacterBody partner {
      get {
        // The partner is looked up lazily, and every access retries while the lookup fails, so a
        // partner that is not yet found at enter can still be found later.
        if (!partnerBody && !partnerId.IsEmpty()) {
          GameObject go = Util.FindNetworkObject(partnerId);
          partnerBody = go ? go.GetComponent<CharacterBody>() : null;
        }
        return partnerBody;
      }
    }

    private CharacterBody partnerBody;
    private AllavoCamera allavoCamera;
    private AimAnimator aimAnimator;
    private bool ignoringFall;
    /// <summary>
    /// Beats already reported by Passed, so that each one fires once per state.
    /// </summary>
    private readonly HashSet<string> passed = new HashSet<string>();

    // The own model while SetHidden holds it hidden, and the animator held still during the move.
    private CharacterModel hiddenModel;
    private Animator modelAnimator;
    private readonly HashSet<string> animatorParameters = new HashSet<string>();

    public override void OnEnter() {
      base.OnEnter();
      combo = AllavoCombos.Get(comboIndex);
      forward = Allavo.Level(forward, characterDirection ? characterDirection.forward : transform.forward);
      // Right is the horizontal perpendicular of forward; for example, forward (0,0,1) gives
      // Cross(up, forward) = (1,0,0).
      right = Vector3.Cross(Vector3.up, forward).normalized;
      // With no combo isFirst is false, so anchor A resolves to the partner's feet.
      isFirst = combo != null && Allavo.Is(characterBody, combo.a);

      aimAnimator = GetAimAnimator();
      if (aimAnimator) aimAnimator.enabled = false;

      // The parameters the animator has, so StandStill only sets those.
      modelAnimator = GetModelAnimator();
      if (modelAnimator) foreach (AnimatorControllerParameter parameter in modelAnimator.parameters)
        animatorParameters.Add(parameter.name);

      // On the authority, the other machines go back to main and sprinting stops.
      if (isAuthority) {
        StopOtherMachines();
        characterBody.isSprinting = false;
      }

      // No fall damage during the move, unless the body already ignores it.
      if ((characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0) {
        characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
        // OnExit removes the flag only when this state set it, so a body that already ignored fall
        // damage keeps that flag.
        ignoringFall = true;
      }

      Face(forward);
      // The camera gets AnchorPosition to resolve its anchors, plus the combo's shots or null when
      // there is no combo. It is advanced every frame with the state's age and released with 0.6
      // in OnExit.
      allavoCamera = new AllavoCamera(gameObject, AnchorPosition, forward, combo?.shots);
    }

    public override void Update() {
      base.Update();
      allavoCamera?.Update(age);
      StandStill();
    }

    // Keeps the legs still: no movement or sprint, grounded as the motor says.
    private void StandStill() {
      if (!modelAnimator) return;
      bool grounded = !characterMotor || characterMotor.isGrounded;
      SetAnimatorBool("isMoving", false);
      SetAnimatorBool("isSprinting", false);
      SetAnimatorBool("isGrounded", grounded);
      SetAnimatorFloat("forwardSpeed", 0f);
      SetAnimatorFloat("rightSpeed", 0f);
      // Off the floor the pose follows the fall.
      SetAnimatorFloat("upSpeed", characterMotor && !grounded ? characterMotor.velocity.y : 0f);
    }

    private void SetAnimatorBool(string parameter, bool value) {
      if (animatorParameters.Contains(parameter)) modelAnimator.SetBool(parameter, value);
    }

    private void SetAnimatorFloat(string parameter, float value) {
      if (animatorParameters.Contains(parameter)) modelAnimator.SetFloat(parameter, value);
    }

    public override void FixedUpdate() {
      base.FixedUpdate();
      // Only the authority ends the move; for example, with a duration of 3 s it leaves on the
      // first fixed step at which fixedAge reaches 3.
      if (isAuthority && (combo == null || fixedAge >= combo.duration)) outer.SetNextStateToMain();
    }

    public override void OnExit() {
      allavoCamera?.Release(0.6f);
      if (aimAnimator) aimAnimator.enabled = true;
      // Showing the model on exit undoes any hide a subclass left in place, so the invisibility
      // counter is not left raised.
      SetHidden(false);
      if (ignoringFall && characterBody) characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
      base.OnExit();
    }

    // Only death interrupts the move.
    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

    private void StopOtherMachines() {
      foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>()) {
        // Idle machines and this move's own machine are left alone, and every other machine is
        // sent to its main state when the move starts.
        if (machine != outer && machine.state != null && !(machine.state is Idle)) machine.SetNextStateToMain();
      }
    }

    protected bool Passed(string beat) {
      // For example, with a beat at 1.2 s this returns false before 1.2, true on the first fixed
      // step at or after 1.2, and false from then on.
      if (combo == null || passed.Contains(beat) || fixedAge < combo[beat]) return false;
      passed.Add(beat);
      return true;
    }

    /// <summary>
    /// Gives the seconds since the beat's time, which is negative before the beat, or 0 when there
    /// is no combo.
    /// </summary>
    protected float Since(string beat) => combo != null ? fixedAge - combo[beat] : 0;
    /// <summary>
    /// Frame coordinates are x along right, z along forward and y up from the target; for example,
    /// Frame(2, -3) is 2 units right of the target and 3 units behind it.
    /// </summary>
    protected Vector3 Frame(float x, float z, float y = 0) => target + right * x + forward * z + Vector3.up * y;

    private Vector3 AnchorPosition(AllavoCamera.Anchor anchor) {
      CharacterBody partner = this.partner;
      Vector3 myFeet = characterBody ? characterBody.footPosition : target;
      Vector3 theirFeet = partner ? partner.footPosition : myFeet;
      switch (anchor) {
        // A and B are the combo's first and second members, whichever half is running; without a
        // partner, both collapse onto this body's feet.
        case AllavoCamera.Anchor.A: return isFirst ? myFeet : theirFeet;
        case AllavoCamera.Anchor.B: return isFirst ? theirFeet : myFeet;
        case AllavoCamera.Anchor.Mid: return (myFeet + theirFeet) * 0.5f;
        default: return target;
      }
    }

    protected void Face(Vector3 direction) {
      direction = Allavo.Level(direction, forward);
      if (!characterDirection) return;
      characterDirection.forward = direction;
      characterDirection.moveVector = direction;
    }

    protected Vector3 Appear(Vector3 feet) {
      // Never inside a wall: pulled back toward the target, then set on the ground near that point. Only the
      // authority teleports.
      Vector3 point = Allavo.Ground(Reachable(feet), 3f, 12f);
      if (isAuthority) {
        TeleportHelper.TeleportBody(characterBody, point);
        // Zeroing the velocity keeps speed from before the teleport from carrying the body away.
        if (characterMotor) characterMotor.velocity = Vector3.zero;
      }
      // Every copy faces forward and gets the grounded point back, including copies that do not
      // teleport.
      Face(forward);
      return point;
    }

    // The point, or where the way to it from the target's core first meets a wall, kept short of the wall.
    protected Vector3 Reachable(Vector3 point) {
      Vector3 core = target + Vector3.up;
      Vector3 toPoint = point + Vector3.up - core;
      float distance = toPoint.magnitude;
      // The cast runs from one unit above both ends. For example, with a point 10 units away and a
      // wall hit at 6, the result lies 5.4 along the way, then is lowered by the unit that was
      // added. Distances of 0.01 or less skip the cast.
      if (distance > 0.01f && Physics.SphereCast(core, 0.4f, toPoint / distance, out RaycastHit hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
        return core + toPoint / distance * Mathf.Max(0f, hit.distance - 0.6f) - Vector3.up;
      return point;
    }

    // Walks toward a point at the given speed through root motion, never rising.
    protected void MoveToward(Vector3 point, float speed) {
      if (!isAuthority || !characterMotor) return;
      Vector3 offset = point - characterBody.footPosition;
      offset.y = 0;
      float step = speed * Time.fixedDeltaTime;
      // Movement goes through root motion in steps of speed times the fixed delta, ignoring
      // height; for example, speed 10 at 0.02 s steps moves 0.2 per step, and a gap shorter than
      // one step is closed exactly.
      characterMotor.rootMotion += offset.magnitude > step ? offset.normalized * step : offset;
      characterMotor.moveDirection = Vector3.zero;
      // Upward velocity is removed but falling is kept, so the body can still drop to the floor.
      characterMotor.velocity = new Vector3(0, Mathf.Min(0, characterMotor.velocity.y), 0);
    }

    protected void Hold() {
      if (!isAuthority || !characterMotor) return;
      characterMotor.moveDirection = Vector3.zero;
      characterMotor.velocity = new Vector3(0, Mathf.Min(0, characterMotor.velocity.y), 0);
    }

    protected void Track(Vector3 feet, float maxSpeed = 150f) {
      if (!isAuthority || !characterMotor) return;
      // This is the velocity that would reach the feet point in one fixed step, capped at
      // maxSpeed; for example, a gap of 1 unit at 0.02 s gives 50, which is under the default cap
      // of 150.
      Vector3 velocity = (feet - characterBody.footPosition) / Time.fixedDeltaTime;
      if (velocity.sqrMagnitude > maxSpeed * maxSpeed) velocity = velocity.normalized * maxSpeed;
      if (velocity.y > 0.5f || !characterMotor.isGrounded) characterMotor.Motor.ForceUnground();
      characterMotor.moveDirection = Vector3.zero;
      characterMotor.velocity = velocity;
    }

    protected void Hover() {
      if (!isAuthority || !characterMotor) return;
      characterMotor.moveDirection = Vector3.zero;
      characterMotor.velocity = Vector3.zero;
    }

    protected static Vector3 Arc(Vector3 from, Vector3 to, float share, float height) {
      share = Mathf.Clamp01(share);
      // The lift is a parabola that peaks at the midpoint, where height*4*0.5*0.5 equals height;
      // share 0.25 gives 0.75 of the height, and shares outside 0 to 1 are clamped.
      return Vector3.Lerp(from, to, share) + Vector3.up * (height * 4 * share * (1 - share));
    }

    // Hidden through the vanilla counter, so it clears with everything else; showing decrements once.
    protected void SetHidden(bool hidden) {
      // Because hiddenModel is already set, repeated hide calls add only one count; a model
      // without a CharacterModel is never counted.
      if (hidden && !hiddenModel) {
        Transform model = GetModelTransform();
        hiddenModel = model ? model.GetComponent<CharacterModel>() : null;
        if (hiddenModel) hiddenModel.invisibilityCount++;
      } else if (!hidden && hiddenModel) {
        hiddenModel.invisibilityCount--;
        hiddenModel = null;
      }
    }

    protected Transform PartnerModel() {
      CharacterBody partner = this.partner;
      return partner && partner.modelLocator ? partner.modelLocator.modelTransform : null;
    }

    /// <summary>
    /// A missing partner, model, locator or child gives null.
    /// </summary>
    protected Transform PartnerChild(string name) {
      Transform model = PartnerModel();
      ChildLocator locator = model ? model.GetComponent<ChildLocator>() : null;
      return locator ? locator.FindChild(name) : null;
    }

    protected Vector3 PartnerCore(Vector3 fallback) {
      CharacterBody partner = this.partner;
      return partner ? partner.corePosition : fallback;
    }

    // The closing blast at the target, with the combo's radius and damage coefficient.
    protected BlastAttack FinalBlast(DamageTypeCombo damageType) {
      // Without a combo the blast falls back to a radius of 10 and a coefficient of 10. With no
      // falloff, every target it hits takes full damage, and crit is rolled once for the whole
      // blast. The attack is returned without being fired.
      return new BlastAttack {
        attacker = gameObject,
        inflictor = gameObject,
        teamIndex = GetTeam(),
        attackerFiltering = AttackerFiltering.NeverHitSelf,
        position = target + Vector3.up,
        radius = combo != null ? combo.radius : 10f,
        falloffModel = BlastAttack.FalloffModel.None,
        baseDamage = damageStat * (combo != null ? combo.damageCoefficient : 10f),
        crit = RollCrit(),
        damageType = damageType,
        procCoefficient = 1f
      };
    }

    public override void OnSerialize(NetworkWriter writer) {
      base.OnSerialize(writer);
      // The order must match OnDeserialize field for field, because these fields carry the move's
      // frame to the other copies of the state.
      writer.Write(comboIndex);
      writer.Write(partnerId);
      writer.Write(target);
      writer.Write(forward);
    }

    public override void OnDeserialize(NetworkReader reader) {
      base.OnDeserialize(reader);
      comboIndex = reader.ReadInt32();
      partnerId = reader.ReadNetworkId();
      target = reader.ReadVector3();
      forward = reader.ReadVector3();
    }
  }
}
