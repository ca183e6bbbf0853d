/*
 * Lists three can liquid levels; Normal is member zero, so it is the default value.
 */
namespace GalvoTro.Icons.InstrumentGenericIcons
{
    public enum CanLiquidLevel
    {
        Normal,
        High,
        Low
    }
}
