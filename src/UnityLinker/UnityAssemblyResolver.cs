/*
 * Resolves assemblies for the linker by simple name. It uses a cache keyed on that name, a
 * remembered set of names that failed, and an optional allowed-assemblies mode that reads only
 * from an explicit list of paths. Every assembly it caches is announced through AssemblyCached and
 * registered with an exported-type resolver. The constructor builds a Windows Runtime aware
 * metadata resolver over this resolver and that exported-type resolver. In allowed-assemblies
 * mode, paths should be added through AddAllowedAssemblyPath before resolving. Lookups only check
 * the list as it stands, and a failure that is ignored is remembered for later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using NiceIO;
using Unity.Cecil.Awesome;
using Unity.Cecil.Awesome.Comparers;

namespace Unity.Linker
{
    public class UnityAssemblyResolver : LocalDirectoryAssemblyResolver, Unity.Cecil.Awesome.IAssemblyResolver
    {
        /// <summary>
        /// Created lazily, on the first failure that is ignored. It uses
        /// AssemblyNameReferenceComparer, so an equivalent name reference hits the entry.
        /// </summary>
        HashSet<AssemblyNameReference> _unresolvedAssemblies;
        readonly ExportedTypeResolver _exportedTypeResolver;
        readonly WindowsRuntimeAwareMetadataResolver _windowsRuntimeAwareMetadataResolver;

        readonly List<NPath> _allowedAssemblyPaths = new List<NPath>();

        public UnityAssemblyResolver()
        {
            // Takes the current directory and "bin" out of the search path, so neither is probed
            // unless it is added again.
            RemoveSearchDirectory(".");
            RemoveSearchDirectory("bin");
            _exportedTypeResolver = new ExportedTypeResolver();
            _windowsRuntimeAwareMetadataResolver = new WindowsRuntimeAwareMetadataResolver(this, _exportedTypeResolver);
        }

        public void DisableExportedTypeResolver()
        {
            _exportedTypeResolver.Disabled = true;
        }

        /// <summary>
        /// Both flags read the link context and are false while no Context is set.
        /// </summary>
        bool AllowedAssembliesOnly => Context != null && ((UnityLinkContext)Context).AllowedAssembliesOnly;

        bool LinkingAgainstCoreClrLibraries => Context != null && ((UnityLinkContext)Context).DotnetRuntime == Api.DotnetRuntime.CoreCLR;

        public MetadataResolver MetadataResolver => _windowsRuntimeAwareMetadataResolver;

        public override AssemblyDefinition Resolve(AssemblyNameReference name, ReaderParameters parameters)
        {
            // The cache lookup uses only the simple name, so references that differ only in
            // version or public key get the same cached assembly.
            if (AssemblyCache.TryGetValue(name.Name, out var asm))
                return asm;

            if (_unresolvedAssemblies?.Contains(name) == true) //if this resolve has already failed once, no need to search for it again.
                return null;

            try
            {
                // In allowed-assemblies mode the search directories are bypassed. A name with no
                // allowed path, or whose path is not on disk, throws and reaches the catch below
                // like any other resolution failure.
                if (AllowedAssembliesOnly)
                {
                    NPath path = AllowedAssembliesUtils.ResolveName(_allowedAssemblyPaths, name.Name, name.IsWindowsRuntime);
                    if (path == null)
                        throw new AssemblyResolutionException(name);
                    if (!File.Exists(path))
                        throw new AssemblyResolutionException(name);
                    asm = AssemblyDefinition.ReadAssembly(path, parameters);
                }
                else
                {
                    asm = base.Resolve(name, parameters);
                }

                AddAndCacheAssembly(name.Name, asm);
            }
            catch (AssemblyResolutionException) // Exception from Cecil's API
            {
                // Example: when linking against CoreCLR, an unfound "System.Drawing.Common" is
                // recorded and null is returned. The next Resolve of that name returns null before
                // searching.
                if (IgnoreUnresolved || ShouldIgnoreMissingCoreClrAssembly(name)) //If we chose to ignore unresolved, swallow the exception.
                {
                    //Store this in a hashset, so we don't have to search for something that we already know can't be found next time we encounter it.
                    _unresolvedAssemblies ??= new HashSet<AssemblyNameReference>(new AssemblyNameReferenceComparer());
                    _unresolvedAssemblies.Add(name);
                }
                else throw;
            }

            // After an ignored failure, asm is still null from the cache lookup, so null is
            // returned.
            return asm;
        }

        bool ShouldIgnoreMissingCoreClrAssembly(AssemblyNameReference name)
        {
            return LinkingAgainstCoreClrLibraries && IsMissingCoreClrShimAssembly(name);
        }

        /// <summary>
        /// Fixed set of names whose absence is tolerated when linking against CoreCLR. Any other
        /// name gives false.
        /// </summary>
        static bool IsMissingCoreClrShimAssembly(AssemblyNameReference name)
        {
            return name.Name switch
            {
                "Microsoft.Win32.Registry.AccessControl" => true,
                "Microsoft.Win32.SystemEvents" => true,
                "System.CodeDom" => true,
                "System.Configuration.ConfigurationManager" => true,
                "System.Diagnostics.EventLog" => true,
                "System.Diagnostics.PerformanceCounter" => true,
                "System.DirectoryServices" => true,
                "System.Drawing.Common" => true,
                "System.IO.Packaging" => true,
                "System.IO.Ports" => true,
                "System.Resources.Extensions" => true,
                "System.Security.Cryptography.Pkcs" => true,
                "System.Security.Cryptography.ProtectedData" => true,
                "System.Security.Cryptography.Xml" => true,
                "System.Security.Permissions" => true,
                "System.Threading.AccessControl" => true,
                "System.Windows.Extensions" => true,
                _ => false
            };
        }

        public override AssemblyDefinition ResolveFromPath(string path, ReaderParameters parameters)
        {
            // In allowed-assemblies mode, a path outside the list is refused with a resolution
            // exception built from the file name and version 0.0.
            if (AllowedAssembliesOnly && !_allowedAssemblyPaths.Contains(path))
                throw new AssemblyResolutionException(new AssemblyNameReference(Path.GetFileNameWithoutExtension(path), new Version(0, 0)));

            return base.ResolveFromPath(path, parameters);
        }

        public override AssemblyDefinition CacheAssembly(AssemblyDefinition assembly)
        {
            // A second assembly with an already cached name is disposed, and the cached instance
            // is returned instead. Callers must keep using the return value, not the argument.
            if (AssemblyCache.TryGetValue(assembly.Name.Name, out AssemblyDefinition asm))
            {
                if (assembly != asm)
                    assembly.Dispose();

                return asm;
            }

            AddAndCacheAssembly(assembly.Name.Name, assembly);

            // Outside allowed-assemblies mode, the new assembly's folder becomes a search
            // directory, which raises SearchDirectoryAdded. Assemblies beside it can then be
            // resolved by name.
            if (!AllowedAssembliesOnly)
                AddSearchDirectory(Path.GetDirectoryName(assembly.MainModule.FileName));

            return assembly;
        }

        void AddAndCacheAssembly(string name, AssemblyDefinition assembly)
        {
            AssemblyCache.Add(name, assembly);
            // Subscribers get the assembly before it is registered with the exported-type
            // resolver.
            AssemblyCached?.Invoke(this, assembly);
            //cache new assembly with ExportedTypeResolver
            _exportedTypeResolver.AddAssembly(assembly);
        }

        public event EventHandler<string> SearchDirectoryAdded;
        public event EventHandler<AssemblyDefinition> AssemblyCached;

        public void AddSearchDirectory(string path)
        {
            base.AddSearchDirectory(path);
            SearchDirectoryAdded?.Invoke(this, path);
        }

        public void AddAllowedAssemblyPath(IEnumerable<NPath> paths)
        {
            _allowedAssemblyPaths.AddRange(paths);
            // Hands over the .winmd entries of the whole accumulated list, not only the new paths,
            // so earlier .winmd paths are passed again on each call.
            _windowsRuntimeAwareMetadataResolver.AddNotLoadedWinmdFiles(_allowedAssemblyPaths.Where(f => f.HasExtension("winmd")).ToStringPaths());
        }

        public bool IsAssemblyCached(AssemblyNameReference assemblyName)
        {
            return AssemblyCache.ContainsKey(assemblyName.Name);
        }

        IEnumerable<string> Unity.Cecil.Awesome.IAssemblyResolver.GetSearchDirectories()
        {
            return GetSearchDirectories();
        }

        public AssemblyDefinition ResolveFromPathNoCache(NPath path, ReaderParameters parameters)
        {
            // Applies the same allowed-path check as ResolveFromPath, but reads through
            // GetAssembly. Nothing in this method adds the result to AssemblyCache or raises
            // AssemblyCached.
            if (AllowedAssembliesOnly && !_allowedAssemblyPaths.Contains(path))
                throw new AssemblyResolutionException(new AssemblyNameReference(path.FileNameWithoutExtension, new Version(0, 0)));

            return GetAssembly(path, parameters);
        }
    }
}
