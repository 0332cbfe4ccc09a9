// Stand-in for the IL linker's (Mono.Linker's) annotation store and link context, which are not served as a
// package: only the fields that UnityAnnotationStore reads and the linker's own calls that fill them.
using System.Collections.Generic;
using Mono.Cecil;

namespace Mono.Linker
{
    /// <summary>
    /// This stub has no members, unlike the linker's LinkContext, which carries the whole link
    /// state.
    /// </summary>
    public class LinkContext
    {
    }

    public enum AssemblyAction
    {
        Skip,
        Copy,
        Link
    }

    public enum MethodAction
    {
        Nothing,
        Parse,
        ConvertToStub
    }

    public enum TypePreserve
    {
        Nothing,
        All,
        Methods
    }

    public class AnnotationStore
    {
        protected readonly LinkContext context;
        protected readonly HashSet<IMetadataTokenProvider> marked = new HashSet<IMetadataTokenProvider>();
        protected readonly Dictionary<AssemblyDefinition, AssemblyAction> assembly_actions = new Dictionary<AssemblyDefinition, AssemblyAction>();
        protected readonly Dictionary<MethodDefinition, MethodAction> method_actions = new Dictionary<MethodDefinition, MethodAction>();
        protected readonly Dictionary<TypeDefinition, TypePreserve> preserved_types = new Dictionary<TypeDefinition, TypePreserve>();
        protected readonly Dictionary<MethodDefinition, List<MethodDefinition>> override_methods = new Dictionary<MethodDefinition, List<MethodDefinition>>();

        public AnnotationStore(LinkContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The reason is ignored here; the linker's store also passes it to its dependency tracer.
        /// </summary>
        public void Mark(IMetadataTokenProvider provider, in DependencyInfo reason) => marked.Add(provider);

        public void SetAction(AssemblyDefinition assembly, AssemblyAction action) => assembly_actions[assembly] = action;

        public void SetAction(MethodDefinition method, MethodAction action) => method_actions[method] = action;

        public void SetPreserve(TypeDefinition type, TypePreserve preserve) => preserved_types[type] = preserve;

        public void AddOverride(MethodDefinition @base, MethodDefinition @override)
        {
            if (!override_methods.TryGetValue(@base, out var overrides))
                override_methods[@base] = overrides = new List<MethodDefinition>();
            overrides.Add(@override);
        }
    }
}
