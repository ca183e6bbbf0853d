/*
 * Reads and writes string values in the Windows registry through the 32-bit or 64-bit view; on
 * other systems, the path-based GetValue and AddOrUpdateValue route to the file-backed
 * FileRegistry under matching key text. The path-based overloads open or create the key, call the
 * RegistryKey overloads, and dispose the key afterwards. The RegistryKey overloads leave disposal
 * to their caller.
 */
using Microsoft.Win32;
using Registry.StandIn;
using System;
using System.IO;

namespace CommonData.Managers.EnvironmentHelpers
{
    public static class RegistryManager
    {
        public static RegistryKey? OpenKey(RegistryHive baseKey, params string[] paths)
        {
            // Path.Combine joins the parts with the platform separator, and a part that starts
            // with a separator makes it drop the parts before it.
            string keyName = Path.Combine(paths);

            // Opens read-only through the 32-bit view, which on 64-bit Windows sees the redirected
            // keys for redirected paths such as SOFTWARE. It returns null when the key is missing.
            return RegistryKey.OpenBaseKey(baseKey, RegistryView.Registry32).OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree);
        }

        public static RegistryKey? OpenKey64(RegistryHive baseKey, params string[] paths)
        {
            string keyName = Path.Combine(paths);

            // Same as OpenKey, but through the 64-bit view, so it sees the native keys rather than
            // the redirected ones.
            return RegistryKey.OpenBaseKey(baseKey, RegistryView.Registry64).OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadSubTree);
        }

        public static RegistryKey GetOrCreateKey(RegistryHive baseKey, params string[] paths)
        {
            string keyName = Path.Combine(paths);

            // Opens for writing first and creates the key only when it is absent; CreateSubKey
            // also creates any missing intermediate keys. The 32-bit view is used, so values
            // written here are read back by OpenKey, not OpenKey64.
            return RegistryKey.OpenBaseKey(baseKey, RegistryView.Registry32).OpenSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree) ??
                    RegistryKey.OpenBaseKey(baseKey, RegistryView.Registry32).CreateSubKey(keyName);
        }

        public static string GetValue(RegistryKey registryKey, string name)
        {
            object? value = registryKey.GetValue(name);

            // A missing value yields an empty string, indistinguishable from a stored empty value,
            // and values of other kinds are converted with ToString.
            return value != null ? value.ToString() : String.Empty;
        }

        public static void AddOrUpdateValue(RegistryKey registryKey, string name, string value)
        {
            object? registryValue = registryKey.GetValue(name);

            // The write is skipped when the stored text already matches, using an ordinal,
            // case-sensitive comparison. A stored value of another kind with different text is
            // replaced by a string.
            if (registryValue != null && registryValue.ToString() == value)
            {
                return;
            }

            registryKey.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Value of a key given by its path: the registry on Windows, the file-backed stand-in
        /// (stubs/Registry) elsewhere. Null when the key is absent, empty when the value is.
        /// </summary>
        public static string? GetValue(RegistryHive baseKey, string name, params string[] paths)
        {
            if (!OperatingSystem.IsWindows())
            {
                // The key text is the hive name plus the parts; for example,
                // RegistryHive.LocalMachine with "Software", "App" gives
                // LocalMachine\Software\App.
                string key = baseKey + "\\" + string.Join("\\", paths);
                // Because ?? binds tighter than ?:, an existing key with no value gives an empty
                // string and a missing key gives null.
                return FileRegistry.KeyExists(key) ? FileRegistry.GetValue(key, name) ?? String.Empty : null;
            }

            using RegistryKey? registryKey = OpenKey(baseKey, paths);
            // The using declaration disposes the key when the method returns, after the value has
            // been read.
            return registryKey != null ? GetValue(registryKey, name) : null;
        }

        /// <summary>
        /// Writes a value under a key given by its path, creating the key: the registry on Windows,
        /// the file-backed stand-in (stubs/Registry) elsewhere.
        /// </summary>
        public static void AddOrUpdateValue(RegistryHive baseKey, string name, string value, params string[] paths)
        {
            if (!OperatingSystem.IsWindows())
            {
                // Uses the same key text as the path-based GetValue, so a value written here is
                // found by it.
                FileRegistry.SetValue(baseKey + "\\" + string.Join("\\", paths), name, value);
                return;
            }

            using RegistryKey registryKey = GetOrCreateKey(baseKey, paths);
            // The key from GetOrCreateKey is disposed by the using declaration once the value is
            // written.
            AddOrUpdateValue(registryKey, name, value);
        }
    }
}
