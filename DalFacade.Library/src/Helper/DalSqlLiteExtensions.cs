/*
 * Names and creates per-day log database files, one per serial number and calendar day.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace DalFacade.Library.Helper
{
    public static class DalSqlLiteExtensions
    {
        public static string GetLogDatabaseFileName(this DateTime targetDate, string serialNumber)
        {
            // A null or empty serial number falls back to UnknownSN, giving names like
            // Logs_UnknownSN_yyyy_MM_dd.db.
            var value = string.IsNullOrEmpty(serialNumber) ? "UnknownSN" : serialNumber;
            return $"Logs_{value}_{targetDate:yyyy_MM_dd}.db";
        }
        
        public static bool CreateOrCheckDbbFile(this DirectoryInfo databaseTargetDirectory, DateTime currentDay, string serialNumber, out FileInfo file)
        {
            file = new FileInfo(Path.Combine(databaseTargetDirectory.FullName, GetLogDatabaseFileName(currentDay, serialNumber)));
            if (file.Exists) return false;
            SQLiteConnection.CreateFile(file!.FullName);
            // Refresh reloads the cached file state so callers see Exists as true; true is
            // returned only when this call created the file.
            file.Refresh();
            return true;
        }
    }
}
