// Stands in for the engine (UnityEngine): Random, a seedable generator (xorshift128, as the engine's).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { internal uint s0, s1, s2, s3; }

        static State st = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            // Initialise the four words from the seed with the Mersenne Twister's linear recurrence.
            uint s0 = (uint)seed;
            uint s1 = s0 * 1812433253u + 1u;
            uint s2 = s1 * 1812433253u + 1u;
            uint s3 = s2 * 1812433253u + 1u;
            return new State { s0 = s0, s1 = s1, s2 = s2, s3 = s3 };
        }

        static uint Next()
        {
            uint t = st.s0 ^ (st.s0 << 11);
            st.s0 = st.s1; st.s1 = st.s2; st.s2 = st.s3;
            st.s3 = st.s3 ^ (st.s3 >> 19) ^ t ^ (t >> 8);
            return st.s3;
        }

        public static void InitState(int seed) => st = Seeded(seed);
        public static State state { get => st; set => st = value; }
        [Obsolete] public static int seed { get => (int)st.s0; set => InitState(value); }

        // 0..1 inclusive.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;
        public static float Range(float min, float max) => min + (max - min) * value;
        // min inclusive, max exclusive (max when equal).
        public static int Range(int min, int max) => min >= max ? min : min + (int)(Next() % (uint)(max - min));
        public static Vector2 insideUnitCircle
        {
            get { float a = value * Mathf.PI * 2f, r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }
    }
}
