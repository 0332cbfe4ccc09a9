/*
 * A class built from a UnityLinkContext; its constructor keeps no state.
 */
namespace Unity.Linker.EngineStripping
{
    class EngineStrippingAnnotations
    {
        public EngineStrippingAnnotations(UnityLinkContext context)
        {
        }
    }
}
