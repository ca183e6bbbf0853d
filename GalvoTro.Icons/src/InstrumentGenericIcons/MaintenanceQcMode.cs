namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists two modes; Mainenance is member zero, so it is the default value.
    /// </summary>
    public enum MaintenanceQcMode
    {
        Mainenance,
        Qc
    }
}
