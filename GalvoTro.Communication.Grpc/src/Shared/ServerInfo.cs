namespace GalvoTro.Communication.Grpc.Shared
{
    /// <summary>
    /// Machine name and address of a server, as sent in the discovery reply.
    /// </summary>
    public class ServerInfo
    {
        public ServerInfo(string machineName, string ipAddress)
        {
            MachineName = machineName;
            IpAddress = ipAddress;
        }

        public string MachineName { get; }
        
        public string IpAddress { get; }

        public override string ToString()
        {
            return $"{MachineName}: {IpAddress}";
        }
    }
}
