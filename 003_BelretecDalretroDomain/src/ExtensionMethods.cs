/*
 * Sequence helpers: RemoveSequentialRepeats collapses runs of equal neighbours, optionally
 * comparing by a selected value, and GroupInPairs yields each element together with its successor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belretec.Dalretro.Domain;

public static class ExtensionMethods
{
    public static IEnumerable<T> RemoveSequentialRepeats<T>(this IEnumerable<T> input)
    {
        // First throws on empty input. The Where reads result.Last() while AddRange grows the
        // list, so each element is compared with the last one kept, and the first element is
        // dropped as a repeat of itself. Example: 1,1,2,1 gives 1,2,1.
        var result = new List<T> { input.First() };
        result.AddRange(input.Where(e => !result.Last().Equals(e)));
        return result;
    }

    public static IEnumerable<T> RemoveSequentialRepeats<T>(this IEnumerable<T> input, Func<T, object> propToCompare)
    {
        var result = new List<T> { input.First() };
        result.AddRange(input.Where(e => !propToCompare(result.Last()).Equals(propToCompare(e))));
        return result;
    }

    public static IEnumerable<T[]> GroupInPairs<T>(this IEnumerable<T> source)
    {
        var previous = default(T);
        int index = 0;
        foreach (var item in source)
        {
            // Pairs overlap, so a, b, c yields [a, b] and [b, c]; fewer than two elements yield
            // nothing.
            if ((index++) > 0)
            {
                yield return new[] { previous, item };
            }

            previous = item;
        }
    }

    public static IEnumerable<T[]> GroupInPairs<T>(this IEnumerable<T> source, T seedItem = null) where T : class
    {
        IEnumerable<T> input;
        // A non-null seed is put before the source, so the first pair is [seed, first source
        // element].
        if (seedItem != null)
        {
            input = new[] { seedItem }.Concat(source);
        }
        else
        {
            input = source;
        }

        var previous = default(T);
        int index = 0;
        foreach (var item in input)
        {
            if ((index++) > 0)
            {
                yield return new[] { previous, item };
            }

            previous = item;
        }
    }
}
