namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists three levels, with Valid as member zero and the default value.
    /// </summary>
    public enum StateLevel
    {
        Valid,
        Warning,
        Error
    }
}
