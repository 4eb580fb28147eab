/*
 * Holds one team combo's data: its two characters, damage, radius, length, named tuning numbers
 * and camera shots. The indexer reads the numbers and widens small side offsets by the same 1.17
 * factor the reel uses for body spacing.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace DravaRio
{
    public class AllavoCombo
    {
        public string id;
        public string a;
        public string b;
        public float damageCoefficient = 25f;
        public float radius = 15f;
        public float duration;
        public Dictionary<string, float> numbers = new Dictionary<string, float>();
        public AllavoCamera.Shot[] shots = new AllavoCamera.Shot[0];

        public float this[string name]
        {
            get
            {
                float value;
                if (numbers.TryGetValue(name, out value))
                    return BodySpacing(name, value) ? value * 1.17f : value;
                Log.Warning(id + " has no number " + name);
                return 0f;
            }
        }
        public bool Has(string character)
        {
            // True when the character is either of the combo's two names.
            return character == a || character == b;
        }

        /// <summary>Small side offsets are measured between the bodies and widen with the body spacing.</summary>
        static bool BodySpacing(string name, float value)
        {
            // The suffix test is case-sensitive; −2 qualifies, but 2.5 does not.
            return name.EndsWith("Side") && Mathf.Abs(value) < 2.5f;
        }
    }
}
