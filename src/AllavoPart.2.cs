using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using RoR2.CameraModes;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    // One half of a bond attack: each of the two partners runs one, moving its own body
    // through the same combo. The combo, the partner's id, the target and the forward
    // travel with the state's serialization.
    public abstract class AllavoPart : BaseState
    {
        // Index into the combo catalogue; serialized rather than a reference.
        public int comboIndex = -1;
        public NetworkInstanceId partnerId;
        public Vector3 target;
        public Vector3 forward;

        public AllavoCombo combo { get; private set; }
        public bool isFirst { get; private set; }

        private CharacterBody partnerBody;
        private AllavoCamera allavoCamera;
        private AimAnimator aimAnimator;
        private bool ignoringFall;
        private CharacterModel hiddenModel;
        private Animator modelAnimator;

        // The beats already handled by Passed.
        private readonly HashSet<string> passed = new HashSet<string>();

        // The animator's own parameters, for the parameter-guarded sets below.
        private readonly HashSet<string> animatorParameters = new HashSet<string>();

        protected CharacterBody partner
        {
            get
            {
                if( !partnerBody && !partnerId.IsEmpty() )
                {
                    var partnerObject = Util.FindNetworkObject( partnerId );
                    partnerBody = partnerObject ? partnerObject.GetComponent<CharacterBody>() : null;
                }
                return partnerBody;
            }
        }

        // Which side of the move these points are read against: decided once at enter.
        protected Vector3 right { get; private set; }

        public override void OnEnter()
        {
            base.OnEnter();
            combo = AllavoCombos.Get( comboIndex );
            forward = Allavo.Level( forward, characterDirection ? characterDirection.forward : transform.forward );
            right = Vector3.Cross( Vector3.up, forward ).normalized;
            isFirst = combo != null && Allavo.Is( characterBody, combo.a );

            aimAnimator = GetAimAnimator();
            if( aimAnimator )
                aimAnimator.enabled = false;

            modelAnimator = GetModelAnimator();
            if( modelAnimator )
                foreach( var param in modelAnimator.parameters )
                    animatorParameters.Add( param.name );

            if( isAuthority )
            {
                StopOtherMachines();
                characterBody.isSprinting = false;
            }

            // The combo carries the body around; landing from it must not hurt.
            if( ( characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage ) == 0 )
            {
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                ignoringFall = true;
            }

            Face( forward );
            allavoCamera = new AllavoCamera( gameObject, AnchorPosition, forward, combo != null ? combo.shots : null );
        }

        public override void Update()
        {
            base.Update();
            allavoCamera?.Update( age );
            StandStill();
        }

        // Holds the model's locomotion parameters at standing, so no run plays over the move.
        private void StandStill()
        {
            if( !modelAnimator )
                return;

            var grounded = !characterMotor || characterMotor.isGrounded;
            SetAnimatorBool( "isMoving", false );
            SetAnimatorBool( "isSprinting", false );
            SetAnimatorBool( "isGrounded", grounded );
            SetAnimatorFloat( "forwardSpeed", 0f );
            SetAnimatorFloat( "rightSpeed", 0f );
            SetAnimatorFloat( "upSpeed", characterMotor && !grounded ? characterMotor.velocity.y : 0f );
        }

        private void SetAnimatorBool( string parameter, bool value )
        {
            if( animatorParameters.Contains( parameter ) )
                modelAnimator.SetBool( parameter, value );
        }

        private void SetAnimatorFloat( string parameter, float value )
        {
            if( animatorParameters.Contains( parameter ) )
                modelAnimator.SetFloat( parameter, value );
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if( isAuthority )
            {
                if( combo == null || fixedAge >= combo.duration )
                    outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            allavoCamera?.Release( 0.6f );
            if( aimAnimator )
                aimAnimator.enabled = true;
            SetHidden( false );
            if( ignoringFall && characterBody )
                characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        private void StopOtherMachines()
        {
            foreach( var machine in gameObject.GetComponents<EntityStateMachine>() )
                if( machine != outer && machine.state != null && !( machine.state is Idle ) )
                    machine.SetNextStateToMain();
        }

        // Once a beat has arrived; returns true exactly once, so a handler can be written
        // in the beat's own terms rather than as a threshold crossed between frames.
        protected bool Passed( string beat )
        {
            if( combo == null || passed.Contains( beat ) || fixedAge < combo[beat] )
                return false;
            passed.Add( beat );
            return true;
        }

        // The seconds since a beat arrived (negative until then).
        protected float Since( string beat ) => combo == null ? 0f : fixedAge - combo[beat];

        // The three axes about the target: right of the forward, along it, and up.
        protected Vector3 Frame( float x, float z, float y = 0f ) => target + right * x + forward * z + Vector3.up * y;

        // Where a camera's named party stands.
        private Vector3 AnchorPosition( AllavoCamera.Anchor anchor )
        {
            var other = partner;
            var mine = characterBody ? characterBody.footPosition : target;
            var theirs = other ? other.footPosition : mine;
            switch( anchor )
            {
                case AllavoCamera.Anchor.A:
                    return isFirst ? mine : theirs;
                case AllavoCamera.Anchor.B:
                    return isFirst ? theirs : mine;
                case AllavoCamera.Anchor.Mid:
                    return ( mine + theirs ) * 0.5f;
                default:
                    return target;
            }
        }

        // Face the given direction now.
        protected void Face( Vector3 direction )
        {
            direction = Allavo.Level( direction, forward );
            if( characterDirection )
            {
                characterDirection.forward = direction;
                characterDirection.moveVector = direction;
            }
        }

        // Puts the body down at the given point (kept reachable from the target), still.
        protected Vector3 Appear( Vector3 feet )
        {
            var point = Allavo.Ground( Reachable( feet ), 3f, 12f );
            if( isAuthority )
            {
                TeleportHelper.TeleportBody( characterBody, point );
                if( characterMotor )
                    characterMotor.velocity = Vector3.zero;
            }
            Face( forward );
            return point;
        }

        // The point, or as near it as the world lets a body get from the target.
        protected Vector3 Reachable( Vector3 point )
        {
            var from = target + Vector3.up;
            var path = point + Vector3.up - from;
            var distance = path.magnitude;
            if( distance > 0.01f && Physics.SphereCast( from, 0.4f, path / distance, out var hit, distance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore ) )
                return from + path / distance * Mathf.Max( 0f, hit.distance - 0.6f ) - Vector3.up;
            return point;
        }

        // Walks the body toward a point at the given speed, level only.
        protected void MoveToward( Vector3 point, float speed )
        {
            if( !isAuthority || !characterMotor )
                return;

            var step = point - characterBody.footPosition;
            step.y = 0f;
            var reach = speed * Time.fixedDeltaTime;
            characterMotor.rootMotion += step.magnitude > reach ? step.normalized * reach : step;
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = new Vector3( 0f, Mathf.Min( 0f, characterMotor.velocity.y ), 0f );
        }

        // Keeps the body in place, letting it fall.
        protected void Hold()
        {
            if( !isAuthority || !characterMotor )
                return;

            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = new Vector3( 0f, Mathf.Min( 0f, characterMotor.velocity.y ), 0f );
        }

        // Drives the body onto the given point within a tick, at most at the given speed.
        protected void Track( Vector3 feet, float maxSpeed = 150f )
        {
            if( !isAuthority || !characterMotor )
                return;

            var velocity = ( feet - characterBody.footPosition ) / Time.fixedDeltaTime;
            if( velocity.sqrMagnitude > maxSpeed * maxSpeed )
                velocity = velocity.normalized * maxSpeed;
            if( velocity.y > 0.5f || !characterMotor.isGrounded )
                characterMotor.Motor.ForceUnground( 0.1f );
            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = velocity;
        }

        // Keeps the body where it is, in the air too.
        protected void Hover()
        {
            if( !isAuthority || !characterMotor )
                return;

            characterMotor.moveDirection = Vector3.zero;
            characterMotor.velocity = Vector3.zero;
        }

        // A point along a jump from one point to another, peaking at the given height.
        protected static Vector3 Arc( Vector3 from, Vector3 to, float share, float height )
        {
            share = Mathf.Clamp01( share );
            return Vector3.Lerp( from, to, share ) + Vector3.up * ( height * 4f * share * ( 1f - share ) );
        }

        protected void SetHidden( bool hidden )
        {
            if( hidden && !hiddenModel )
            {
                var modelTransform = GetModelTransform();
                hiddenModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
                if( hiddenModel )
                    hiddenModel.invisibilityCount++;
            }
            else if( !hidden && hiddenModel )
            {
                hiddenModel.invisibilityCount--;
                hiddenModel = null;
            }
        }

        protected Transform PartnerModel()
        {
            var other = partner;
            return other && other.modelLocator ? other.modelLocator.modelTransform : null;
        }

        protected Transform PartnerChild( string name )
        {
            var model = PartnerModel();
            var childLocator = model ? model.GetComponent<ChildLocator>() : null;
            return childLocator ? childLocator.FindChild( name ) : null;
        }

        protected Vector3 PartnerCore( Vector3 fallback )
        {
            var other = partner;
            return other ? other.corePosition : fallback;
        }

        // The combo's closing blast at the target.
        protected BlastAttack FinalBlast( DamageTypeCombo damageType ) => new BlastAttack
        {
            attacker = gameObject,
            inflictor = gameObject,
            teamIndex = GetTeam(),
            attackerFiltering = AttackerFiltering.NeverHitSelf,
            position = target + Vector3.up,
            radius = combo != null ? combo.radius : 10f,
            falloffModel = BlastAttack.FalloffModel.None,
            baseDamage = damageStat * ( combo != null ? combo.damageCoefficient : 10f ),
            crit = RollCrit(),
            damageType = damageType,
            procCoefficient = 1f
        };

        public override void OnSerialize( NetworkWriter writer )
        {
            base.OnSerialize( writer );
            writer.Write( comboIndex );
            writer.Write( partnerId );
            writer.Write( target );
            writer.Write( forward );
        }

        public override void OnDeserialize( NetworkReader reader )
        {
            base.OnDeserialize( reader );
            comboIndex = reader.ReadInt32();
            partnerId = reader.ReadNetworkId();
            target = reader.ReadVector3();
            forward = reader.ReadVector3();
        }
    }
}
