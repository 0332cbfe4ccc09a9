using Mono.Linker;

namespace Unity.Linker
{
    public class UnityLinkContext : LinkContext
    {
        /// <summary>
        /// When set, resolving finds only the paths given as allowed assemblies.
        /// </summary>
        public bool AllowedAssembliesOnly { get; set; }

        public Api.DotnetRuntime DotnetRuntime { get; set; }
    }
}
