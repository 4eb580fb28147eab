// Stand-in for UnityEngine's Random (the engine): a seeded generator with Unity's ranges.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();
        public static float value => (float)rng.NextDouble();
        // float range is inclusive of both ends, int range excludes max
        public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0, 16777217) / 16777216.0);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
    }
}
