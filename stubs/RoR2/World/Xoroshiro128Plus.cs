// Stand-in for RoR2's Xoroshiro128Plus (the game): a seeded xoroshiro128+ generator (state filled by SplitMix64).
namespace RoR2
{
    public class Xoroshiro128Plus
    {
        ulong s0, s1;

        public Xoroshiro128Plus(ulong seed) => ResetSeed(seed);

        public void ResetSeed(ulong seed)
        {
            s0 = SplitMix(ref seed);
            s1 = SplitMix(ref seed);
            if (s0 == 0 && s1 == 0) s1 = 1;
        }

        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15ul;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9ul;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBul;
            return z ^ (z >> 31);
        }

        static ulong Rotl(ulong x, int k) => (x << k) | (x >> (64 - k));

        public ulong nextUlong
        {
            get
            {
                ulong a = s0, b = s1, result = a + b;
                b ^= a;
                s0 = Rotl(a, 24) ^ b ^ (b << 16);
                s1 = Rotl(b, 37);
                return result;
            }
        }

        // 53 random bits give a double in [0, 1); the float is clamped below 1.
        public double nextNormalizedDouble => (nextUlong >> 11) * (1.0 / (1ul << 53));
        public float nextNormalizedFloat { get { float f = (float)nextNormalizedDouble; return f < 1f ? f : 0.99999994f; } }

        public float RangeFloat(float min, float max) => min + (max - min) * nextNormalizedFloat;

        // An int in [minInclusive, maxExclusive); an empty range gives min.
        public int RangeInt(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            ulong span = (ulong)((long)maxExclusive - minInclusive);
            return (int)(minInclusive + (long)(nextUlong % span));
        }
    }
}
