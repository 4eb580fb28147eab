// Stand-in for RoR2's model parts (the game): ModelLocator, CharacterModel, ChildLocator, AimAnimator, Corpse, FootstepHandler, Highlight, TemporaryVisualEffect.
using System;
using UnityEngine;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public bool dontReleaseModelOnDeath;
    }

    public class CharacterModel : MonoBehaviour
    {
        public enum VisibilityLevel { Invisible, Cloaked, Revealed, Visible }

        // Above 0 the model is not drawn.
        public int invisibilityCount;
        public VisibilityLevel visibility => invisibilityCount > 0 ? VisibilityLevel.Invisible : VisibilityLevel.Visible;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair { public string name; public Transform transform; }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(string childName) { int i = FindChildIndex(childName); return i >= 0 ? transformPairs[i].transform : null; }
    }

    public class AimAnimator : MonoBehaviour { }

    // Marks a dead body's model left in the world.
    public class Corpse : MonoBehaviour { }

    public class FootstepHandler : MonoBehaviour { }

    public class Highlight : MonoBehaviour
    {
        public enum HighlightColor { interactive, teleporter, pickup, unavailable }

        public Renderer targetRenderer;
        public float strength = 1f;
        public HighlightColor highlightColor;
    }

    // An effect worn by a body: follows parentTransform, and goes once exiting or once its body dies.
    public class TemporaryVisualEffect : MonoBehaviour
    {
        public enum VisualState { Enter, Exiting }

        public float radius = 1f;
        public Transform parentTransform;
        public HealthComponent healthComponent;
        public VisualState visualState;

        void LateUpdate()
        {
            if (parentTransform) transform.position = parentTransform.position;
            transform.localScale = Vector3.one * radius;
            if (healthComponent && !healthComponent.alive) visualState = VisualState.Exiting;
            if (visualState == VisualState.Exiting || (!parentTransform && !healthComponent)) Destroy(gameObject);
        }
    }
}
