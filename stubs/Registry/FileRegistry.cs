// Stand-in for the Windows registry (Microsoft.Win32.Registry: RegistryKey.OpenBaseKey, GetValue,
// SetValue), which throws PlatformNotSupportedException off Windows. String values are kept in one
// plain text file, one "key<TAB>name<TAB>value" line each.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Registry.StandIn
{
    public static class FileRegistry
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// The backing file: REGISTRY_STANDIN_FILE when set, otherwise "Registry/registry.txt"
        /// under the common application data folder.
        /// </summary>
        public static string FilePath =>
            Environment.GetEnvironmentVariable("REGISTRY_STANDIN_FILE") is { Length: > 0 } path
                ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Registry", "registry.txt");

        /// <summary>
        /// True when at least one value is stored under the key.
        /// </summary>
        public static bool KeyExists(string key)
        {
            lock (_lock)
            {
                return Read().Any(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The stored value, or null when the key has no such value. Key and value names ignore
        /// case, as in the registry.
        /// </summary>
        public static string? GetValue(string key, string name)
        {
            lock (_lock)
            {
                return Read().FirstOrDefault(e => Same(e, key, name)).Value;
            }
        }

        /// <summary>
        /// Adds or replaces the value. Tabs and line breaks cannot be stored.
        /// </summary>
        public static void SetValue(string key, string name, string value)
        {
            if ((key + name + value).IndexOfAny(new[] { '\t', '\r', '\n' }) >= 0)
                throw new ArgumentException("Registry stand-in values cannot hold tabs or line breaks");

            lock (_lock)
            {
                var entries = Read().Where(e => !Same(e, key, name)).ToList();
                entries.Add((key, name, value));
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath))!);
                File.WriteAllLines(FilePath, entries.Select(e => $"{e.Key}\t{e.Name}\t{e.Value}"));
            }
        }

        private static bool Same((string Key, string Name, string Value) e, string key, string name) =>
            string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase);

        private static List<(string Key, string Name, string Value)> Read()
        {
            if (!File.Exists(FilePath))
                return new List<(string, string, string)>();

            return File.ReadAllLines(FilePath)
                .Select(line => line.Split('\t'))
                .Where(parts => parts.Length == 3)
                .Select(parts => (parts[0], parts[1], parts[2]))
                .ToList();
        }
    }
}
