/*
 * Supplies each library with its load-time parameters during MainBootStrapper.LoadLibraries, which
 * runs after every library has registered with the container. Robotic and Supervision get a
 * DatabaseParameter for their own folder, Logger gets a LogParameter for the logs folder, and
 * Parameters gets a ParametersParameter for Parameters.json; any other name falls to the
 * parameterless Load.
 */
using System.IO;
using CommonData;
using CommonData.Managers.EnvironmentHelpers;
using ILibraries;
using ILibraries.Parameters;
using GalvoTro.Injection.Containers;

namespace Controller.Modules
{
    /// <summary>
    /// Class MainLoader
    /// </summary>
    public class MainLoader : IMainLoader
    {
        /// <summary>
        /// Loads an implementation for the specified TService type and associates with a key.
        /// </summary>
        /// <param name="container">IInjectionContainer implementation</param>
        /// <param name="library">Library</param>
        public void Load(IInjectionContainer container, ILibrary library)
        {
            // Switching on the library name ties each parameter to exactly one library, so a new
            // library that needs settings needs its own case here.
            switch (library.Name)
            {
                case CommonDataEnumTypes.LibraryName.Robotic:
                    var roboticParameter = new DatabaseParameter(EnvironmentManager.QX700InstrumentControllerRoboticFolderCreateIfNotExist());
                    library.Load(container, roboticParameter);
                    break;
                case CommonDataEnumTypes.LibraryName.Supervision:
                    var supervisionParameter = new DatabaseParameter(EnvironmentManager.QX700InstrumentControllerSupervisionFolderCreateIfNotExist());
                    library.Load(container, supervisionParameter);
                    break;
                case CommonDataEnumTypes.LibraryName.Logger:
                    // Add Logger Parameters
                    var logParameter = new LogParameter(EnvironmentManager.QX700InstrumentControllerLogsFolderCreateIfNotExist());
                    library.Load(container, logParameter);
                    break;
                case CommonDataEnumTypes.LibraryName.Parameters:
                    // Add Parameters Parameters
                    var fileInfo = new FileInfo(Path.Combine(EnvironmentManager.QX700InstrumentControllerParameterFolderCreateIfNotExist().FullName, "Parameters.json"));
                    var parametersParameter = new ParametersParameter(fileInfo);
                    library.Load(container, parametersParameter);
                    break;
                // Any name without a case, including ones added later, loads with no parameters.
                default:
                    library.Load(container);
                    break;
            }
        }
    }
}
