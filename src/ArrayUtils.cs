/*
 * Shuffles a list or an array in place with one Fisher–Yates pass driven by a shared Random.
 * ShuffleArray passes the array itself as an IList, so the swaps land in the array.
 */
using System.Collections.Generic;

/// <summary>
/// Shuffles lists and arrays in place
/// </summary>
public static class ArrayUtils
{
    private static readonly System.Random _random = new System.Random();

    public static void ShuffleList<T>(ref IList<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // j runs from 0 to i inclusive, so an item may stay where it is; a count of 0 or 1
            // skips the loop entirely.
            int j = _random.Next(i + 1);
            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }
    }

    public static void ShuffleArray<T>(ref T[] array)
    {
        IList<T> list = array;
        ShuffleList(ref list);
    }
}
