/*
 * Stores a value under a key, replacing any value the dictionary already holds there.
 */
using System.Collections.Generic;

namespace GALMEZA.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }
    }
}
