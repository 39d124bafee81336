using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Swing.Tools;

/// <summary>
/// One step of a timed routine: t runs from 0 to 1, and args are the values given when the
/// routine was started.
/// </summary>
public delegate void StandardCoroutineStep<T>(float t, T[] args);

/// <summary>
/// Shared helpers of the game: hashed randomness, ink-like value coercion, vector maths, weighted
/// picks and the routines behind the Process and Schedule extensions.
/// </summary>
public static class Toolkit
{
    #region Random

    /// <summary>
    /// Hash-based random source: the same seed values always give the same result. It starts with
    /// seed 0 and InitXXHash replaces it.
    /// </summary>
    public static XXHashRandom xxHashRandom = new XXHashRandom(0);

    static int randomIterator = 0;

    /// <summary>
    /// Seeds the hash-based random source, so every hashed pick changes with the seed.
    /// </summary>
    public static void InitXXHash(int _seed)
    {
        xxHashRandom = new XXHashRandom(_seed);
    }

    /// <summary>
    /// A number never given before, used as a seed value to make a hashed pick differ from the
    /// previous ones.
    /// </summary>
    public static int GetRandomIterator()
    {
        return randomIterator++;
    }

    /// <summary>
    /// Shuffles the list in place (Fisher-Yates with UnityEngine.Random).
    /// </summary>
    public static void Shuffle<T>(this List<T> _list)
    {
        for (int i = _list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swap = _list[i];
            _list[i] = _list[j];
            _list[j] = swap;
        }
    }

    /// <summary>
    /// Picks an element with odds proportional to its weight, hashed from the seeds. Elements
    /// weighing zero or less are never picked; without any positive weight the result is
    /// default(T).
    /// </summary>
    public static T WeightedRandom<T>(List<T> _list, Func<T, float> _weight, params int[] _seeds)
    {
        int id = WeightedRandomId(_list.ConvertAll(a => _weight(a)), _seeds);
        return id < 0 ? default(T) : _list[id];
    }

    /// <summary>
    /// Index picked with odds proportional to the weights, hashed from the seeds; -1 when no
    /// weight is positive.
    /// </summary>
    public static int WeightedRandomId(List<float> _weights, int[] _seeds)
    {
        float total = 0f;
        int last = -1;
        for (int i = 0; i < _weights.Count; i++)
        {
            if (_weights[i] > 0f)
            {
                total += _weights[i];
                last = i;
            }
        }
        if (last < 0)
        {
            return -1;
        }

        float pick = xxHashRandom.Value(_seeds) * total;
        for (int i = 0; i < _weights.Count; i++)
        {
            if (_weights[i] > 0f)
            {
                pick -= _weights[i];
                if (pick < 0f)
                {
                    return i;
                }
            }
        }
        // Rounding can leave a tiny remainder; the last weighted index takes it.
        return last;
    }

    #endregion

    #region Values

