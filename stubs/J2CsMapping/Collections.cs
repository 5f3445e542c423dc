// Stand-in for ILOG.J2CsMapping.Collections, the converter's helpers for Java's collection calls
// (Map.put/get, Collection.add/remove, a list-backed set and java.lang.reflect.Array's
// multi-dimensional arrays). Written from the calls in seldelio.sm3.
using System;
using System.Collections;

namespace ILOG.J2CsMapping.Collections
{
    public static class Collections
    {
        /// <summary>
        /// Java's Map.put: stores the value and returns the one it replaced, or null.
        /// </summary>
        public static object Put(IDictionary map, object key, object value)
        {
            object previous = map.Contains(key) ? map[key] : null;
            map[key] = value;
            return previous;
        }

        /// <summary>
        /// Java's Map.get: null for a missing key.
        /// </summary>
        public static object Get(IDictionary map, object key)
        {
            return map.Contains(key) ? map[key] : null;
        }

        public static bool Add(IList list, object value)
        {
            list.Add(value);
            return true;
        }

        public static bool Remove(IList list, object value)
        {
            if (!list.Contains(value))
                return false;
            list.Remove(value);
            return true;
        }
    }

    /// <summary>
    /// A set kept in insertion order, built from a collection.
    /// </summary>
    public class ListSet : ArrayList
    {
        public ListSet(ICollection collection)
        {
            foreach (object o in collection)
            {
                if (!Contains(o))
                    Add(o);
            }
        }
    }

    public static class Arrays
    {
        /// <summary>
        /// Java's new T[a][b]...: an array of arrays, each level created with its length.
        /// </summary>
        public static Array CreateJaggedArray(Type elementType, params int[] lengths)
        {
            return create(elementType, lengths, 0);
        }

        private static Array create(Type elementType, int[] lengths, int level)
        {
            if (level == lengths.Length - 1)
                return Array.CreateInstance(elementType, lengths[level]);
            Type arrayType = elementType;
            for (int i = level + 1; i < lengths.Length; i++)
                arrayType = arrayType.MakeArrayType();
            Array result = Array.CreateInstance(arrayType, lengths[level]);
            for (int i = 0; i < lengths[level]; i++)
                result.SetValue(create(elementType, lengths, level + 1), i);
            return result;
        }
    }
}
