/*
 * Supplies SQLite connection settings; each call returns a fresh builder for the given file, and
 * the two builders differ only in journal mode.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace DalFacade.Library.Helper
{
    public static class InitialConfiguration
    {
        public const int PAGE_SIZE = 10000;
        public static TimeSpan MaximumTimeForFlush { get; } = TimeSpan.FromSeconds(2.0);
        
        public static SQLiteConnectionStringBuilder GetDefaultDatabaseConfiguration(FileInfo databaseFile) => new ()
        {
            DataSource = databaseFile.FullName,
            ForeignKeys = true,
            JournalMode = SQLiteJournalModeEnum.Off,
            SyncMode = SynchronizationModes.Normal,
            LegacyFormat = false,
            PageSize = 4096,
            CacheSize = 5000,
            DateTimeFormat = SQLiteDateFormats.InvariantCulture
        };

        public static SQLiteConnectionStringBuilder GetLogsDatabaseConfiguration(FileInfo databaseFile) => new ()
        {
            DataSource = databaseFile.FullName,
            ForeignKeys = true,
            JournalMode = SQLiteJournalModeEnum.Wal,
            SyncMode = SynchronizationModes.Normal,
            LegacyFormat = false,
            PageSize = 4096,
            CacheSize = 5000,
            DateTimeFormat = SQLiteDateFormats.InvariantCulture
        };
    }
}
