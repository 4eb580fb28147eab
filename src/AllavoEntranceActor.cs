/*
 * Abstract base for one body's role in an entrance; subclasses override the hooks and use Passed
 * for one-shot steps timed on scene.time.
 */
namespace DravaRio
{
    using RoR2;

    // One body's entrance, driven by the scene.
    public abstract class AllavoEntranceActor
    {
        public AllavoEntranceScene scene;
        public CharacterBody body;

        public virtual void Begin() { }
        public virtual void Tick(float time) { }
        public virtual void End() { }

        // True once, the first time scene.time reaches at.
        protected bool Passed(ref bool done, float at)
        {
            // The caller's flag makes each step fire once; later ticks return false even after at.
            if (done || scene.time < at) return false;
            done = true;
            return true;
        }
    }
}
