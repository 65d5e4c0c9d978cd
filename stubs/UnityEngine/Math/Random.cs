// Stand-in for UnityEngine.Random (engine random number helpers): real behaviour, as the engine documents it.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        // Random float in [0, 1], both ends inclusive.
        public static float value
        {
            get { return (float)(s_Random.Next(0, 16777217) / 16777216.0); }
        }

        // Random float in [minInclusive, maxInclusive].
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Random int in [minInclusive, maxExclusive); returns min when they are equal, swaps them when min > max.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive == minInclusive) return minInclusive;
            if (maxExclusive < minInclusive) return s_Random.Next(maxExclusive, minInclusive);
            return s_Random.Next(minInclusive, maxExclusive);
        }
    }
}
