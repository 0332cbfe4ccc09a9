/*
 * Extends the linker's annotation store with extra bookkeeping for a link run: a stub action per
 * metadata item, the implementors of each interface, the derived types of each type, serialized
 * types, overridable Windows Runtime interfaces, and copied assemblies that must be saved so their
 * security attributes can be removed. The Add and Set methods record facts as they are found, and
 * the Get and Is methods let later code query them. It also exposes read-only views over the base
 * store's marked set and action tables. Nothing here removes entries from the collections this
 * class declares.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mono.Cecil;
using Mono.Linker;
using Unity.IL2CPP.Common;
using Unity.Linker.EngineStripping;

namespace Unity.Linker
{
    public class UnityAnnotationStore : AnnotationStore
    {
        /// <summary>
        /// Stub action per metadata item; a provider with no entry reads as StubAction.None through
        /// GetStubAction.
        /// </summary>
        readonly Dictionary<IMetadataTokenProvider, StubAction> markStubbed =
            new Dictionary<IMetadataTokenProvider, StubAction>();

        readonly HashSet<TypeDefinition> overridableWindowsRuntimeInterfaces = new HashSet<TypeDefinition>();

        /// <summary>
        /// Keyed by interface. Each list is created on the first AddImplementor for that interface,
        /// and nothing stops the same implementor from being added twice.
        /// </summary>
        readonly Dictionary<TypeDefinition, List<InterfaceImplementorInformation>> implementorsOfInterfaces =
            new Dictionary<TypeDefinition, List<InterfaceImplementorInformation>>();

        readonly Dictionary<TypeDefinition, List<TypeDefinition>> derivedTypes =
            new Dictionary<TypeDefinition, List<TypeDefinition>>();

        readonly HashSet<TypeDefinition> serializedTypes = new HashSet<TypeDefinition>();

        readonly List<AssemblyDefinition> copiedAssembliesRequiringSaveToRemoveSecurityAttributes =
            new List<AssemblyDefinition>();

        public UnityAnnotationStore(UnityLinkContext context) : base(context)
        {
            EngineStripping = new EngineStrippingAnnotations(context);
        }

        internal EngineStrippingAnnotations EngineStripping { get; private set; }

        /// <summary>
        /// These views let code outside the store read the base store's marks, actions and preserve
        /// settings.
        /// </summary>
        public ReadOnlyHashSet<IMetadataTokenProvider> Marked => marked.AsReadOnly();

        public ReadOnlyDictionary<AssemblyDefinition, AssemblyAction> AssemblyActions =>
            assembly_actions.AsReadOnly();

        public ReadOnlyDictionary<MethodDefinition, MethodAction> MethodActions => method_actions.AsReadOnly();

        public ReadOnlyDictionary<TypeDefinition, TypePreserve> TypePreserves => preserved_types.AsReadOnly();

        public ICollection<MethodDefinition> MethodsWithOverrideInformation => override_methods.Keys;

        public void SetStubbed(IMetadataTokenProvider provider, StubAction action)
        {
            // A second request for the same provider is merged with the first rather than
            // replacing it. For example, an existing IfNotUsed followed by any other value except
            // None stays IfNotUsed.
            if (markStubbed.TryGetValue(provider, out StubAction existingAction))
                markStubbed[provider] = ChooseStubActionWhichChangesTheLeast(action, existingAction);
            else
                markStubbed.Add(provider, action);
        }

        public StubAction GetStubAction(IMetadataTokenProvider provider)
        {
            return markStubbed.TryGetValue(provider, out StubAction action) ? action : StubAction.None;
        }

        public IEnumerable<KeyValuePair<IMetadataTokenProvider, StubAction>> StubbedTokens => markStubbed;

        /// <summary>
        /// Merges two stub requests by precedence. Identical values pass through, None beats
        /// anything, and IfNotUsed beats anything except None. Any other pair of different values
        /// throws ArgumentException. Swapping the arguments never changes the result.
        /// </summary>
        public static StubAction ChooseStubActionWhichChangesTheLeast(
            StubAction leftAction,
            StubAction rightAction)
        {
            if (leftAction == rightAction)
                return leftAction;
            if (leftAction == StubAction.None)
                return leftAction;
            if (rightAction == StubAction.None)
                return rightAction;
            if (leftAction == StubAction.IfNotUsed)
                return leftAction;
            if (rightAction == StubAction.IfNotUsed)
                return rightAction;
            throw new ArgumentException($"Unhandled value cominbation of {leftAction} and {rightAction}");
        }

        public void AddCopiedAssemblyRequiringSaveToRemoveSecurityAttributes(AssemblyDefinition assembly)
        {
            copiedAssembliesRequiringSaveToRemoveSecurityAttributes.Add(assembly);
        }

        public void AddOverridableWindowsRuntimeInterface(TypeDefinition type)
        {
            overridableWindowsRuntimeInterfaces.Add(type);
        }

        public bool IsOverridableWindowsRuntimeInterface(TypeDefinition type)
        {
            return overridableWindowsRuntimeInterfaces.Contains(type);
        }

        public bool IsSerialized(TypeDefinition type)
        {
            return serializedTypes.Contains(type);
        }

        public void AddSerializedType(TypeDefinition type)
        {
            serializedTypes.Add(type);
        }

        public ReadOnlyCollection<AssemblyDefinition> GetCopiedAssembliesRequiringSaveToRemoveSecurityAttributes()
        {
            return copiedAssembliesRequiringSaveToRemoveSecurityAttributes.AsReadOnly();
        }

        public ReadOnlyCollection<InterfaceImplementorInformation> GetImplementors(TypeDefinition @interface)
        {
            // Returns null, not an empty collection, for an interface that never had an
            // implementor added, so callers must check for null.
            return implementorsOfInterfaces.TryGetValue(@interface, out var implementors)
                ? implementors.AsReadOnly()
                : null;
        }

        public ReadOnlyCollection<TypeDefinition> GetDerived(TypeDefinition type)
        {
            // Same rule as GetImplementors: null for a type that never had a derived type added.
            return derivedTypes.TryGetValue(type, out var derived) ? derived.AsReadOnly() : null;
        }

        public void AddDerived(TypeDefinition type, TypeDefinition derived)
        {
            // Creates the list on first use and stores it in the dictionary before appending. The
            // same derived type added twice appears twice.
            if (!derivedTypes.TryGetValue(type, out List<TypeDefinition> derivedList))
                derivedTypes[type] = derivedList = new List<TypeDefinition>();
            derivedList.Add(derived);
        }

        public void AddImplementor(TypeDefinition @interface, TypeDefinition implementor,
            InterfaceImplementation interfaceImplementation)
        {
            if (!implementorsOfInterfaces.TryGetValue(@interface,
                out List<InterfaceImplementorInformation> implementors))
                implementorsOfInterfaces[@interface] = implementors = new List<InterfaceImplementorInformation>();
            implementors.Add(new InterfaceImplementorInformation(implementor, interfaceImplementation));
        }
    }
}
