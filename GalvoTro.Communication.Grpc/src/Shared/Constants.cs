/*
 * Shared string constants: the handshake event and server name, the discovery request text and
 * reply separator, and the config folder and file-name pattern.
 */
namespace GalvoTro.Communication.Grpc.Shared
{
    internal class Constants
    {
        public const string TestConnection = "TestConnection";
        public const string ConnectionOk = "ConnectionOk";
        public const string ErrorDataType = "$ERROR$";
        public const string ServerName = "GRPC Server";

        public const string BroadcastId = "INSTRUM_GRPC";
        public const string BroadcastSeparator = "#$%&";
        public const string ConfigDirectoryPath = @"C:\Users\Public\Instrument\ClientConfig";
        public const string NetworkConfigFileName = "NetworkConfig{0}.ini";
    }
}
