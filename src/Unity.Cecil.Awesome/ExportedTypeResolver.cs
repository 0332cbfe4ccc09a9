/*
 * Looks up a type by full name among the exported types of the added assemblies and resolves the
 * match through Cecil. TryAdd keeps the first assembly's entry for a repeated name. Disabled or no
 * match gives null.
 */
using System.Collections.Generic;
using Mono.Cecil;

namespace Unity.Cecil.Awesome
{
    public class ExportedTypeResolver
    {
        readonly Dictionary<string, ExportedType> _exportedTypes = new Dictionary<string, ExportedType>();

        public bool Disabled { get; set; }

        public void AddAssembly(AssemblyDefinition assembly)
        {
            foreach (var exportedType in assembly.MainModule.ExportedTypes)
                _exportedTypes.TryAdd(exportedType.FullName, exportedType);
        }

        public TypeDefinition Resolve(TypeReference type)
        {
            if (Disabled || !_exportedTypes.TryGetValue(type.FullName, out var exportedType))
                return null;
            return exportedType.Resolve();
        }
    }
}
