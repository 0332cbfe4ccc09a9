/*
 * The runtimes that a UnityLinkContext can be set to.
 */
namespace Unity.Linker.Api
{
    public enum DotnetRuntime
    {
        Mono,
        CoreCLR
    }
}
