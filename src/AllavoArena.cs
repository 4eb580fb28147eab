/*
 * Holds one arena's layout and the callbacks a scene plugs into it, reachable through the static
 * current. InPool, OnFloor and Below test a point against stored centres and radii, checking
 * horizontal distance and height separately. Throw, MoveDuel and Tremble forward to delegates the
 * scene assigns; without them they do nothing, except Throw, which falls back to a teleport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace DravaRio
{
    // A fight's arena: its floor, its stations, its pool, and the hooks a scene wires into it.
    public class AllavoArena
    {
        /// <summary>
        /// Static, so only one arena is reachable this way at a time.
        /// </summary>
        public static AllavoArena current;

        public Vector3 center;
        public float radius;
        /// <summary>
        /// Start as empty arrays rather than null so Stations can always copy them.
        /// </summary>
        public Vector3[] heads = new Vector3[0], hands = new Vector3[0];
        public Vector3 lip;
        public float lipHalfWidth;
        public float riverY;
        public Vector3[] plateaus = new Vector3[0], clearings = new Vector3[0];

        //  Whether a spot is sheltered, as the scene tells it.
        public Func<Vector3, bool> sheltered;

        //  Shakes the arena, as the scene wires it.
        public Action<float> tremble;

        //  Whether a spot is on grass, as the scene tells it.
        public Func<Vector3, bool> grass;

        //  The pool and its giant; a radius of zero means there is no pool.
        public Vector3 pool;
        public float poolRadius;
        public Vector3 poolGiant;
        public Vector3 poolFacing = Vector3.forward;
        public bool InPool(Vector3 at, float margin = 0f)
        {
            // Example: with poolRadius 20 and margin 0, a point 15 units away horizontally and 5
            // above the pool is inside; the same point 31 above is not.
            if (poolRadius <= 0f) return false;
            Vector3 flat = (at - pool); float up = flat.y; flat.y = 0f;
            return flat.sqrMagnitude <= (poolRadius + margin) * (poolRadius + margin) && up > -10f && up < 30f;
        }

        //  Moves a body where a throw lands it: the arena's own wiring where there is some, a plain teleport where there is none.
        public Action<CharacterBody, Vector3> throwTo;
        public void Throw(CharacterBody body, Vector3 to)
        {
            // The scene's throwTo gets the body as given; only the teleport fallback skips a null
            // or destroyed body.
            if (throwTo != null) throwTo(body, to);
            else if (body) TeleportHelper.TeleportBody(body, to);
        }

        //  Whether a spot stands on the grass, where the arena has some.
        public bool OnGrass(Vector3 at)
        {
            return grass != null && grass(at);
        }

        //  Moves a duel's two bodies to a place together, as the arena wires it.
        public Action<Vector3> moveDuel;
        public void MoveDuel(Vector3 at)
        {
            moveDuel?.Invoke(at);
        }

        //  Anywhere on the arena's floor: the flat circle its ground stands on, on its own level.
        public bool OnFloor(Vector3 at, float margin = 1f)
        {
            Vector3 flat = at - center; float up = flat.y; flat.y = 0f;
            // The height band runs from 6 below the centre to 25 above; margin widens only the
            // horizontal radius.
            return flat.sqrMagnitude <= (radius + margin) * (radius + margin) && up > -6f && up < 25f;
        }

        //  Whether a position lies far below the arena's floor.
        public bool Below(Vector3 at)
        {
            // Measured against the centre's height alone, whatever the horizontal distance.
            return at.y < center.y - 30f;
        }

        //  Its stations: the heads and the hands together.
        public Vector3[] Stations
        {
            get
            {
                // A new array on each call, heads first then hands, so changing it leaves the
                // arena's own arrays untouched.
                Vector3[] all = new Vector3[heads.Length + hands.Length];
                heads.CopyTo(all, 0);
                hands.CopyTo(all, heads.Length);
                return all;
            }
        }

        public void Tremble(float seconds)
        {
            tremble?.Invoke(seconds);
        }
    }
}
