namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists can kinds; Unknown is member zero, so a fresh value reads Unknown.
    /// </summary>
    public enum SystemCanType
    {
        Unknown,
        System,
        Maintenance,
        Waste
    }
}
