/*
 * Holds one combo for a pair of characters: its timing, damage, radius, named tuning numbers and
 * camera shots.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DravaRio {
  public class AllavoCombo {
    public string id;
    public string a;
    public string b;
    public float duration;
    public float damageCoefficient = 25;
    public float radius = 15;
    public Dictionary<string, float> numbers = new Dictionary<string, float>();
    public AllavoCamera.Shot[] shots = new AllavoCamera.Shot[0];

    public float this[string name] {
      get {
        float value;
        if (numbers.TryGetValue(name, out value))
          return BodySpacing(name, value) ? value * 1.17f : value;
        // A missing name logs a warning and reads as 0 instead of throwing.
        Log.Warning($"{id} has no number {name}");
        return 0;
      }
    }

    public bool Has(string character) => character == a || character == b;

    static bool BodySpacing(string name, float value) {
      return name.EndsWith("Side") && Mathf.Abs(value) < 2.5f;
    }
  }
}
