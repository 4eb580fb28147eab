// Stand-in for KinematicCharacterController's KinematicCharacterMotor (KCC library): places a character; no collision solving.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public void SetPosition(Vector3 position, bool bypassInterpolation = true) => transform.position = position;

        // Leaves the ground: the character motor on the same object stops being grounded.
        public void ForceUnground(float time = 0.1f)
        {
            var motor = GetComponent<RoR2.CharacterMotor>();
            if (motor) motor.isGrounded = false;
        }
    }
}
