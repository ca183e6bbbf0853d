/*
 * Walks up from a start folder to the nearest ancestor, or the folder itself, named exactly "Dev",
 * returning null at the root. The comparison is case-sensitive, unlike the "dev" match in
 * EnvironmentManager.UnitaryTestSetupFolder.
 */
using System.IO;

namespace CommonData.Managers.EnvironmentHelpers
{
    public static class ToolsHelpers
    {
        public static DirectoryInfo? GetRootSourceFolder(DirectoryInfo startDirectory)
        {
            var directory = startDirectory;
            DirectoryInfo? result = null;

            while (directory != null)
            {
                if (directory.Name == "Dev")
                {
                    result = directory;
                    break;
                }
                directory = directory.Parent;
            }

            return result;
        }
    }
}
