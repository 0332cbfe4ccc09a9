/*
 * Carries a Unity-specific dependency kind and an optional source as the payload of a Custom
 * Mono.Linker DependencyInfo, with extension methods that build one directly from a kind.
 */
using System;
using Mono.Linker;

namespace Unity.Linker;

public readonly struct UnityDependencyInfo : IEquatable<UnityDependencyInfo>
{
    /// <summary>
    /// Placeholder for call sites with no reason given yet: Unspecified kind and a null source.
    /// </summary>
    public static readonly DependencyInfo Todo = new DependencyInfo(DependencyKind.Unspecified, null);

    public static DependencyInfo Create(UnityDependencyKind kind)
    {
        return new DependencyInfo(DependencyKind.Custom, new UnityDependencyInfo(kind, null));
    }

    public static DependencyInfo Create(UnityDependencyKind kind, object source)
    {
        return new DependencyInfo(DependencyKind.Custom, new UnityDependencyInfo(kind, source));
    }

    public UnityDependencyKind Kind { get; }
    public object Source { get; }

    UnityDependencyInfo(UnityDependencyKind kind, object source)
    {
        Kind = kind;
        Source = source;
    }

    /// <summary>
    /// Source is compared by reference, so two infos whose sources are equal but distinct objects
    /// are not equal.
    /// </summary>
    public bool Equals(UnityDependencyInfo other) => Kind == other.Kind && Source == other.Source;
    public override bool Equals(object obj) => obj is UnityDependencyInfo info && Equals(info);
    public override int GetHashCode() => (Kind, Source).GetHashCode();
    public static bool operator ==(UnityDependencyInfo lhs, UnityDependencyInfo rhs) => lhs.Equals(rhs);
    public static bool operator !=(UnityDependencyInfo lhs, UnityDependencyInfo rhs) => !lhs.Equals(rhs);
}

public static class UnityDependencyInfoExtensions
{
    public static DependencyInfo ToInfo(this UnityDependencyKind kind) => UnityDependencyInfo.Create(kind);
    public static DependencyInfo ToInfo(this UnityDependencyKind kind, object source) => UnityDependencyInfo.Create(kind, source);
}
