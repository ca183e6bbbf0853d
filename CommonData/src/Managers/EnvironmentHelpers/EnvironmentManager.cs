/*
 * Catalogue of the folders the instrument software uses, built from the CommonApplicationData,
 * Program Files and public profile folders, plus helpers that create a folder on demand and return
 * it. The static fields and auto-properties are set once, in textual order, when the type is first
 * used, so a path built from another must be declared after it. Paths built from PublicFolder or
 * the current directory therefore reflect the machine state at that moment. Each CreateIfNotExist
 * method calls the CreateIfNotExist extension on the shared DirectoryInfo and returns that same
 * instance. A few checks read the environment: the administrator role and the presence of the
 * Debug and Swagger marker folders.
 */
using CommonData.EnumTypes;
using GalvoTro.CoreComponents.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;

namespace CommonData.Managers.EnvironmentHelpers
{
    public static class EnvironmentManager
    {
        /// <summary>
        /// Root of the per-machine data tree. Most later paths are built from its FullName, so it
        /// has to stay declared first; otherwise those initialisers would read null.
        /// </summary>
        public static readonly DirectoryInfo MainProgramData = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PriviNor", "QX700InstrumentController"));

        /// <summary>
        /// Install folder under Program Files; only the Dat folder is derived from it, while
        /// parameters, images and the other data live under MainProgramData.
        /// </summary>
        public static DirectoryInfo QX700InstrumentControllerFolder { get; } = new(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PriviNor", "QX700InstrumentController"));
        public static DirectoryInfo QX700InstrumentControllerDatFolder { get; } = new(Path.Combine(QX700InstrumentControllerFolder.FullName, "Dat"));
        public static DirectoryInfo QX700InstrumentControllerParameterFolder { get; } = new(Path.Combine(MainProgramData.FullName, "Parameters"));
        public static DirectoryInfo QX700InstrumentControllerXmlFolder { get; } = new(Path.Combine(MainProgramData.FullName, "XML"));
        public static DirectoryInfo QX700InstrumentControllerSimulationFolder { get; } = new(Path.Combine(MainProgramData.FullName, "Simulation"));
        public static DirectoryInfo QX700InstrumentControllerFirmwareFolder { get; } = new(Path.Combine(MainProgramData.FullName, "Firmware"));
        public static DirectoryInfo QX700InstrumentControllerServiceFolder { get; } = new(Path.Combine(MainProgramData.FullName, "ServiceSoftware"));
        /// <summary>
        /// Log-type folders are rooted at PublicFolder rather than MainProgramData. PublicFolder is
        /// evaluated anew for each of these initialisers.
        /// </summary>
        public static DirectoryInfo QX700InstrumentControllerLogExplorerDatFolder { get; } = new(Path.Combine(PublicFolder, "PriviNor", "QX700InstrumentController", "LogExplorer"));

        public static DirectoryInfo QX700InstrumentControllerLicenseFile { get; } = new(Path.Combine(MainProgramData.FullName, "License", "License.qx700"));
        /// <summary>
        /// The logs folders that follow use the same pattern, one per program name, side by side
        /// under the public folder.
        /// </summary>
        public static readonly DirectoryInfo QX700InstrumentControllerLogsFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700InstrumentController", "logs"));
        public static readonly DirectoryInfo QX700AnalysisPremiumLogsFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700AnalysisPremium", "logs"));
        public static readonly DirectoryInfo QX700SystemControlPremiumLogsFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700SystemControlPremium", "logs"));
        public static readonly DirectoryInfo QX700SystemControlServerPremiumLogsFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700SystemControlServerPremium", "logs"));
        public static readonly DirectoryInfo QX700SystemControlServerLogsFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700SystemControlServer", "logs"));
        public static readonly DirectoryInfo QX700SystemControlLogsFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700SystemControl", "logs"));

        /// <summary>
        /// Debug and Swagger are marker folders: DebugModeUsed and SwaggerAllowed only test whether
        /// they exist and never read their contents.
        /// </summary>
        public static readonly DirectoryInfo QX700InstrumentControllerDebugFolder = new(Path.Combine(MainProgramData.FullName, "Debug"));

        public static readonly DirectoryInfo QX700InstrumentControllerSwaggerFolder = new(Path.Combine(MainProgramData.FullName, "Swagger"));
        public static readonly DirectoryInfo QX700InstrumentControllerCurvesFolder = new(Path.Combine(PublicFolder, "PriviNor", "QX700InstrumentController", "logs", "Curves"));
        public static readonly DirectoryInfo QX700InstrumentControllerRoboticFolder = new(Path.Combine(MainProgramData.FullName, "Robotic"));
        public static readonly DirectoryInfo QX700InstrumentControllerSupervisionFolder = new(Path.Combine(MainProgramData.FullName, "Supervision"));
        public static readonly DirectoryInfo QX700InstrumentControllerImagesFolder = new(Path.Combine(MainProgramData.FullName, "Images"));
        /// <summary>
        /// Built from the Images folder declared just above, which is already set when this
        /// initialiser runs.
        /// </summary>
        public static readonly DirectoryInfo QX700InstrumentControllerImagesFocusFolder = new(Path.Combine(QX700InstrumentControllerImagesFolder.FullName, "Focus"));
        public static readonly DirectoryInfo QX700InstrumentControllerImagesFlatFieldFolder = new(Path.Combine(QX700InstrumentControllerImagesFolder.FullName, "FlatField"));
        public static DirectoryInfo QX700InstrumentControllerImagesScanFolder { get; } = new(Path.Combine(QX700InstrumentControllerImagesFolder.FullName, "Scan"));
        public static DirectoryInfo QX700InstrumentControllerImagesStandardFolder { get; } = new(Path.Combine(QX700InstrumentControllerImagesFolder.FullName, "Standard"));
        public static DirectoryInfo QX700InstrumentControllerFailedImagesFolder { get; } = new(Path.Combine(QX700InstrumentControllerImagesFolder.FullName, "Failed"));
        public static DirectoryInfo QX700InstrumentControllerDarkenedImagesFolder { get; } = new(Path.Combine(QX700InstrumentControllerImagesFolder.FullName, "Darkened"));
        public static DirectoryInfo QX700InstrumentControllerAdjustmentFolder { get; } = new(Path.Combine(MainProgramData.FullName, "Adjustment"));
        public static DirectoryInfo QX700InstrumentControllerThermocyclingLogsFolder { get; } = new(Path.Combine(PublicFolder, "PriviNor", "QX700InstrumentController", "logs", "ThermocyclingLogs"));
        /// <summary>
        /// Creates the thermocycling logs folder first, then joins it with the escaped name; for
        /// example, "run 1/A" becomes "run%201%2FA", so spaces and separators cannot split the name
        /// into subfolders. The result has no extension.
        /// </summary>
        public static string GetThermocyclingLogFileNameWithoutExtension(string filename)
        {
            return Path.Combine(QX700InstrumentControllerThermocyclingLogsFolderCreateIfNotExist().FullName, Uri.EscapeDataString(filename));
        }
        public static string GetThermocyclingLogFileName(string filename)
        {
            // The extension is added after escaping, so its dot is kept as is.
            return GetThermocyclingLogFileNameWithoutExtension(filename) + ".log";
        }
        /// <summary>
        /// This is the parent of CommonDocuments, usually the Public profile folder. Parent is null
        /// only when CommonDocuments is a drive root, and then this throws. Where the system has no
        /// CommonDocuments (Linux), the public folder is the CommonApplicationData folder.
        /// </summary>
        public static string PublicFolder
        {
            get
            {
                // Recomputed on every access. On Windows CommonDocuments is usually
                // C:\Users\Public\Documents, so the result is C:\Users\Public.
                var commonDocuments = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                var documentFolder = new DirectoryInfo(commonDocuments.Length > 0 ? commonDocuments : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Documents"));
                return documentFolder.Parent.FullName;
            }
        }

        /// <summary>
        /// Test output goes directly under the public folder, outside the subtree used by the log
        /// folders above.
        /// </summary>
        public static readonly DirectoryInfo PublicFolderOutputFiles = new(Path.Combine(PublicFolder, "QX700TestGUI"));
        public static DirectoryInfo OutputTestImagesFolder { get; } = new(Path.Combine(PublicFolderOutputFiles.FullName, "Images"));
        public static DirectoryInfo OutputTestThermoLogsFolder { get; } = new(Path.Combine(PublicFolderOutputFiles.FullName, "Thermocycling Logs"));

        /// <summary>
        /// Keeps the current directory's segments up to and including the first one named "dev" in
        /// any case, then appends Setup; for example, C:\src\Dev\App\bin gives C:\src\Dev\Setup\.
        /// </summary>
        public static DirectoryInfo UnitaryTestSetupFolder
        {
            get
            {
                var stringbuilderPath = new System.Text.StringBuilder();
                // The split uses backslashes only, and with no "dev" segment the whole current
                // directory is kept, so C:\src\App\bin gives C:\src\App\bin\Setup\.
                foreach (string? foldername in Environment.CurrentDirectory.Split(@"\"))
                {
                    stringbuilderPath.Append($@"{foldername}\");
                    if (foldername.ToLower().Equals("dev"))
                        break;
                }
                stringbuilderPath.Append($@"Setup\");
                return new DirectoryInfo(stringbuilderPath.ToString());
            }
        }

        /// <summary>
        /// These two are fixed from the current directory at type initialisation, so a later change
        /// of CurrentDirectory moves the UnitaryTestSetupFolder property but not these fields.
        /// </summary>
        public static readonly DirectoryInfo UnitaryTestParametersFolder = new(Path.Combine(UnitaryTestSetupFolder.FullName, "Parameters"));
        public static readonly DirectoryInfo UnitaryTestSimulationFolder = new(Path.Combine(UnitaryTestSetupFolder.FullName, "Simulation"));

        /// <summary>
        /// This ensures and returns the Dat subfolder of the main install folder.
        /// </summary>
        public static DirectoryInfo QX700InstrumentControllerDatFolderCreateIfNotExist()
        {
            // The same shared instance is both created on disk and returned, so callers can chain
            // on it.
            QX700InstrumentControllerDatFolder.CreateIfNotExist();
            return QX700InstrumentControllerDatFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerFolderCreateIfNotExist()
        {
            QX700InstrumentControllerFolder.CreateIfNotExist();
            return QX700InstrumentControllerFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerParameterFolderCreateIfNotExist()
        {
            QX700InstrumentControllerParameterFolder.CreateIfNotExist();
            return QX700InstrumentControllerParameterFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerLogExplorerDatFolderCreateIfNotExist()
        {
            QX700InstrumentControllerLogExplorerDatFolder.CreateIfNotExist();
            return QX700InstrumentControllerLogExplorerDatFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerSimulationFolderCreateIfNotExist()
        {
            QX700InstrumentControllerSimulationFolder.CreateIfNotExist();
            return QX700InstrumentControllerSimulationFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerLogsFolderCreateIfNotExist()
        {
            QX700InstrumentControllerLogsFolder.CreateIfNotExist();
            return QX700InstrumentControllerLogsFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerSupervisionFolderCreateIfNotExist()
        {
            QX700InstrumentControllerSupervisionFolder.CreateIfNotExist();
            return QX700InstrumentControllerSupervisionFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerRoboticFolderCreateIfNotExist()
        {
            QX700InstrumentControllerRoboticFolder.CreateIfNotExist();
            return QX700InstrumentControllerRoboticFolder;

        }

        public static DirectoryInfo QX700InstrumentControllerImagesFocusFolderCreateIfNotExist()
        {
            QX700InstrumentControllerImagesFocusFolder.CreateIfNotExist();
            return QX700InstrumentControllerImagesFocusFolder;

        }

        public static DirectoryInfo QX700InstrumentControllerAdjustmentFolderCreateIfNotExist()
        {
            QX700InstrumentControllerAdjustmentFolder.CreateIfNotExist();
            return QX700InstrumentControllerAdjustmentFolder;
        }

        public static DirectoryInfo QX700InstrumentControllerThermocyclingLogsFolderCreateIfNotExist()
        {
            // GetThermocyclingLogFileNameWithoutExtension calls this, so each log file name
            // request also touches the file system.
            QX700InstrumentControllerThermocyclingLogsFolder.CreateIfNotExist();
            return QX700InstrumentControllerThermocyclingLogsFolder;
        }

        public static bool IsAdministrator()
        {
            // Checks the role of the process token; under User Account Control a process that is
            // not elevated reports false even for an administrator account.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static bool DebugModeUsed()
        {
            // Checked on each call, so creating or deleting the Debug folder takes effect without
            // a restart.
            return Directory.Exists(QX700InstrumentControllerDebugFolder.FullName);
        }

        public static bool SwaggerAllowed()
        {
            // Same existence test for the Swagger marker folder, also checked on each call.
            return Directory.Exists(QX700InstrumentControllerSwaggerFolder.FullName);
        }

        public static DirectoryInfo QX700InstrumentControllerCurvesFolderCreateIfNotExist()
        {
            QX700InstrumentControllerCurvesFolder.CreateIfNotExist();
            return QX700InstrumentControllerCurvesFolder;
        }
    }
}
