namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists four states; Valid is member zero and therefore the default value.
    /// </summary>
    public enum MaintenanceQcState
    {
        Valid,
        Warning,
        Error,
        Alert
    }
}
