/*
 * Treats two assembly names as equal when their full names match, and two nulls as equal; hashing
 * null throws.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace Unity.Cecil.Awesome.Comparers
{
    public class AssemblyNameReferenceComparer : IEqualityComparer<AssemblyNameReference>
    {
        public bool Equals(AssemblyNameReference x, AssemblyNameReference y) => x?.FullName == y?.FullName;

        public int GetHashCode(AssemblyNameReference obj) => obj.FullName.GetHashCode();
    }
}
