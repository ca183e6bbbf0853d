/*
 * Reads and writes whole text files as lists of lines. A missing file reads as an empty list, and
 * a write deletes any existing file before writing all lines anew.
 */
using GalvoTro.CoreComponents.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CommonData.Managers.EnvironmentHelpers
{
    public static class FileManager
    {
        public static List<string> ReadLinesFromFile(FileInfo file)
        {
            if (file.ExistsExplicit() == false)
                return new List<string>();

            return File.ReadAllLines(file.FullName).ToList();
        }
        public static void WriteLinesToFile(FileInfo file, List<string> lines)
        {
            file.DeleteIfExist();
            File.WriteAllLines(file.FullName, lines);
        }
    }
}
