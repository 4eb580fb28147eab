/*
 * Carries a body along a planned leap and ends that ride across the games. A start trigger carries
 * monsters on its own, with no message. Rides started by the server arrive as RideMessage and
 * become a ValleyRide on the game with authority. Each fixed tick, ValleyRide moves the body to
 * the leap's point for that moment, adds any steering, and lets it go at the end or when it jumps.
 * A jump sends RideOverMessage to the server, which passes it on so every game ends that body's
 * escort. ValleyFallGuard keeps fall cover on a launched body until it lands.
 */
using KinematicCharacterController;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    namespace FinalValley
    {
        // the trigger at a way's start: a monster (no player, no boss) that walks into it is carried along the way, covered against the fall while it rides.
        internal class ValleyLauncher : MonoBehaviour
        {
            public ValleyRoutes.Route route;

            /// <summary>
            /// runs on every game that sees the overlap. The fall cover is applied only on the
            /// server, and the ride only on the game with authority, so each effect happens once.
            /// </summary>
            void OnTriggerEnter(Collider other)
            {
                CharacterBody body = other.GetComponent<CharacterBody>();
                CharacterMotor motor = other.GetComponent<CharacterMotor>();
                // both components are looked up on the collider's own object, so a collider on a
                // child object finds nothing and is ignored. A body already riding is skipped, so
                // entering the trigger again doesn't restart its ride.
                if (!body || !motor || body.isPlayerControlled || body.isChampion || body.GetComponent<ValleyRide>()) return;
                AllavoLeap way = ValleyRoutes.Way(body.footPosition, route.to);
                if (NetworkServer.active) body.AddTimedBuff(JunkContent.Buffs.IgnoreFallDamage, way.Duration + 1f);
                // free is left false, so monsters can't steer or jump off.
                if (motor.hasEffectiveAuthority) body.gameObject.AddComponent<ValleyRide>().Begin(way);
            }
        }

        // to every other game: I have taken this one up or put it where it lands.
        internal class RideMessage : INetMessage, ISerializableObject
        {
            NetworkInstanceId bodyId;
            Vector3 to;
            bool koi;

            /// <summary>
            /// needed so the networking layer can create an empty message and then fill it with
            /// Deserialize.
            /// </summary>
            public RideMessage() { }
            public RideMessage(NetworkInstanceId bodyId, Vector3 to, bool koi) { this.bodyId = bodyId; this.to = to; this.koi = koi; }

            /// <summary>
            /// Deserialize reads the fields in the same order they are written here; the two must
            /// stay in step.
            /// </summary>
            public void Serialize(NetworkWriter writer) { writer.Write(bodyId); writer.Write(to); writer.Write(koi); }
            public void Deserialize(NetworkReader reader) { bodyId = reader.ReadNetworkId(); to = reader.ReadVector3(); koi = reader.ReadBoolean(); }
            /// <summary>
            /// this runs on each receiving game and uses that game's view of the body and its feet.
            /// </summary>
            public void OnReceived() => ValleyRoutes.Ride(AllavoNet.FindBody(bodyId), to, koi);
        }

        // this rat is off the koi and walking on its own, wherever it is - from the server to those games (so no one else pulls the end of it away) and from the player to the server (so no one else ever can: it's their input that gives this rat up, even mid-air inside the water).
        internal class RideOverMessage : INetMessage, ISerializableObject
        {
            NetworkInstanceId bodyId;
            /// <summary>
            /// true marks the trip from the rider's game to the server; the copy the server sends
            /// on carries false.
            /// </summary>
            bool relay;                 // from the player to the server rather than back out: the server passes it on to every game

            public RideOverMessage() { }
            public RideOverMessage(NetworkInstanceId bodyId, bool relay) { this.bodyId = bodyId; this.relay = relay; }

            public void Serialize(NetworkWriter writer) { writer.Write(bodyId); writer.Write(relay); }
            public void Deserialize(NetworkReader reader) { bodyId = reader.ReadNetworkId(); relay = reader.ReadBoolean(); }
            public void OnReceived()
            {
                // a relay copy that reaches a game which isn't the server is dropped. Only the
                // copies the server sends out go on to end the escort.
                if (relay) { if (NetworkServer.active) new RideOverMessage(bodyId, false).Send(NetworkDestination.Clients); return; }
                CharacterBody body = AllavoNet.FindBody(bodyId);
                ValleyKoiEscort escort = body ? body.GetComponent<ValleyKoiEscort>() : null;
                // only the escort is ended here. The ValleyRide is already gone on the rider's own
                // game, which destroyed it when it let go.
                if (escort) escort.Over();          // and the eyes let go too, wherever this body is
            }
        }

        // a body on a way: carried from place to place along it, steerable to the side when it is free, and landed on the way once it's there.
        internal class ValleyRide : MonoBehaviour
        {
            const float SteerReach = 20f;   // cannot be steered off to one side further than this
            const float SteerSpeed = 1.6f;  // steering on its own speed, so the way it carries doesn't decide how far it can be thrown
            /// <summary>
            /// the steering offset counts in full up to t = 0.82 and fades to nothing at t = 1. At
            /// t = 0.91 it counts by half, so the body lands exactly on the leap's end.
            /// </summary>
            const float BackOnLine = 0.82f; // fully back on the way with this much left to go
            /// <summary>
            /// for example, a leap moving at 20 per second gives 6, which is kept. One moving at 60
            /// gives 18, clamped to 16. One moving at 10 gives 3, which the check in LetGo raises
            /// to 4.
            /// </summary>
            const float MinLetGoSpeed = 4f, LetGoShare = 0.3f, MaxLetGoSpeed = 16f; // given up going: the way it was carried at, part way - but always a walk or a run, never a fling up out of a clumsy bank

            AllavoLeap way;
            CharacterBody body;
            CharacterMotor motor;
            /// <summary>
            /// the fraction of the leap done, from 0 to 1.
            /// </summary>
            float t;
            bool free;      // go wherever it's steered while it's carried, and be let go by jumping
            Vector3 offset; // where it's steered to from the way itself
            Vector3 lastFeet;

            internal void Begin(AllavoLeap way, bool free = false)
            {
                this.way = way; this.free = free;
                body = GetComponent<CharacterBody>(); motor = GetComponent<CharacterMotor>();
                lastFeet = way.At(0f);          // where its feet are taken to be before the first tick moves it
            }

            void FixedUpdate()
            {
                // the ride ends without a landing push if the body dies or loses a component it
                // needs.
                if (way == null || !body || !motor || !body.healthComponent || !body.healthComponent.alive) { Destroy(this); return; }
                InputBankTest input = free ? body.inputBank : null;
                if (input && input.jump.justPressed) { LetGo(); return; }          // a rat's own jump gives the way up and walks on from there, with the momentum it has
                // a duration under 0.1 is treated as 0.1, so a very short leap still takes at
                // least a few ticks rather than finishing in one.
                t += Time.fixedDeltaTime / Mathf.Max(0.1f, way.Duration);
                Vector3 line = way.At(Mathf.Min(1, t));
                if (input) Steer(input, line);
                Vector3 wanted = line + offset * (1 - Mathf.Clamp01(Mathf.InverseLerp(BackOnLine, 1, t)));     // back to exactly where the way says by the end, so it lands on the way as it did before
                wanted = Clear(line, wanted);       // a steer pointing into a bank stops at it (it is carried in the air past it every frame, where nothing else can stop it)
                // carried in the air, over ground and water alike
                motor.Motor.ForceUnground();
                motor.velocity = Vector3.zero;
                // the position is given for the feet, so the gap between the transform and the
                // feet is added; the motor sets the transform, which ends up with the feet on the
                // wanted point.
                motor.Motor.SetPosition(wanted + (transform.position - body.footPosition), false);     // footPosition minus position each tick - how it measures the two apart
                lastFeet = wanted;
                if (t < 1) return;
                // at the end the body is pushed at 6 along the flat direction of the last 5% of
                // the leap. If that direction is nearly vertical, it is pushed at nothing.
                Vector3 push = way.To - way.At(0.95f);
                push.y = 0;
                motor.velocity = push.sqrMagnitude > 0.01f ? push.normalized * 6f : Vector3.zero;
                if (ValleyRipples.instance) ValleyRipples.instance.Drops(wanted, SteerSpeed, 0.8f);
                Destroy(this);
            }

            // steered from where it stands: the input moves the offset from the way, no further than it can reach.
            void Steer(InputBankTest input, Vector3 line)
            {
                Vector3 move = input.moveVector;
                move.y = 0;
                // for example, with a move speed of 7 the offset grows by 11.2 per second while
                // the stick is held, reaching the 20 limit in under two seconds. Releasing the
                // stick holds the offset where it is and doesn't return it.
                offset = Vector3.ClampMagnitude(offset + move * body.moveSpeed * SteerSpeed * Time.fixedDeltaTime, SteerReach);
            }

            // where a steer has pointed it as far as this clear of the way: a wall or a pole stops it there, outward from the way - only what's being pointed into
            Vector3 Clear(Vector3 line, Vector3 wanted)
            {
                Vector3 away = wanted - line;
                float far = away.magnitude;
                // an offset this small is treated as none, which also avoids dividing by almost
                // zero.
                if (far < 0.01f) return line;
                float radius = Mathf.Max(0.5f, body.radius);
                Vector3 lift = Vector3.up * Mathf.Max(radius, transform.position.y - body.footPosition.y);     // the centre, raised off the feet
                RaycastHit hit;
                // a sphere of the body's radius, at least 0.5, is swept from the leap point,
                // raised toward the body's centre, out along the offset. A hit stops the body 0.2
                // short of the surface; anything between the body and the leap point itself is not
                // checked.
                if (Physics.SphereCast(line + lift, radius, away / far, out hit, far, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    return line + away / far * Mathf.Max(0, hit.distance - 0.2f);
                return wanted;
            }

            void LetGo()    // off it and off walking on its own: it keeps part of the speed it was carried at along the way, but never less than a walk or more than a run.
            {
                Vector3 at = way.At(Mathf.Min(1, t));
                // the leap's movement over the next tick, taken from the planned curve rather than
                // the body, so steering offset doesn't count toward the let-go speed.
                Vector3 ahead = way.At(Mathf.Min(1, t + Time.fixedDeltaTime / Mathf.Max(0.1f, way.Duration))) - at;     // where along the carry the body is travelling
                ahead /= Time.fixedDeltaTime;       // its speed
                ahead = Vector3.ClampMagnitude(ahead * LetGoShare, MaxLetGoSpeed);   // part way, but never up out of a bank
                // with MaxLetGoSpeed at 16, this compares the squared speed with 16, so it applies
                // when the speed is under 4. The speed is then set to exactly MinLetGoSpeed in the
                // same direction, or to zero if there is no direction.
                if (ahead.sqrMagnitude < MaxLetGoSpeed) ahead = ahead.sqrMagnitude > 0.01f ? ahead.normalized * MinLetGoSpeed : Vector3.zero;     // some, so it isn't let go going nowhere at all
                motor.velocity = ahead;
                // the rat going on on its own is said to every game, through the server
                new RideOverMessage(AllavoNet.IdOf(body), true).Send(NetworkDestination.Server);
                if (ValleyRipples.instance) ValleyRipples.instance.Drops(lastFeet, 1.2f, 0.7f);
                Destroy(this);
            }
        }

        // a body that has been thrown into the air in the valley (a rival's throw) needs the same cover the rest of the way: nothing else takes a player the way there, and without this the fall down would be a fall out onto bare ground.
        internal class ValleyFallGuard : MonoBehaviour
        {
            /// <summary>
            /// a buff of 1 second renewed every 0.5 seconds keeps the cover overlapping, with no
            /// gap between ticks.
            /// </summary>
            const float Every = 0.5f;   // inside the one second the cover does in a tick
            const float Longest = 30f;  // never longer than any throw can carry them before they land
            const float AtLeast = 0.6f; // a throw is given the chance to fly before a ground check counts, so it can't end on the spot

            CharacterBody body;
            CharacterMotor motor;
            float age;
            float next;

            /// <summary>
            /// added by ValleyRoutes.Launch on the server, so the guard and its buffs run there.
            /// </summary>
            void Awake() { body = GetComponent<CharacterBody>(); motor = GetComponent<CharacterMotor>(); }

            void FixedUpdate()
            {
                age += Time.fixedDeltaTime;
                // the guard stops after 30 seconds, or once the body is grounded after the first
                // 0.6 seconds, so the throw has time to leave the ground first.
                if (!body || !motor || age > Longest || (age > AtLeast && motor.isGrounded)) { Destroy(this); return; }
                // next starts at 0, so the first tick adds cover at once.
                if (age < next) return;
                next = age + Every;
                body.AddTimedBuff(JunkContent.Buffs.IgnoreFallDamage, 1f);
            }
        }
    }
}
