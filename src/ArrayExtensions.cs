/// <summary>
/// Extension methods on arrays.
/// </summary>
public static class ArrayExtensions
{
    /// <summary>
    /// An element picked by hashing the seeds, so the same seeds give the same element; default(T)
    /// for an empty array.
    /// </summary>
    public static T GetRandom<T>(this T[] _array, params int[] _seeds)
    {
        if (_array.Length == 0)
        {
            return default(T);
        }
        return _array[Toolkit.xxHashRandom.Range(0, _array.Length, _seeds)];
    }
}
