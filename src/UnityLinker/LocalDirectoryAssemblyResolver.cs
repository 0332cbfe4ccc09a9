/*
 * A Cecil assembly resolver that caches the assemblies it reads under their simple name and
 * disposes them all along with itself. ResolveFromPath reads a file and caches it, replacing any
 * earlier entry with the same name. GetAssembly makes this resolver the default for the file's own
 * references.
 */
using System.Collections.Generic;
using Mono.Cecil;
using Mono.Linker;

namespace Unity.Linker
{
    public class LocalDirectoryAssemblyResolver : BaseAssemblyResolver
    {
        protected Dictionary<string, AssemblyDefinition> AssemblyCache { get; } = new Dictionary<string, AssemblyDefinition>();

        public bool IgnoreUnresolved { get; set; }

        public LinkContext Context { get; set; }

        public virtual AssemblyDefinition ResolveFromPath(string path, ReaderParameters parameters)
        {
            return CacheAssembly(GetAssembly(path, parameters));
        }

        public virtual AssemblyDefinition CacheAssembly(AssemblyDefinition assembly)
        {
            // The key is the simple name, such as Mono.Cecil, so two versions share one slot and
            // the one cached last stays.
            AssemblyCache[assembly.Name.Name] = assembly;
            return assembly;
        }

        protected AssemblyDefinition GetAssembly(string path, ReaderParameters parameters)
        {
            parameters.AssemblyResolver ??= this;
            return AssemblyDefinition.ReadAssembly(path, parameters);
        }

        protected override void Dispose(bool disposing)
        {
            foreach (var assembly in AssemblyCache.Values)
                assembly.Dispose();
            AssemblyCache.Clear();
            base.Dispose(disposing);
        }
    }
}
