/*
 * Finds the robotic state database, a file named Robotic.db under the parameter's DbPath, and
 * builds its connection string. Load must run before any robotic facade reads or writes, since the
 * facade opens its connection from ConnectionStringBuilder.
 */
using CommonData.Managers.EnvironmentHelpers;
using DalFacade.Library.Helper;
using DalFacade.Library.Interfaces;
using ILibraries.Parameters;
using System.Data.SQLite;
using System.IO;

namespace DalFacade.Library
{
    public class DalRoboticLoader : IDalRoboticLoader
    {
        #region Properties

        public FileInfo FileInfo { get; private set; }

        public SQLiteConnectionStringBuilder ConnectionStringBuilder { get; private set; }

        #endregion Properties

        #region Public Methods

        public void Load(DatabaseParameter parameter)
        {
            FileInfo = new FileInfo(Path.Combine(parameter.DbPath.FullName, "Robotic.db"));
            ConnectionStringBuilder = InitialConfiguration.GetDefaultDatabaseConfiguration(FileInfo);
        }

        #endregion Public Methods

        #region Destructor

        public void Dispose()
        {
        }

        #endregion Destructor
    }
}
