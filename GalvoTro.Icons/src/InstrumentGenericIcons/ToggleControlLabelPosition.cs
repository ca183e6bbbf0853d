namespace GalvoTro.Icons.InstrumentGenericIcons
{
    /// <summary>
    /// Lists two label sides for a toggle; Left is member zero and the default.
    /// </summary>
    public enum ToggleControlLabelPosition
    {
        Left,
        Right
    }
}
