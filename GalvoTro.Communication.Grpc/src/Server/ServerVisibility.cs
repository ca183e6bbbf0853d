namespace GalvoTro.Communication.Grpc.Server
{
    /// <summary>
    /// Where the generic server listens: this machine only, or every network interface.
    /// </summary>
    public enum ServerVisibility
    {
        LocalHost,
        Network
    }
}
