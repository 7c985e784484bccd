// Stand-in for the engine's UnityEngine.Random: a seedable xorshift128 generator (InitState gives a repeatable sequence).
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static uint sm_s0;
        private static uint sm_s1;
        private static uint sm_s2;
        private static uint sm_s3;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            sm_s0 = (uint)seed;
            sm_s1 = sm_s0 * 1812433253u + 1u;
            sm_s2 = sm_s1 * 1812433253u + 1u;
            sm_s3 = sm_s2 * 1812433253u + 1u;
        }

        private static uint NextUInt()
        {
            uint t = sm_s0 ^ (sm_s0 << 11);
            sm_s0 = sm_s1;
            sm_s1 = sm_s2;
            sm_s2 = sm_s3;
            sm_s3 = sm_s3 ^ (sm_s3 >> 19) ^ t ^ (t >> 8);
            return sm_s3;
        }

        // A float in [0, 1], both ends included.
        private static float NextFloat()
        {
            return (NextUInt() & 0x7FFFFFu) / 8388607f;
        }

        // Float range: min and max both included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * NextFloat();
        }

        // Int range: min included, max excluded (min when they are equal).
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                return (int)(min + (long)(NextUInt() % (uint)((long)max - min)));
            }
            if (min > max)
            {
                return (int)(min - (long)(NextUInt() % (uint)((long)min - max)));
            }
            return min;
        }

        public static float RandomRange(float min, float max)
        {
            return Range(min, max);
        }
    }
}
