namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists tick styles: a line, markers, or both, with Line as the default.
    /// </summary>
    public enum TickType
    {
        Line,
        Markers,
        LineAndMarkers
    }
}
