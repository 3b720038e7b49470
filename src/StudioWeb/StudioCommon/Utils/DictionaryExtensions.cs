/*
 * Builds a dictionary from a sequence like ToDictionary, but keeps the first element for each key
 * and skips later duplicates instead of throwing. A null source gives an empty dictionary, and
 * null selectors throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace UiPath.StudioWeb.StudioCommon.Utils;

[ExcludeFromCodeCoverage]
internal static class DictionaryExtensions
{
    public static Dictionary<TKey, TSource> ToSafeDictionary<TSource, TKey>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        IEqualityComparer<TKey> comparer = null)
    {
        // The identity selector stores each source element itself as the value.
        return ToSafeDictionary(source, keySelector, e => e, comparer);
    }

    public static Dictionary<TKey, TElement> ToSafeDictionary<TSource, TKey, TElement>(
        this IEnumerable<TSource> source,
        Func<TSource, TKey> keySelector,
        Func<TSource, TElement> elementSelector,
        IEqualityComparer<TKey> comparer = null)
    {
        if (source == null)
            return new Dictionary<TKey, TElement>();

        if (keySelector == null)
            throw new ArgumentException("Key selector is null");

        if (elementSelector == null)
            throw new ArgumentException("Element selector is null");

        // A null comparer makes the dictionary use the default equality comparer for TKey.
        var dictionary = new Dictionary<TKey, TElement>(comparer);
        // For keys a, b, a the result holds two entries, and the value for a comes from the first
        // element.
        foreach (TSource element in source)
        {
            //prevent dictionary error due to duplicate parameters
            if (dictionary.ContainsKey(keySelector(element)) == false)
                dictionary.Add(keySelector(element), elementSelector(element));
        }

        return dictionary;
    }
}
