namespace GalvoTro.Icons.ResourceStates
{
    /// <summary>
    /// Lists four resource states; Empty is member zero, so it is the default value.
    /// </summary>
    public enum ResourceState
    {
        Empty,
        Valid,
        Warning,
        Error
    }
}
