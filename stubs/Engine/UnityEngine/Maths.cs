// Stand-in for the Unity engine (UnityEngine): vectors, rotations, matrices, colours, rects,
// Mathf, Random and AnimationCurve. Plain C#, only the members that the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x;
            y = _y;
        }

        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public static Vector2 one { get { return new Vector2(1, 1); } }
        public static Vector2 up { get { return new Vector2(0, 1); } }
        public static Vector2 down { get { return new Vector2(0, -1); } }
        public static Vector2 right { get { return new Vector2(1, 0); } }
        public static Vector2 left { get { return new Vector2(-1, 0); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
        public float sqrMagnitude { get { return x * x + y * y; } }

        public Vector2 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        /// <summary>
        /// Any index other than 0 reads or writes y here, while Unity throws
        /// IndexOutOfRangeException for an index outside 0 and 1.
        /// </summary>
        public float this[int _i]
        {
            get { return _i == 0 ? x : y; }
            set { if (_i == 0) x = value; else y = value; }
        }

        public static float Distance(Vector2 _a, Vector2 _b) { return (_a - _b).magnitude; }
        public static Vector2 Lerp(Vector2 _a, Vector2 _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
        public static Vector2 LerpUnclamped(Vector2 _a, Vector2 _b, float _t) { return _a + (_b - _a) * _t; }
        public static Vector2 Scale(Vector2 _a, Vector2 _b) { return new Vector2(_a.x * _b.x, _a.y * _b.y); }

        public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
        public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
        public static Vector2 operator -(Vector2 _a) { return new Vector2(-_a.x, -_a.y); }
        public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
        public static Vector2 operator *(float _d, Vector2 _a) { return new Vector2(_a.x * _d, _a.y * _d); }
        public static Vector2 operator *(Vector2 _a, Vector2 _b) { return new Vector2(_a.x * _b.x, _a.y * _b.y); }
        public static Vector2 operator /(Vector2 _a, float _d) { return new Vector2(_a.x / _d, _a.y / _d); }
        public static Vector2 operator /(Vector2 _a, Vector2 _b) { return new Vector2(_a.x / _b.x, _a.y / _b.y); }
        public static bool operator ==(Vector2 _a, Vector2 _b) { return (_a - _b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector2 _a, Vector2 _b) { return !(_a == _b); }
        public static implicit operator Vector3(Vector2 _v) { return new Vector3(_v.x, _v.y, 0); }
        public static implicit operator Vector2(Vector3 _v) { return new Vector2(_v.x, _v.y); }

        public override bool Equals(object _o) { return _o is Vector2 v && x == v.x && y == v.y; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ")"; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float _x, float _y, float _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }

        public Vector3(float _x, float _y) : this(_x, _y, 0)
        {
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 down { get { return new Vector3(0, -1, 0); } }
        public static Vector3 right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 left { get { return new Vector3(-1, 0, 0); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 back { get { return new Vector3(0, 0, -1); } }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }
        public static Vector3 Cross(Vector3 _a, Vector3 _b) { return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x); }
        public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t) { return LerpUnclamped(_a, _b, Mathf.Clamp01(_t)); }
        public static Vector3 LerpUnclamped(Vector3 _a, Vector3 _b, float _t) { return _a + (_b - _a) * _t; }
        public static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }

        public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
        public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
        public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
        public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
        public static Vector3 operator *(float _d, Vector3 _a) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
        public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
        public static bool operator ==(Vector3 _a, Vector3 _b) { return (_a - _b).sqrMagnitude < 1e-10f; }
        public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

        public override bool Equals(object _o) { return _o is Vector3 v && x == v.x && y == v.y && z == v.z; }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
        public override string ToString() { return "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")"; }
    }

    /// <summary>A rotation; the game only turns about the z axis, but any Euler angles compose.</summary>
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float _x, float _y, float _z, float _w)
        {
            x = _x;
            y = _y;
            z = _z;
            w = _w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>Rotation by z, then x, then y degrees, as Unity composes Euler angles.</summary>
        public static Quaternion Euler(float _x, float _y, float _z)
        {
            Quaternion qx = AxisAngle(Vector3.right, _x);
            Quaternion qy = AxisAngle(Vector3.up, _y);
            Quaternion qz = AxisAngle(Vector3.forward, _z);
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 _e)
        {
            return Euler(_e.x, _e.y, _e.z);
        }

        private static Quaternion AxisAngle(Vector3 _axis, float _degrees)
        {
            float h = _degrees * Mathf.Deg2Rad * 0.5f;
            float s = (float)Math.Sin(h);
            return new Quaternion(_axis.x * s, _axis.y * s, _axis.z * s, (float)Math.Cos(h));
        }

        public Quaternion inverse { get { return new Quaternion(-x, -y, -z, w); } }

        public Vector3 eulerAngles
        {
            get
            {
                float sinp = 2 * (w * x - y * z);
                float ex = Math.Abs(sinp) >= 1 ? (float)Math.CopySign(Math.PI / 2, sinp) : (float)Math.Asin(sinp);
                float ey = (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y));
                float ez = (float)Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z));
                return new Vector3(Mathf.Repeat(ex * Mathf.Rad2Deg, 360f), Mathf.Repeat(ey * Mathf.Rad2Deg, 360f), Mathf.Repeat(ez * Mathf.Rad2Deg, 360f));
            }
            set { this = Euler(value); }
        }

        public static Quaternion operator *(Quaternion _a, Quaternion _b)
        {
            return new Quaternion(
                _a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
                _a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
                _a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
                _a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
        }

        public static Vector3 operator *(Quaternion _q, Vector3 _v)
        {
            var u = new Vector3(_q.x, _q.y, _q.z);
            Vector3 t = 2f * Vector3.Cross(u, _v);
            return _v + _q.w * t + Vector3.Cross(u, t);
        }

        public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            float dot = _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w;
            float s = dot < 0 ? -1f : 1f;
            var q = new Quaternion(_a.x + (s * _b.x - _a.x) * _t, _a.y + (s * _b.y - _a.y) * _t, _a.z + (s * _b.z - _a.z) * _t, _a.w + (s * _b.w - _a.w) * _t);
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
    }

    /// <summary>A 4x4 transform matrix, row-major as m[row, column].</summary>
    public struct Matrix4x4
    {
        /// <summary>
        /// A default Matrix4x4 leaves this array null, and the indexer then reads the identity, so
        /// new Matrix4x4() acts as the identity here. In Unity it is the all-zero matrix, and only
        /// Matrix4x4.identity gives the identity.
        /// </summary>
        private float[] m;

        private float this[int _r, int _c]
        {
            get { return m == null ? (_r == _c ? 1f : 0f) : m[_r * 4 + _c]; }
            set { if (m == null) { m = new float[16]; m[0] = m[5] = m[10] = m[15] = 1f; } m[_r * 4 + _c] = value; }
        }

        public static Matrix4x4 identity { get { return new Matrix4x4(); } }

        public static Matrix4x4 TRS(Vector3 _pos, Quaternion _rot, Vector3 _scale)
        {
            var r = new Matrix4x4();
            Vector3[] axes = { _rot * Vector3.right * _scale.x, _rot * Vector3.up * _scale.y, _rot * Vector3.forward * _scale.z };
            for (int c = 0; c < 3; c++)
            {
                r[0, c] = axes[c].x;
                r[1, c] = axes[c].y;
                r[2, c] = axes[c].z;
            }
            r[0, 3] = _pos.x;
            r[1, 3] = _pos.y;
            r[2, 3] = _pos.z;
            return r;
        }

        public Vector3 MultiplyPoint(Vector3 _p)
        {
            return MultiplyVector(_p) + new Vector3(this[0, 3], this[1, 3], this[2, 3]);
        }

        public Vector3 MultiplyVector(Vector3 _v)
        {
            return new Vector3(
                this[0, 0] * _v.x + this[0, 1] * _v.y + this[0, 2] * _v.z,
                this[1, 0] * _v.x + this[1, 1] * _v.y + this[1, 2] * _v.z,
                this[2, 0] * _v.x + this[2, 1] * _v.y + this[2, 2] * _v.z);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a = 1f)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color clear { get { return new Color(0, 0, 0, 0); } }
        public static Color red { get { return new Color(1, 0, 0, 1); } }
        public static Color green { get { return new Color(0, 1, 0, 1); } }
        public static Color blue { get { return new Color(0, 0, 1, 1); } }
        public static Color cyan { get { return new Color(0, 1, 1, 1); } }
        public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }

        public static Color Lerp(Color _a, Color _b, float _t)
        {
            _t = Mathf.Clamp01(_t);
            return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
        }

        public static Color operator *(Color _a, Color _b) { return new Color(_a.r * _b.r, _a.g * _b.g, _a.b * _b.b, _a.a * _b.a); }
        public static Color operator *(Color _a, float _d) { return new Color(_a.r * _d, _a.g * _d, _a.b * _d, _a.a * _d); }
        public static Color operator +(Color _a, Color _b) { return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a); }
        /// <summary>
        /// Each channel is compared exactly here, while Unity compares colours through Vector4
        /// equality, which allows a tiny difference.
        /// </summary>
        public static bool operator ==(Color _a, Color _b) { return _a.r == _b.r && _a.g == _b.g && _a.b == _b.b && _a.a == _b.a; }
        public static bool operator !=(Color _a, Color _b) { return !(_a == _b); }

        public override bool Equals(object _o) { return _o is Color c && this == c; }
        public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() << 2 ^ b.GetHashCode() >> 2 ^ a.GetHashCode() >> 1; }
        public override string ToString() { return "RGBA(" + r.ToString("F3") + ", " + g.ToString("F3") + ", " + b.ToString("F3") + ", " + a.ToString("F3") + ")"; }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float _x, float _y, float _width, float _height)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
        }

        public Rect(Vector2 _position, Vector2 _size) : this(_position.x, _position.y, _size.x, _size.y)
        {
        }

        public Vector2 position { get { return new Vector2(x, y); } set { x = value.x; y = value.y; } }
        public Vector2 size { get { return new Vector2(width, height); } set { width = value.x; height = value.y; } }
        /// <summary>
        /// A negative width or height is folded here, so xMin is the smaller edge and Contains and
        /// Overlaps accept flipped rects. In Unity xMin is x itself and xMax is x plus width, so a
        /// rect with negative width contains no point.
        /// </summary>
        public float xMin { get { return Math.Min(x, x + width); } }
        public float xMax { get { return Math.Max(x, x + width); } }
        public float yMin { get { return Math.Min(y, y + height); } }
        public float yMax { get { return Math.Max(y, y + height); } }

        public bool Contains(Vector2 _p)
        {
            return _p.x >= xMin && _p.x < xMax && _p.y >= yMin && _p.y < yMax;
        }

        public bool Contains(Vector3 _p)
        {
            return Contains((Vector2)_p);
        }

        public bool Overlaps(Rect _o)
        {
            return _o.xMax > xMin && _o.xMin < xMax && _o.yMax > yMin && _o.yMin < yMax;
        }

        public override string ToString() { return "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")"; }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float _f) { return Math.Abs(_f); }
        public static int Abs(int _i) { return Math.Abs(_i); }
        public static float Sin(float _f) { return (float)Math.Sin(_f); }
        public static float Cos(float _f) { return (float)Math.Cos(_f); }
        public static float Atan2(float _y, float _x) { return (float)Math.Atan2(_y, _x); }
        public static float Pow(float _f, float _p) { return (float)Math.Pow(_f, _p); }
        public static float Floor(float _f) { return (float)Math.Floor(_f); }
        public static float Round(float _f) { return (float)Math.Round(_f, MidpointRounding.ToEven); }
        public static int FloorToInt(float _f) { return (int)Math.Floor(_f); }
        public static int CeilToInt(float _f) { return (int)Math.Ceiling(_f); }
        public static int RoundToInt(float _f) { return (int)Math.Round(_f, MidpointRounding.ToEven); }
        public static float Min(float _a, float _b) { return _a < _b ? _a : _b; }
        public static float Max(float _a, float _b) { return _a > _b ? _a : _b; }
        public static int Min(int _a, int _b) { return _a < _b ? _a : _b; }
        public static int Max(int _a, int _b) { return _a > _b ? _a : _b; }
        /// <summary>
        /// An empty array throws IndexOutOfRangeException at _values[0] here, while Unity's
        /// Mathf.Max returns 0 for no values.
        /// </summary>
        public static float Max(params float[] _values) { float m = _values[0]; foreach (float v in _values) m = Math.Max(m, v); return m; }
        public static float Clamp(float _v, float _min, float _max) { return _v < _min ? _min : (_v > _max ? _max : _v); }
        public static int Clamp(int _v, int _min, int _max) { return _v < _min ? _min : (_v > _max ? _max : _v); }
        public static float Clamp01(float _v) { return Clamp(_v, 0f, 1f); }
        public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
        public static float LerpUnclamped(float _a, float _b, float _t) { return _a + (_b - _a) * _t; }
        public static float Repeat(float _t, float _length) { return Clamp(_t - Floor(_t / _length) * _length, 0f, _length); }
    }

    /// <summary>The engine's random numbers: Range with ints excludes the maximum.</summary>
    public static class Random
    {
        /// <summary>
        /// This is System.Random, so a seed set with InitState does not give the sequence Unity
        /// gives for the same seed.
        /// </summary>
        private static System.Random generator = new System.Random();

        public static void InitState(int _seed)
        {
            generator = new System.Random(_seed);
        }

        public static float value
        {
            // NextDouble stays below 1, so value never reaches 1 here, while Unity's Random.value
            // can return 1.
            get { return (float)generator.NextDouble(); }
        }

        public static int Range(int _min, int _max)
        {
            return _max <= _min ? _min : generator.Next(_min, _max);
        }

        public static float Range(float _min, float _max)
        {
            // For the same reason _max itself is never returned here, while Unity's float Range
            // includes it.
            return _min + (float)generator.NextDouble() * (_max - _min);
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float _time, float _value)
        {
            time = _time;
            value = _value;
        }
    }

    /// <summary>A curve of keys, evaluated linearly between them; with no keys it gives 0.</summary>
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// This is a plain public array, so writing into keys[i] changes the curve at once and is
        /// not re-sorted. Unity's keys property hands out a copy that must be assigned back.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] _keys)
        {
            keys = _keys ?? new Keyframe[0];
            Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));
        }

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public int length { get { return keys.Length; } }

        public static AnimationCurve Linear(float _t0, float _v0, float _t1, float _v1)
        {
            return new AnimationCurve(new Keyframe(_t0, _v0), new Keyframe(_t1, _v1));
        }

        /// <summary>An ease in and out between two keys (smoothstep).</summary>
        public static AnimationCurve EaseInOut(float _t0, float _v0, float _t1, float _v1)
        {
            var keys = new List<Keyframe>();
            // Seventeen sampled keys take the place of Unity's two keys with flat tangents, so
            // length reports 17 rather than 2. Between samples the curve is only approximated; for
            // example, u = 0.25 gives 0.0625 * 2.5 = 0.156 of the way.
            for (int i = 0; i <= 16; i++)
            {
                float u = i / 16f;
                keys.Add(new Keyframe(_t0 + (_t1 - _t0) * u, _v0 + (_v1 - _v0) * u * u * (3f - 2f * u)));
            }
            return new AnimationCurve(keys.ToArray());
        }

        public float Evaluate(float _time)
        {
            if (keys == null || keys.Length == 0)
            {
                return 0f;
            }
            if (_time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (_time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    // This draws straight lines between neighbouring keys, and equal times give
                    // the later key's value. Unity interpolates with each key's tangents, so
                    // values between keys differ unless the curve is a line.
                    return b.time > a.time ? a.value + (b.value - a.value) * (_time - a.time) / (b.time - a.time) : b.value;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
