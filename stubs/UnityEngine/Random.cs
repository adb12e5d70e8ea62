// Stands in for the Unity engine, written for this game: UnityEngine.Random as Unity builds it, an
// xorshift128 generator whose whole state can be saved and restored.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            internal uint s0, s1, s2, s3;
        }

        static State current;
        static Random() { InitState(0); }

        /// <summary>Seeds the four words the way Unity does (each the last times 1812433253, plus 1).</summary>
        public static void InitState(int seed)
        {
            current.s0 = (uint)seed;
            current.s1 = current.s0 * 1812433253u + 1u;
            current.s2 = current.s1 * 1812433253u + 1u;
            current.s3 = current.s2 * 1812433253u + 1u;
        }
        public static State state { get => current; set => current = value; }

        static uint Next()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1; current.s1 = current.s2; current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }
        /// <summary>0..1, both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        /// <summary>Max exclusive; when min is above max the range runs down from min (min included).</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
