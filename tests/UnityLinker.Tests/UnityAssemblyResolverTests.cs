/*
 * Tests UnityAssemblyResolver against small assemblies that Cecil writes to a new temp folder, and
 * against real assemblies in the test output folder. They cover lookup by name, caching, unknown
 * names, allowed-only mode, loading from paths, and type resolution through forwarders and .winmd
 * files. xUnit builds the class per test, so each test gets its own resolver, context and folder.
 * Dispose frees the resolver's assemblies before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;
using NiceIO;
using Unity.Linker.Api;
using Xunit;

namespace Unity.Linker.Tests
{
    public class UnityAssemblyResolverTests : IDisposable
    {
        readonly UnityLinkContext context = new UnityLinkContext();
        readonly UnityAssemblyResolver resolver = new UnityAssemblyResolver();
        readonly string folder = Directory.CreateTempSubdirectory().FullName;
        readonly string output = AppContext.BaseDirectory;

        public UnityAssemblyResolverTests()
        {
            resolver.Context = context;
        }

        public void Dispose()
        {
            resolver.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Write produces version 1.0 assemblies while every reference asks for 0.0, and resolution
        /// still succeeds.
        /// </summary>
        static AssemblyNameReference Name(string name) => new AssemblyNameReference(name, new Version(0, 0));

        string Write(string name, string extension, Action<ModuleDefinition> fill)
        {
            using var assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition(name, new Version(1, 0)), name, ModuleKind.Dll);
            fill(assembly.MainModule);
            var path = Path.Combine(folder, name + extension);
            assembly.Write(path);
            return path;
        }

        /// <summary>
        /// Adds a public class T, deriving from object, to the given namespace; the type tests look
        /// up N.T and Windows.Foundation.T.
        /// </summary>
        static void AddType(ModuleDefinition module, string @namespace) =>
            module.Types.Add(new TypeDefinition(@namespace, "T", TypeAttributes.Public, module.TypeSystem.Object));

        [Fact]
        public void ResolvesByNameFromTheSearchDirectoriesAndCaches()
        {
            Write("Lib", ".dll", _ => { });
            var cached = new List<AssemblyDefinition>();
            resolver.AssemblyCached += (_, assembly) => cached.Add(assembly);
            resolver.AddSearchDirectory(folder);

            var lib = resolver.Resolve(Name("Lib"));
            Assert.Equal("Lib", lib.Name.Name);
            Assert.True(resolver.IsAssemblyCached(Name("Lib")));
            // The second Resolve returns the cached instance without raising AssemblyCached again,
            // so the event fired only once.
            Assert.Same(lib, resolver.Resolve(Name("Lib")));
            Assert.Equal(new[] { lib }, cached);
        }

        [Fact]
        public void AnUnknownNameThrowsUnlessIgnoredOrAMissingCoreClrShim()
        {
            Assert.Throws<AssemblyResolutionException>(() => resolver.Resolve(Name("Nowhere")));
            Assert.Throws<AssemblyResolutionException>(() => resolver.Resolve(Name("System.CodeDom")));
            // Only under CoreCLR is a missing System.CodeDom tolerated, giving null; other names
            // keep throwing until IgnoreUnresolved is set.
            context.DotnetRuntime = DotnetRuntime.CoreCLR;
            Assert.Null(resolver.Resolve(Name("System.CodeDom")));
            Assert.Throws<AssemblyResolutionException>(() => resolver.Resolve(Name("Nowhere")));
            resolver.IgnoreUnresolved = true;
            Assert.Null(resolver.Resolve(Name("Nowhere")));
        }

        [Fact]
        public void AllowedAssembliesOnlyFindsOnlyTheGivenPaths()
        {
            // In allowed-only mode, a file in a search directory is found only if it is also an
            // allowed path: UnityLinker.dll is, while Mono.Cecil.dll beside it is refused.
            context.AllowedAssembliesOnly = true;
            resolver.AddSearchDirectory(output);
            var cecil = Path.Combine(output, "Mono.Cecil.dll");
            var linker = Path.Combine(output, "UnityLinker.dll");
            resolver.AddAllowedAssemblyPath(new NPath[] { linker });

            var resolved = resolver.Resolve(Name("UnityLinker"));
            Assert.Equal(linker, resolved.MainModule.FileName);
            // Loading the allowed path returns the instance already cached by name.
            Assert.Same(resolved, resolver.ResolveFromPath(linker, new ReaderParameters()));
            Assert.Throws<AssemblyResolutionException>(() => resolver.Resolve(Name("Mono.Cecil")));
            Assert.Throws<AssemblyResolutionException>(() => resolver.ResolveFromPath(cecil, new ReaderParameters()));
            Assert.Throws<AssemblyResolutionException>(() => resolver.ResolveFromPathNoCache(cecil, new ReaderParameters()));
        }

        [Fact]
        public void ResolvesFromAPathKeepingTheFirstOfAName()
        {
            var copy = Path.Combine(folder, "Mono.Cecil.dll");
            File.Copy(Path.Combine(output, "Mono.Cecil.dll"), copy);
            var added = new List<string>();
            resolver.SearchDirectoryAdded += (_, directory) => added.Add(directory);

            var first = resolver.ResolveFromPath(copy, new ReaderParameters());
            // A second load of the same simple name returns the first instance and adds no
            // directory, so only the temp folder is reported.
            Assert.Same(first, resolver.ResolveFromPath(Path.Combine(output, "Mono.Cecil.dll"), new ReaderParameters()));
            Assert.Equal(copy, first.MainModule.FileName);
            Assert.Equal(new[] { folder }, added);

            // This reads the file without caching it, so the test disposes it itself.
            var notCached = resolver.ResolveFromPathNoCache(Path.Combine(output, "UnityLinker.dll"), new ReaderParameters());
            Assert.Equal("UnityLinker", notCached.Name.Name);
            Assert.False(resolver.IsAssemblyCached(Name("UnityLinker")));
            notCached.Dispose();
        }

        [Fact]
        public void ResolvesTypesThroughExportedTypesAndWinmdFiles()
        {
            Write("Impl", ".dll", module => AddType(module, "N"));
            Write("Facade", ".dll", module =>
            {
                var impl = Name("Impl");
                module.AssemblyReferences.Add(impl);
                module.ExportedTypes.Add(new ExportedType("N", "T", module, impl) { IsForwarder = true });
            });
            var winmd = Write("Windows.Foundation", ".winmd", module => AddType(module, "Windows.Foundation"));
            resolver.IgnoreUnresolved = true;
            resolver.AddSearchDirectory(folder);
            // Loading Facade makes its forwarder of N.T known to the exported-type fallback.
            resolver.Resolve(Name("Facade"));
            resolver.AddAllowedAssemblyPath(new NPath[] { winmd });
            var module = resolver.Resolve(Name("Impl")).MainModule;

            // The scope Missing cannot be found, so only the Facade forwarder leads to Impl.
            var forwarded = new TypeReference("N", "T", module, Name("Missing"));
            Assert.Equal("Impl", resolver.MetadataResolver.Resolve(forwarded).Module.Assembly.Name.Name);
            resolver.DisableExportedTypeResolver();
            Assert.Null(resolver.MetadataResolver.Resolve(forwarded));

            context.AllowedAssembliesOnly = true;
            // The scope Windows cannot be found, so resolution falls to the .winmd files;
            // Windows.Foundation is a prefix of the namespace, and its file is loaded.
            var windows = new TypeReference("Windows.Foundation", "T", module, Name("Windows"));
            Assert.Equal(winmd, resolver.MetadataResolver.Resolve(windows).Module.FileName);
        }
    }
}
