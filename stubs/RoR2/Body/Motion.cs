// Stand-in for RoR2's CharacterMotor, InputBankTest, CharacterDirection, TeleportHelper and JumpVolume (the game): movement held and applied kinematically.
using UnityEngine;
using KinematicCharacterController;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity, rootMotion, moveDirection;
        public bool isGrounded;

        public KinematicCharacterMotor Motor
        {
            get
            {
                var m = GetComponent<KinematicCharacterMotor>();
                return m ? m : gameObject.AddComponent<KinematicCharacterMotor>();
            }
        }

        public bool hasEffectiveAuthority { get { var b = GetComponent<CharacterBody>(); return !b || b.hasEffectiveAuthority; } }

        // Moves by velocity and root motion each fixed step (no gravity or collisions are simulated).
        void FixedUpdate()
        {
            var step = velocity * Time.fixedDeltaTime + rootMotion;
            rootMotion = Vector3.zero;
            if (step != Vector3.zero) transform.position += step;
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
        }

        Vector3 _aimDirection = Vector3.forward;
        public Vector3 aimDirection { get => _aimDirection; set => _aimDirection = value.sqrMagnitude > 0f ? value.normalized : _aimDirection; }
        public Vector3 moveVector;
        public ButtonState jump, skill1, skill2, skill3, skill4;

        public Vector3 aimOrigin
        {
            get { var b = GetComponent<CharacterBody>(); return b ? b.corePosition : transform.position; }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
        public Vector3 moveVector;
    }

    public static class TeleportHelper
    {
        // Puts the body's feet at the point and forgets the motor's pending movement.
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            if (!body) return;
            var motor = body.characterMotor;
            if (motor) { motor.Motor.SetPosition(targetFootPosition); motor.rootMotion = Vector3.zero; }
            else body.transform.position = targetFootPosition;
        }
    }

    // A volume that launches characters entering it (nothing enters one here: no physics is simulated); src reads its sound.
    public class JumpVolume : MonoBehaviour
    {
        public string jumpSoundString;
    }
}
