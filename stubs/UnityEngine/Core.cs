// Stand-in for the Unity engine (UnityEngine.dll): math, time, input, logging, preferences, sign-in and physics queries.
using System.Collections.Generic;
using System.Linq;
using static System.MathF;

namespace UnityEngine
{
    /// <summary>
    /// Time's values and the pressed-key set are plain static fields that something outside these
    /// types must set each frame. Unity updates them itself and lets game code write only
    /// Time.timeScale.
    /// </summary>
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Rotates z degrees around the z axis, then x around the x axis, then y around the y axis.
        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            float half = degrees * PI / 360f;
            return new Quaternion(ax * Sin(half), ay * Sin(half), az * Sin(half), Cos(half));
        }

        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        internal static Quaternion LookRotation(Vector3 f) =>
            Euler(-Atan2(f.y, Sqrt(f.x * f.x + f.z * f.z)) * 180f / PI, Atan2(f.x, f.z) * 180f / PI, 0);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static float Lerp(float a, float b, float t) => a + (b - a) * System.Math.Clamp(t, 0, 1);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float deltaTime, unscaledDeltaTime, time;
        public static float timeScale = 1;
        public static int frameCount;
    }

    public enum KeyCode
    {
        I,
        K,
        M,
        O
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class Debug
    {
        /// <summary>
        /// Messages are kept as strings in the Host.Log list instead of going to a console, so they
        /// can be read back. A null message becomes an empty string.
        /// </summary>
        public static void Log(object message) => Host.Log.Add(message + "");
    }

    // Kept between runs in the plain text file PlayerPrefs.txt in the working directory: one "type<tab>key<tab>value" a line.
    public static class PlayerPrefs
    {
        const string path = "PlayerPrefs.txt";
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values => values ??= System.IO.File.Exists(path)
            ? System.IO.File.ReadAllLines(path).Select(l => l.Split('\t', 3)).ToDictionary(p => p[1], p => p[0] == "int" ? int.Parse(p[2], Invariant)
                : p[0] == "float" ? float.Parse(p[2], Invariant) : (object)p[2])
            : new Dictionary<string, object>();

        static System.Globalization.CultureInfo Invariant => System.Globalization.CultureInfo.InvariantCulture;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>
        /// Each set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        static void Set(string key, object value)
        {
            Values[key] = value;
            Save();
        }

        static void Save() => System.IO.File.WriteAllLines(path, values.Select(p =>
            (p.Value is int ? "int" : p.Value is float ? "float" : "string") + "\t" + p.Key + "\t" + System.Convert.ToString(p.Value, Invariant)));
    }

    // Sign-in is not available here: the local user is never authenticated and no score is reported.
    public static class Social
    {
        public static readonly LocalUser localUser = new LocalUser();

        public static void ReportScore(long score, string board, System.Action<bool> callback) => callback(false);
    }

    public class LocalUser
    {
        public bool authenticated => false;
    }

    public struct LayerMask
    {
        public int value;
    }

    public static class Physics
    {
        // True when the box overlaps the bounds of an enabled collider on an active object.
        public static bool CheckBox(Vector3 center, Vector3 halfExtents) =>
            Object.FindObjectsOfType<Collider>().Any(c => c.enabled && Overlap(c.transform.position.x - center.x, c.extents.x + halfExtents.x)
                && Overlap(c.transform.position.y - center.y, c.extents.y + halfExtents.y) && Overlap(c.transform.position.z - center.z, c.extents.z + halfExtents.z));

        static bool Overlap(float distance, float reach) => Abs(distance) <= reach;
    }
}
