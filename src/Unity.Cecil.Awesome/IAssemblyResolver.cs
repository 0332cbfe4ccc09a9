/*
 * Adds access to the search directories to Cecil's assembly resolver.
 */
using System.Collections.Generic;

namespace Unity.Cecil.Awesome
{
    public interface IAssemblyResolver : Mono.Cecil.IAssemblyResolver
    {
        IEnumerable<string> GetSearchDirectories();
    }
}
