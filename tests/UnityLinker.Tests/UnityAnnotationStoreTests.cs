/*
 * Unit tests for UnityAnnotationStore and UnityDependencyInfo. xUnit builds the class anew for
 * each test, so each test starts with a fresh store, two bare types A and B, and an empty assembly
 * A. The tests check how dependency reasons wrap their kind and source, and how stub actions
 * merge. They also check that the linker's own annotations read back through the store's views,
 * and that derived types, implementors, serialized types, overridable Windows Runtime interfaces
 * and copied assemblies are each recorded per key.
 */
using System;
using System.Linq;
using Mono.Cecil;
using Mono.Linker;
using Xunit;

namespace Unity.Linker.Tests
{
    public class UnityAnnotationStoreTests
    {
        readonly UnityAnnotationStore store = new UnityAnnotationStore(new UnityLinkContext());
        readonly TypeDefinition type = new TypeDefinition("N", "A", TypeAttributes.Public);
        readonly TypeDefinition other = new TypeDefinition("N", "B", TypeAttributes.Public);
        readonly AssemblyDefinition assembly =
            AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("A", new Version(1, 0)), "A", ModuleKind.Dll);

        [Fact]
        public void DependencyReasonsCarryTheirKindAndSource()
        {
            // ToInfo places a UnityDependencyInfo, holding the Unity kind and the source, as the
            // Source of a linker reason of kind Custom.
            var info = UnityDependencyKind.SerializedType.ToInfo(type);
            Assert.Equal(DependencyKind.Custom, info.Kind);
            var reason = Assert.IsType<UnityDependencyInfo>(info.Source);
            Assert.Equal(UnityDependencyKind.SerializedType, reason.Kind);
            Assert.Same(type, reason.Source);
            // Two reasons built from the same kind and source are equal under ==, while a reason
            // made without a source differs.
            Assert.True(reason == (UnityDependencyInfo)UnityDependencyInfo.Create(UnityDependencyKind.SerializedType, type).Source);
            Assert.NotEqual(reason, UnityDependencyKind.SerializedType.ToInfo().Source);
            Assert.Equal(DependencyKind.Unspecified, UnityDependencyInfo.Todo.Kind);
        }

        [Fact]
        public void StubActionsAreMergedToTheOneThatChangesTheLeast()
        {
            // A token that was never set reads as None.
            Assert.Equal(StubAction.None, store.GetStubAction(type));
            store.SetStubbed(type, StubAction.IfNotUsed);
            store.SetStubbed(other, StubAction.IfNotUsed);
            Assert.Equal(StubAction.IfNotUsed, store.GetStubAction(type));
            // Setting None after IfNotUsed leaves None, because the merge keeps the action that
            // changes less.
            store.SetStubbed(type, StubAction.None);
            Assert.Equal(StubAction.None, store.GetStubAction(type));
            // StubbedTokens keeps insertion order, and setting A twice still leaves a single entry
            // for it.
            Assert.Equal(new IMetadataTokenProvider[] { type, other }, store.StubbedTokens.Select(t => t.Key));
        }

        [Fact]
        public void TheLinkersAnnotationsAreShownReadOnly()
        {
            var method = new MethodDefinition("M", MethodAttributes.Virtual, type);
            var @override = new MethodDefinition("M", MethodAttributes.Virtual, other);
            // Each write below uses a method of the base store; the asserts read the same data
            // back through the Unity store's properties.
            store.Mark(type, UnityDependencyInfo.Todo);
            store.SetAction(assembly, AssemblyAction.Link);
            store.SetAction(method, MethodAction.ConvertToStub);
            store.SetPreserve(other, TypePreserve.All);
            store.AddOverride(method, @override);

            Assert.Equal(new IMetadataTokenProvider[] { type }, store.Marked);
            Assert.Equal(AssemblyAction.Link, store.AssemblyActions[assembly]);
            Assert.Equal(MethodAction.ConvertToStub, store.MethodActions[method]);
            Assert.Equal(TypePreserve.All, store.TypePreserves[other]);
            // MethodsWithOverrideInformation lists the base methods that received overrides, not
            // the overrides themselves.
            Assert.Equal(new[] { method }, store.MethodsWithOverrideInformation);
        }

        [Fact]
        public void DerivedTypesAndImplementorsAreRecordedPerType()
        {
            var implementation = new InterfaceImplementation(type);
            store.AddDerived(type, other);
            store.AddImplementor(type, other, implementation);

            Assert.Equal(new[] { other }, store.GetDerived(type));
            var implementor = Assert.Single(store.GetImplementors(type));
            Assert.Same(other, implementor.Implementor);
            Assert.Same(implementation, implementor.InterfaceImplementation);
            // A type with nothing recorded gives null, not an empty sequence.
            Assert.Null(store.GetDerived(other));
            Assert.Null(store.GetImplementors(other));
        }

        [Fact]
        public void SerializedTypesInterfacesAndCopiedAssembliesAreRecorded()
        {
            store.AddSerializedType(type);
            store.AddOverridableWindowsRuntimeInterface(other);
            store.AddCopiedAssemblyRequiringSaveToRemoveSecurityAttributes(assembly);

            Assert.True(store.IsSerialized(type));
            // The sets are separate: recording B as an interface does not make it serialized.
            Assert.False(store.IsSerialized(other));
            Assert.True(store.IsOverridableWindowsRuntimeInterface(other));
            Assert.False(store.IsOverridableWindowsRuntimeInterface(type));
            Assert.Equal(new[] { assembly }, store.GetCopiedAssembliesRequiringSaveToRemoveSecurityAttributes());
        }
    }
}
