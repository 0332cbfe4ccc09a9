/*
 * Resolves types with Cecil's usual lookup first. When that gives null or cannot find an assembly,
 * it falls back to exported types, and then to registered .winmd files whose file name is a prefix
 * of the type's namespace. Each .winmd is loaded through the assembly resolver as a Windows
 * Runtime name, and only when a type needs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;

namespace Unity.Cecil.Awesome
{
    public class WindowsRuntimeAwareMetadataResolver : MetadataResolver
    {
        readonly ExportedTypeResolver _exportedTypeResolver;
        readonly HashSet<string> _winmdFiles = new HashSet<string>();

        public WindowsRuntimeAwareMetadataResolver(Mono.Cecil.IAssemblyResolver assemblyResolver, ExportedTypeResolver exportedTypeResolver)
            : base(assemblyResolver)
        {
            _exportedTypeResolver = exportedTypeResolver;
        }

        public void AddNotLoadedWinmdFiles(IEnumerable<string> files)
        {
            _winmdFiles.UnionWith(files);
        }

        public override TypeDefinition Resolve(TypeReference type)
        {
            try
            {
                var resolved = base.Resolve(type);
                if (resolved != null)
                    return resolved;
            }
            catch (AssemblyResolutionException)
            {
            }

            // Array, pointer and generic-instance references fall back by their element type, so a
            // reference to T[] resolves to the definition of T.
            type = type.GetElementType();
            return _exportedTypeResolver.Resolve(type) ?? ResolveFromWinmdFiles(type);
        }

        TypeDefinition ResolveFromWinmdFiles(TypeReference type)
        {
            foreach (var file in _winmdFiles)
            {
                var name = Path.GetFileNameWithoutExtension(file);
                // For example, Windows.Foundation.winmd is tried for the namespace
                // Windows.Foundation.Collections; this is an ordinal prefix test, so
                // Windows.FoundationX matches too.
                if (!type.Namespace.StartsWith(name, StringComparison.Ordinal))
                    continue;

                // The assembly resolver caches what it loads, so each file is read once.
                var assembly = AssemblyResolver.Resolve(new AssemblyNameReference(name, new Version(0, 0)) { IsWindowsRuntime = true });
                var resolved = assembly?.MainModule.GetType(type.FullName);
                if (resolved != null)
                    return resolved;
            }

            return null;
        }
    }
}
