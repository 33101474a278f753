// Stand-in for the engine's UnityEngine.Random: one seedable generator (InitState) so runs and tests repeat.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Rng = new System.Random(0);

        public static void InitState(int seed) { s_Rng = new System.Random(seed); }

        // Inclusive of both ends, like the engine.
        public static float value => (float)(s_Rng.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        // The maximum is excluded unless it equals the minimum; a reversed range gives (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (maxExclusive > minInclusive) return s_Rng.Next(minInclusive, maxExclusive);
            return minInclusive - s_Rng.Next(0, minInclusive - maxExclusive);
        }
    }
}
