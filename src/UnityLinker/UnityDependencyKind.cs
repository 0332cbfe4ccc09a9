namespace Unity.Linker
{
    /// <summary>
    /// ToInfo wraps each kind as a DependencyKind.Custom linker reason that carries it.
    /// </summary>
    public enum UnityDependencyKind
    {
        SerializedType,
        OverridableWindowsRuntimeInterface
    }
}
