/*
 * Remembers the last IP address per client name in a text file under a fixed shared directory,
 * which the constructor creates if it is missing. GetLastIp returns the whole file text, or null
 * when no file exists, and SetLastIp overwrites the file.
 */
using System.IO;

namespace GalvoTro.Communication.Grpc.Tools
{
    internal class ConfigFileManager
    {
        private readonly FileInfo _configFile;

        public ConfigFileManager(string clientName)
        {
            var defaultConfigDirectory = new DirectoryInfo(@"C:\Users\Public\Instrument\ClientConfig");

            if (!defaultConfigDirectory.Exists)
            {
                defaultConfigDirectory.Create();
            }

            // The file name is NetworkConfig followed by the client name; for example, client "A"
            // gives NetworkConfigA.ini.
            _configFile = new FileInfo(Path.Combine(defaultConfigDirectory.FullName, $"NetworkConfig{clientName}.ini"));
        }

        public string GetLastIp()
        {
            if (_configFile.Exists)
            {
                return File.ReadAllText(_configFile.FullName);
            }

            return null;
        }

        public void SetLastIp(string ipAddress)
        {
            File.WriteAllText(_configFile.FullName, ipAddress);
        }
    }
}
