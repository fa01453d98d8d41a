/*
 * Adds an in-place shuffle to any IList, drawing from Unity's random generator.
 */
using System.Collections.Generic;
using Random = UnityEngine.Random;

namespace Script.Extension
{
    public static class ListExtension
    {
        //原地随机打乱 (Fisher–Yates)
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // The int Range excludes its max, so j lies in 0..i and an item may stay put;
                // lists of 0 or 1 items are left unchanged.
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
