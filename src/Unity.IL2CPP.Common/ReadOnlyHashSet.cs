/*
 * Wraps a HashSet as a ReadOnlyHashSet, with AsReadOnly as an extension that builds the wrapper
 * from any set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Unity.IL2CPP.Common
{
    public class ReadOnlyHashSet<T> : ReadOnlySet<T>
    {
        public ReadOnlyHashSet(HashSet<T> set) : base(set)
        {
        }
    }

    public static class HashSetExtensions
    {
        public static ReadOnlyHashSet<T> AsReadOnly<T>(this HashSet<T> set) => new ReadOnlyHashSet<T>(set);
    }
}
