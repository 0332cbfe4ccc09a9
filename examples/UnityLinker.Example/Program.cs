/*
 * Loads the named assemblies from one folder and records, for every type in them, its resolved
 * base type and its resolved interfaces in a UnityAnnotationStore. It then prints each base type
 * with its derived types, and each interface with its implementors. The two lists only remember
 * which keys to print. They can hold repeats, so Distinct is applied before printing. The program
 * returns 1 when there are too few arguments and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Unity.Linker;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: UnityLinker.Example <folder> <assembly name>...");
    return 1;
}

var context = new UnityLinkContext();
// IgnoreUnresolved makes a missing name give null instead of throwing, which is what lets the "not
// found" branch below run.
using var resolver = new UnityAssemblyResolver { Context = context, IgnoreUnresolved = true };
resolver.AddSearchDirectory(args[0]);
var store = new UnityAnnotationStore(context);
var bases = new List<TypeDefinition>();
var interfaces = new List<TypeDefinition>();

foreach (var name in args.Skip(1))
{
    var assembly = resolver.Resolve(new AssemblyNameReference(name, new Version(0, 0)));
    if (assembly == null)
    {
        Console.WriteLine($"{name}: not found");
        continue;
    }

    Console.WriteLine($"{name}: {assembly.MainModule.FileName}");
    foreach (var type in assembly.MainModule.GetTypes())
    {
        var baseType = type.BaseType == null ? null : resolver.MetadataResolver.Resolve(type.BaseType);
        if (baseType != null)
        {
            store.AddDerived(baseType, type);
            bases.Add(baseType);
        }

        foreach (var implementation in type.Interfaces)
        {
            var @interface = resolver.MetadataResolver.Resolve(implementation.InterfaceType);
            if (@interface == null)
                continue;
            store.AddImplementor(@interface, type, implementation);
            interfaces.Add(@interface);
        }
    }
}

foreach (var type in bases.Distinct())
    Console.WriteLine($"{type.FullName} <- {string.Join(", ", store.GetDerived(type).Select(t => t.FullName))}");
foreach (var type in interfaces.Distinct())
    Console.WriteLine($"{type.FullName} <= {string.Join(", ", store.GetImplementors(type).Select(i => i.Implementor.FullName))}");
return 0;