    /// <summary>
    /// Converts an int, float, double, bool or string to T as ink does: numbers truncate to int,
    /// non-zero is true, true is 1, strings are parsed with the invariant culture. Returns the
    /// boxed T, the value itself when it already is a T, or null when it can't be converted. A
    /// string coerced to object (a "$" line's value for a function that takes any value) becomes
    /// the int, float or bool that it reads as, or stays text.
    /// </summary>
    public static object TryCoerce<T>(object _value)
    {
        if (_value is string && typeof(T) == typeof(object))
        {
            string text = ((string)_value).Trim();
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole)) return whole;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float real)) return real;
            if (bool.TryParse(text, out bool flag)) return flag;
        }
        if (_value is T)
        {
            return _value;
        }

        Type target = typeof(T);
        CultureInfo invariant = CultureInfo.InvariantCulture;

        if (_value is string)
        {
            string s = ((string)_value).Trim();
            int i;
            float f;
            bool b;
            if (target == typeof(int))
            {
                if (int.TryParse(s, NumberStyles.Integer, invariant, out i)) return i;
                if (float.TryParse(s, NumberStyles.Float, invariant, out f)) return (int)f;
            }
            else if (target == typeof(float))
            {
                if (float.TryParse(s, NumberStyles.Float, invariant, out f)) return f;
            }
            else if (target == typeof(double))
            {
                if (float.TryParse(s, NumberStyles.Float, invariant, out f)) return (double)f;
            }
            else if (target == typeof(bool))
            {
                if (bool.TryParse(s, out b)) return b;
                if (float.TryParse(s, NumberStyles.Float, invariant, out f)) return f != 0f;
            }
            return null;
        }

        double number;
        if (_value is int)
        {
            number = (int)_value;
        }
        else if (_value is float)
        {
            number = (float)_value;
        }
        else if (_value is double)
        {
            number = (double)_value;
        }
        else if (_value is bool)
        {
            number = (bool)_value ? 1 : 0;
        }
        else
        {
            return null;
        }

        if (target == typeof(int)) return (int)number;
        if (target == typeof(float)) return (float)number;
        if (target == typeof(double)) return number;
        if (target == typeof(bool)) return number != 0;
        if (target == typeof(string))
        {
            if (_value is bool) return (bool)_value ? "true" : "false";
            if (_value is int) return ((int)_value).ToString(invariant);
            return ((float)number).ToString(invariant);
        }
        return null;
    }

    /// <summary>
    /// Non-zero is true.
    /// </summary>
    public static bool ToBool(this int _value)
    {
        return _value != 0;
    }

    /// <summary>
    /// The elements found in every list, without duplicates; no lists give an empty list.
    /// </summary>
    public static List<object> IntersectMany(this List<List<object>> _lists)
    {
        if (_lists.Count == 0)
        {
            return new List<object>();
        }
        IEnumerable<object> result = _lists[0].Distinct();
        for (int i = 1; i < _lists.Count; i++)
        {
            result = result.Intersect(_lists[i]);
        }
        return result.ToList();
    }

    /// <summary>
    /// "apple pie" gives "Apple pie"; null and empty strings are returned as they are.
    /// </summary>
    public static string FirstLetterToCapital(string _text)
    {
        if (string.IsNullOrEmpty(_text))
        {
            return _text;
        }
        return char.ToUpperInvariant(_text[0]) + _text.Substring(1);
    }

    #endregion

    #region Maths

    /// <summary>
    /// Angle in radians from _from to _to, counter-clockwise positive, between -PI and PI.
    /// </summary>
    public static float SignedAngle(Vector2 _from, Vector2 _to)
    {
        return Mathf.Atan2(_from.x * _to.y - _from.y * _to.x, _from.x * _to.x + _from.y * _to.y);
    }

    /// <summary>
    /// Turns _point about _origin by _degrees, counter-clockwise.
    /// </summary>
    public static Vector2 RotateAboutOrigin(Vector2 _point, Vector2 _origin, float _degrees)
    {
        float radians = _degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(radians);
        float sin = Mathf.Sin(radians);
        float x = _point.x - _origin.x;
        float y = _point.y - _origin.y;
        return new Vector2(_origin.x + x * cos - y * sin, _origin.y + x * sin + y * cos);
    }

    /// <summary>
    /// Eases _current toward _target whatever the frame rate: _smoothing is the share of the gap
    /// closed per unit of _deltaTime (0.999 closes 99.9% of it in one unit).
    /// </summary>
    public static float Damp(float _current, float _target, float _smoothing, float _deltaTime)
    {
        return Mathf.Lerp(_current, _target, 1f - Mathf.Pow(1f - _smoothing, _deltaTime));
    }

    #endregion

    #region Text

    /// <summary>
    /// Replaces each whole-word occurrence of _word in _text that stands outside a tag and outside
    /// an earlier link.
    /// </summary>
    public static string ReplaceWholeWord(string _text, string _word, string _replacement)
    {
        return Regex.Replace(_text, @"(?<!\w)" + Regex.Escape(_word) + @"(?!\w)(?![^<]*(>|</a>))", m => _replacement);
    }

    #endregion

    #region Coroutines

    /// <summary>
    /// Waits _delay seconds, then calls _step every frame with t from 0 to 1 over _duration (through
    /// _curve when there is one), ends with a call at t = 1 and runs _onEnd. A duration of zero or
    /// less makes the t = 1 call the only one.
    /// </summary>
    public static IEnumerator DefaultCoroutine<T>(float _duration, float _delay, StandardCoroutineStep<T> _step, Action _onEnd, AnimationCurve _curve, T[] _args)
    {
        if (_delay > 0f)
        {
            yield return new WaitForSeconds(_delay);
        }

        if (_duration > 0f)
        {
            float elapsed = 0f;
            while (elapsed < _duration)
            {
                float t = elapsed / _duration;
                _step(_curve != null ? _curve.Evaluate(t) : t, _args);
                yield return null;
                elapsed += Time.deltaTime;
            }
        }

        _step(_curve != null ? _curve.Evaluate(1f) : 1f, _args);

        if (_onEnd != null)
        {
            _onEnd();
        }
    }

    /// <summary>
    /// Runs _action after _delay seconds; never at once, a delay of zero or less waits one frame.
    /// </summary>
    public static IEnumerator ScheduleCoroutine(Action _action, float _delay)
    {
        if (_delay > 0f)
        {
            yield return new WaitForSeconds(_delay);
        }
        else
        {
            yield return null;
        }
        _action();
    }

    /// <summary>
    /// Runs _action with _arg after _delay seconds; never at once, a delay of zero or less waits
    /// one frame.
    /// </summary>
    public static IEnumerator ScheduleCoroutine<T>(Action<T> _action, float _delay, T _arg)
    {
        if (_delay > 0f)
        {
            yield return new WaitForSeconds(_delay);
        }
        else
        {
            yield return null;
        }
        _action(_arg);
    }

    #endregion
}

