// Stand-in for the IL linker's (Mono.Linker's) dependency reason, which is not served as a package.
namespace Mono.Linker
{
    public enum DependencyKind
    {
        Unspecified,
        Custom
    }

    public readonly struct DependencyInfo
    {
        public DependencyInfo(DependencyKind kind, object source)
        {
            Kind = kind;
            Source = source;
        }

        public DependencyKind Kind { get; }

        public object Source { get; }
    }
}
