using System.IO;

namespace GalvoTro.CoreComponents.Extensions
{
    /// <summary>
    /// DirectoryInfo and FileInfo cache their Exists value from the first look. These helpers
    /// refresh it before each decision, so an instance made long before the call still answers for
    /// the disk as it is now.
    /// </summary>
    public static class FileSystemInfoExtensions
    {
        /// <summary>
        /// Creates the folder and any missing parents; an existing folder is left as it is. Returns
        /// the same instance, refreshed.
        /// </summary>
        public static DirectoryInfo CreateIfNotExist(this DirectoryInfo directory)
        {
            directory.Refresh();
            if (!directory.Exists)
            {
                directory.Create();
                directory.Refresh();
            }
            return directory;
        }

        /// <summary>
        /// True only for an existing file, read from the disk now rather than from the cached value.
        /// </summary>
        public static bool ExistsExplicit(this FileInfo file)
        {
            file.Refresh();
            return file.Exists;
        }

        /// <summary>
        /// Deletes the file when it is there; a missing file is no error.
        /// </summary>
        public static void DeleteIfExist(this FileInfo file)
        {
            if (file.ExistsExplicit())
            {
                file.Delete();
                file.Refresh();
            }
        }
    }
}
