namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists drawer sides; None is member zero, so an unset value names no side.
    /// </summary>
    public enum OpenDrawerPosition
    {
        None,
        Left,
        Right
    }
}
