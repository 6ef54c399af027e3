// Stand-in for Unity's UnityEngine.Random (the engine is not rebuilt): a seeded generator with Unity's Range rules
// (int: max exclusive; float: max inclusive) and the unit circle/sphere helpers.
using System;

namespace UnityEngine
{
    public class Random
    {
        static System.Random s_rng = new System.Random();
        static readonly object s_lock = new object();

        public static void InitState(int seed) { lock (s_lock) s_rng = new System.Random(seed); }
        static double Next() { lock (s_lock) return s_rng.NextDouble(); }

        public static float value => (float)Math.Min(1.0, Next() * (1.0 + 1e-7));
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (s_lock) return s_rng.Next(min, max);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = Range(0f, 2f * Mathf.PI), u3 = Range(0f, 2f * Mathf.PI);
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
