/*
 * Pairs an implementing type with its InterfaceImplementation entry, as
 * UnityAnnotationStore.AddImplementor stores it and GetImplementors returns it.
 */
using Mono.Cecil;

namespace Unity.Linker
{
    public class InterfaceImplementorInformation
    {
        public InterfaceImplementorInformation(TypeDefinition implementor, InterfaceImplementation interfaceImplementation)
        {
            Implementor = implementor;
            InterfaceImplementation = interfaceImplementation;
        }

        public TypeDefinition Implementor { get; }

        public InterfaceImplementation InterfaceImplementation { get; }
    }
}
