/*
 * Holds connection settings. Ports and namespaces are read-only per instance, but
 * EnableDebugTraces is static, so constructing any instance sets the debug flag for all tracing.
 */
namespace GalvoTro.Communication.Grpc.Shared
{
    public class CommunicationConfig : ICommunicationConfig
    {
        public CommunicationConfig(int port, int broadcastPort, string comInterfaceNamespace,
            string enumTypesNamespace, bool enableDebugTraces = false)
        {
            Port = port;
            BroadcastPort = broadcastPort;
            ComInterfaceNamespace = comInterfaceNamespace;
            EnumTypesNamespace = enumTypesNamespace;
            // Overwrites the shared flag; the most recently constructed config decides.
            EnableDebugTraces = enableDebugTraces;
        }

        public static bool EnableDebugTraces { get; set; }

        public int Port { get; }

        public int BroadcastPort { get; }

        public string ComInterfaceNamespace { get; }

        public string EnumTypesNamespace { get; }
    }
}
