namespace Unity.Linker
{
    /// <summary>
    /// When actions are merged, None wins over IfNotUsed.
    /// </summary>
    public enum StubAction
    {
        None,
        IfNotUsed
    }
}
