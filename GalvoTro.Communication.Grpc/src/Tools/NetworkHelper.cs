/*
 * Finds the local IPv4 address that the operating system picks for outbound traffic.
 */
using System.Net;
using System.Net.Sockets;

namespace GalvoTro.Communication.Grpc.Tools
{
    internal static class NetworkHelper
    {
        public static IPAddress GetLocalIpAddress()
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP))
            {
                // Connecting a UDP socket sends no packet; it only chooses a route and binds a
                // local endpoint, and that endpoint's address is read next.
                socket.Connect("8.8.8.8", 65530);
                var endPoint = (IPEndPoint)socket.LocalEndPoint;
            
                return endPoint.Address;
            }
        }
    }
}