namespace Swing.Tools
{
    /// <summary>
    /// xxHash32 of a list of ints under a seed, read as a random number: the same seed and values
    /// always give the same result.
    /// </summary>
    public class XXHashRandom
    {
        const uint PRIME1 = 2654435761U;
        const uint PRIME2 = 2246822519U;
        const uint PRIME3 = 3266489917U;
        const uint PRIME4 = 668265263U;
        const uint PRIME5 = 374761393U;

        readonly uint seed;

        public XXHashRandom(int _seed)
        {
            seed = (uint)_seed;
        }

        /// <summary>
        /// A number in [0, 1).
        /// </summary>
        public float Value(params int[] _values)
        {
            // The top 24 bits fit a float exactly, so the result never rounds up to 1.
            return (Hash(_values) >> 8) * (1f / 16777216f);
        }

        /// <summary>
        /// An int from _min to _maxExclusive - 1; _min when the range is empty.
        /// </summary>
        public int Range(int _min, int _maxExclusive, params int[] _values)
        {
            if (_maxExclusive <= _min)
            {
                return _min;
            }
            return (int)(_min + (long)(Hash(_values) % (ulong)((long)_maxExclusive - _min)));
        }

        /// <summary>
        /// A float from _min to _max.
        /// </summary>
        public float Range(float _min, float _max, params int[] _values)
        {
            return _min + Value(_values) * (_max - _min);
        }

        uint Hash(int[] _values)
        {
            int length = _values == null ? 0 : _values.Length;
            int index = 0;
            uint h;

            // Each int is one 4-byte lane of the input.
            if (length >= 4)
            {
                uint v1 = seed + PRIME1 + PRIME2;
                uint v2 = seed + PRIME2;
                uint v3 = seed;
                uint v4 = seed - PRIME1;
                while (index <= length - 4)
                {
                    v1 = Round(v1, (uint)_values[index++]);
                    v2 = Round(v2, (uint)_values[index++]);
                    v3 = Round(v3, (uint)_values[index++]);
                    v4 = Round(v4, (uint)_values[index++]);
                }
                h = RotateLeft(v1, 1) + RotateLeft(v2, 7) + RotateLeft(v3, 12) + RotateLeft(v4, 18);
            }
            else
            {
                h = seed + PRIME5;
            }

            h += (uint)length * 4;
            while (index < length)
            {
                h += (uint)_values[index++] * PRIME3;
                h = RotateLeft(h, 17) * PRIME4;
            }

            h ^= h >> 15;
            h *= PRIME2;
            h ^= h >> 13;
            h *= PRIME3;
            h ^= h >> 16;
            return h;
        }

        static uint Round(uint _acc, uint _lane)
        {
            _acc += _lane * PRIME2;
            _acc = RotateLeft(_acc, 13);
            return _acc * PRIME1;
        }

        static uint RotateLeft(uint _value, int _bits)
        {
            return (_value << _bits) | (_value >> (32 - _bits));
        }
    }
}
