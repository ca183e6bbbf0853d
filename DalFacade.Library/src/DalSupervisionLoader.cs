/*
 * Locates the supervision database file in the configured database directory and prepares its
 * connection settings, building the schema through SupervisionDatabase when the file is absent.
 */
using ILibraries.Parameters;
using System.Data.SQLite;
using System.IO;

namespace DalFacade.Library
{
    public class DalSupervisionLoader : Interfaces.IDalSupervisionLoader
    {
        public FileInfo FileInfo { get; private set; }
        public SQLiteConnectionStringBuilder ConnectionStringBuilder { get; private set; }
        
        /// <summary>
        /// Must run before FileInfo or ConnectionStringBuilder are read; both stay null until then,
        /// and each call replaces them.
        /// </summary>
        public void Load(DatabaseParameter parameter)
        {
            FileInfo = new FileInfo(Path.Combine(parameter.DbPath.FullName, "Supervision.db"));
            ConnectionStringBuilder = Helper.InitialConfiguration.GetDefaultDatabaseConfiguration(FileInfo);
            // A new machine has no database yet: build an empty, valid one.
            if (!FileInfo.Exists)
            {
                using var database = new SupervisionDatabase.SupervisionDatabase(ConnectionStringBuilder);
                database.BuildDatabase();
            }
        }
        public void Dispose()
        {
            
        }
        
    }
}
