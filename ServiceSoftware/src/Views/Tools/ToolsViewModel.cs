/*
 * Exposes instrument maintenance tools to a WPF view as commands and bound properties, all driven
 * by an ICommunicationService. The constructor seeds local state from the service's current
 * connection status and then subscribes to its connection, mode, state, shutdown and serial-number
 * events. Each handler refreshes the cached fields and bindable properties, then re-evaluates
 * CanExecute on the commands whose predicates read them. Most commands forward straight to the
 * service. Clean-data is the exception and runs a fixed sequence: check administrator rights,
 * disable a manufacturing parameter, stop the controller and wait for the disconnect, then delete
 * logs, images, temporary data, extra parameter files, tools, shortcuts and the license file.
 * Dispose detaches the handlers that the constructor attached.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Media;
using CommonDataEnumTypes;
using CommonData.Managers.EnvironmentHelpers;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;

namespace ServiceSoftware.Views.Tools
{
    /// <summary>
    /// Holds cached connection, mode and state values that the CanExecute predicates read. These
    /// values are only updated from the service's events, so the commands' enabled state is as
    /// current as the last event received.
    /// </summary>
    internal class ToolsViewModel : NotifierBase, IDisposable
    {
        private readonly ICommunicationService _communicationService;
        /// <summary>
        /// Root of the controller installation under Program Files. The uninstaller and the tool
        /// folders removed by clean-data are resolved against this path.
        /// </summary>
        private readonly string _qx700ControllerFolder;

        private bool _isMainServiceActive;
        /// <summary>
        /// Both values are reset to NotStarted and Unknown on disconnect, so state-dependent
        /// commands turn off while the service is unreachable.
        /// </summary>
        private InstrumentState _instrumentState;
        private InstrumentMode _instrumentMode;
        private Color _shutdownColor;
        private string _shutdownContent;
        private string _serialNumber;
        /// <summary>
        /// Bound to the view and passed unchanged to PrepareShutdown when that command runs.
        /// </summary>
        private bool _openDoor;

        #region Constructor

        public ToolsViewModel(ICommunicationService communicationService)
        {
            _communicationService = communicationService;
            _qx700ControllerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "PriviNor", "QX700InstrumentController");

            SwitchInstrumentModeCommand = new DelegateCommandLight(ExecuteSwitchInstrumentMode, CanExecuteSwitchInstrumentMode);
            StopAllCommand = new DelegateCommandLight(ExecuteStopAll, CanExecuteStopAll);
            PrepareShutdownCommand = new DelegateCommandLight(ExecutePrepareShutdownCommand, CanExecutePrepareShutdown);
            SetSerialNumberCommand = new DelegateCommandLight(ExecuteSetSerialNumber, CanExecuteSetSerialNumber);
            // No CanExecute predicate is given, so this command stays enabled even when
            // disconnected; in that case its execute method starts the service instead of
            // restarting it.
            RestartControllerCommand = new DelegateCommandLight(ExecuteRestartQX700Controller);
            StopControllerCommand = new DelegateCommandLight(ExecuteStopQX700Controller, CanExecuteStopController);
            DisableThermocycler = new DelegateCommandLight<string>(ExecuteDisableThermocycler, CanExecuteDisableThermocycler);
            // No predicate is given here either, so clean-data is always enabled and does its own
            // administrator and connection checks.
            CleanDataCommand = new DelegateCommandLight(ExecuteCleanData);

            // Runs after all commands exist, because the handler raises CanExecuteChanged on each
            // of them. Running it before subscribing gives the view correct values even if no
            // event ever arrives.
            OnConnectionChanged(_communicationService.IsMainServiceActive());

            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.InstrumentModeChanged += OnInstrumentModeChanged;
            _communicationService.InstrumentStateChanged += OnInstrumentStateChanged;
            _communicationService.ShutdownStateChanged += OnShutdownStateChanged;
            _communicationService.SerialNumberChanged += OnSerialNumberChanged;
        }

        #endregion

        #region Commands
        
        public IDelegateCommandLight SwitchInstrumentModeCommand { get; }

        public IDelegateCommandLight StopAllCommand { get; }

        public IDelegateCommandLight RestartControllerCommand { get; }

        public IDelegateCommandLight StopControllerCommand { get; }

        public IDelegateCommandLight PrepareShutdownCommand { get; }

        public IDelegateCommandLight SetSerialNumberCommand { get; }

        public IDelegateCommandLight DisableThermocycler { get; }

        public IDelegateCommandLight CleanDataCommand { get; }

        #endregion

        #region Properties

        public bool IsMainServiceActive
        {
            get => _isMainServiceActive;
            set
            {
                // Returns early on an equal value so bindings are notified only on a real change;
                // the other property setters below follow the same pattern.
                if (_isMainServiceActive == value)
                    return;

                _isMainServiceActive = value;
                Notify();
            }
        }

        public Color ShutdownColor
        {
            get => _shutdownColor;
            set
            {
                if (_shutdownColor == value)
                    return;

                _shutdownColor = value;
                Notify();
            }
        }

        public string ShutdownContent
        {
            get => _shutdownContent;
            set
            {
                if (_shutdownContent == value)
                    return;

                _shutdownContent = value;
                Notify();
            }
        }

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (_serialNumber == value)
                    return;

                _serialNumber = value;
                Notify();
            }
        }

        public bool OpenDoor
        {
            get => _openDoor;
            set
            {
                if (_openDoor == value)
                    return;

                _openDoor = value;
                Notify();
            }
        }

        #endregion

        public void UpdateSerialNumber()
        {
            // Queries the service only while connected; otherwise it shows "?" without touching
            // the service.
            SerialNumber = _isMainServiceActive ? _communicationService.GetSerialNumber() : "?";
        }

        #region Events / Handlers

        private void OnInstrumentStateChanged(InstrumentPoco instrumentPoco)
        {
            // Only StopAll and PrepareShutdown are refreshed because they are the only predicates
            // that read the instrument state.
            _instrumentState = instrumentPoco.InstrumentState;

            StopAllCommand.RaiseCanExecuteChanged();
            PrepareShutdownCommand.RaiseCanExecuteChanged();
        }

        private void OnConnectionChanged(bool connected)
        {
            // When disconnected, no service getters are read; fixed fallback values are used
            // instead.
            _instrumentState = connected ? _communicationService.InstrumentState : InstrumentState.NotStarted;
            _instrumentMode = connected ? _communicationService.InstrumentMode : InstrumentMode.Unknown;
            // Must be set before UpdateSerialNumber, which reads the field to decide whether to
            // query the service.
            IsMainServiceActive = connected;

            UpdateSerialNumber();

            RestartControllerCommand.RaiseCanExecuteChanged();
            StopControllerCommand.RaiseCanExecuteChanged();
            SwitchInstrumentModeCommand.RaiseCanExecuteChanged();
            StopAllCommand.RaiseCanExecuteChanged();
            SetSerialNumberCommand.RaiseCanExecuteChanged();
            DisableThermocycler.RaiseCanExecuteChanged();

            // Builds a poco carrying only the shutdown state so the shutdown display can be
            // refreshed through the same handler the service event uses.
            var poco = new InstrumentPoco
            {
                ShutdownState = connected ? _communicationService.ShutdownState : ShutdownState.Unknown
            };

            OnShutdownStateChanged(poco);
        }

        private void OnInstrumentModeChanged(InstrumentPoco instrumentPoco)
        {
            // A null payload is ignored, leaving the cached mode unchanged.
            if (instrumentPoco == null)
            {
                return;
            }

            _instrumentMode = instrumentPoco.InstrumentMode;

            // StopAll is re-evaluated only on entering Service mode, which turns it off because
            // CanExecuteStopAll requires User mode.
            if (_instrumentMode == InstrumentMode.Service)
            {
                StopAllCommand.RaiseCanExecuteChanged();
            }

            DisableThermocycler.RaiseCanExecuteChanged();
        }

        private void OnShutdownStateChanged(InstrumentPoco instrumentPoco)
        {
            // Only NotAuthorized shows "Prepare for shutdown"; every other state, Unknown
            // included, shows "Ready to shutdown".
            ShutdownContent =
                instrumentPoco.ShutdownState == ShutdownState.NotAuthorized ? "Prepare for shutdown" : "Ready to shutdown";
            // Unknown maps to gray, Authorized to green, and any other value to red. For example,
            // a disconnect yields Unknown, giving gray with "Ready to shutdown".
            ShutdownColor = instrumentPoco.ShutdownState == ShutdownState.Unknown
                ? Colors.Gray
                : instrumentPoco.ShutdownState == ShutdownState.Authorized
                    ? Colors.Green
                    : Colors.Red;

            PrepareShutdownCommand.RaiseCanExecuteChanged();
        }

        private void OnSerialNumberChanged(InstrumentPoco instrumentPoco)
        {
            SerialNumber = instrumentPoco.SerialNumber;
        }

        #endregion

        #region CanExecute

        private bool CanExecuteSwitchInstrumentMode()
        {
            return _isMainServiceActive;
        }

        private bool CanExecuteStopAll()
        {
            // Enabled only for a connected instrument in User mode and Ready state. Connected,
            // User and Stopping gives false.
            return _isMainServiceActive && _instrumentMode == InstrumentMode.User &&
                   _instrumentState == InstrumentState.Ready;
        }

        private bool CanExecuteRestartController()
        {
            return _isMainServiceActive;
        }

        private bool CanExecuteStopController()
        {
            return _isMainServiceActive;
        }

        private bool CanExecutePrepareShutdown()
        {
            // Unlike StopAll, this predicate ignores the mode: Ready or Stopping in either mode is
            // enough.
            return _isMainServiceActive &&
                   (_instrumentState == InstrumentState.Ready || _instrumentState == InstrumentState.Stopping);
        }

        private bool CanExecuteSetSerialNumber()
        {
            return _isMainServiceActive;
        }

        private void ExecuteRestartQX700Controller()
        {
            // While connected the restart request goes through the service; otherwise the Windows
            // service is started locally.
            if (_isMainServiceActive)
            {
                _communicationService.RestartQX700Controller();
                return;
            }

            ExecuteStartController();
        }

        private void ExecuteStopQX700Controller()
        {
            _communicationService.StopQX700Controller();
        }

        private void ExecuteStartController()
        {
            // Runs "net start" through cmd with a hidden window and redirected output.
            var command = $"/C \"net start QX700_InstrumentController\"";

            var startInfo = new ProcessStartInfo("cmd.exe")
            {
                Arguments = command
            };

            var process = new Process();
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            process.StartInfo = startInfo;
            process.Start();
            // WaitForExit takes milliseconds here. ReadToEnd then blocks until the process closes
            // its output, so the console write sees the full text.
            process.WaitForExit(10);
            Console.WriteLine(process.StandardOutput.ReadToEnd());
        }

        private void ExecuteSwitchInstrumentMode()
        {
            // Confirmation is asked only when the dialog's warning applies, that is in User mode
            // with a Ready instrument; in any other combination the switch is sent at once.
            if (_instrumentMode == InstrumentMode.User && _instrumentState == InstrumentState.Ready)
            {
                var result = new CustomMessageBox("Switch mode",
                        "As switching to \"Service Mode\" cause a \"Stop all\", do you want to continue?", string.Empty,
                        MessageButtons.YesNo, MessageType.Confirmation)
                    .ShowDialog();

                // Only an explicit true proceeds; false or null leaves the mode unchanged.
                if (result is true)
                {
                    _communicationService.SwitchInstrumentMode();
                }
            }
            else
            {
                _communicationService.SwitchInstrumentMode();
            }
        }

        private void ExecuteStopAll()
        {
            _communicationService.StopAll();
        }

        private void ExecutePrepareShutdownCommand()
        {
            _communicationService.PrepareShutdown(_openDoor);
        }

        private void ExecuteSetSerialNumber()
        {
            // The poco carries only the serial number typed into the bound property.
            var poco = new InstrumentPoco
            {
                SerialNumber = SerialNumber
            };

            try
            {
                // The success dialog appears only if SetSerialNumber returns without throwing.
                _communicationService.SetSerialNumber(poco);
                new CustomMessageBox("Information", "The serial number of the instrument has been successfully updated.", string.Empty,
                    MessageButtons.Ok, MessageType.Information).ShowDialog();
            }
            finally
            {
                // Runs even when the set throws, so the bound value is replaced by what the
                // service reports and the exception still propagates.
                SerialNumber = _communicationService.GetSerialNumber();
            }
        }

        private void ExecuteDisableThermocycler(string thermo)
        {
            ThermoID? disabledThermocyclerRack = null;

            // A string that is not a ThermoID leaves the rack null, and that null is what gets
            // sent to the service.
            if (Enum.TryParse(typeof(ThermoID), thermo, out var rack))
            {
                disabledThermocyclerRack = (ThermoID)rack;
            }

            var poco = new InstrumentPoco
            {
                DisabledThermocyclerInDB = disabledThermocyclerRack
            };

            _communicationService.SetDisabledThermocycler(poco);

            // The disabled rack has just changed, so the per-rack enabled state must be
            // recomputed.
            DisableThermocycler.RaiseCanExecuteChanged();
        }

        private bool CanExecuteDisableThermocycler(string thermo)
        {
            if (!_isMainServiceActive)
            {
                return false;
            }

            // Reads the service's live mode, not the cached field.
            if (_communicationService.InstrumentMode != InstrumentMode.Service)
            {
                return false;
            }

            var currentDisabledThermocycler = _communicationService.GetDisabledThermocycler().DisabledThermocyclerInDB;
            // The parse result is ignored; on failure thermocyclerId stays null and is compared as
            // null below.
            Enum.TryParse(typeof(ThermoID), thermo, out var thermocyclerId);

            // Enabled only when the requested rack differs from the one currently disabled. If
            // rack A is disabled, parameter "A" gives false and any other rack gives true.
            return currentDisabledThermocycler != (ThermoID?)thermocyclerId;
        }

        private static bool IsRunningAsAdmin()
        {
            // Checks the current process token for the built-in Administrators role.
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private bool WaitForControllerStopped()
        {
            // Polls once per second for at most 10 seconds, so there are up to 10 sleeps. The flag
            // is expected to be cleared by OnConnectionChanged while this loop sleeps.
            var totalWaitTime = 0;
            var sleepTime = 1000;
            var waitTimeOut = 10000;

            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            while (_isMainServiceActive && totalWaitTime < waitTimeOut)
            {
                Thread.Sleep(sleepTime);
                totalWaitTime += sleepTime;
            }

            // True only if the disconnect was observed before the timeout.
            return !_isMainServiceActive;
        }

        private void ExecuteCleanData()
        {
            try
            {
                // Returns before any change is made when administrator rights are missing.
                if (!IsRunningAsAdmin())
                {
                    new CustomMessageBox("Information", "You need administrator privileges to perform this task.\nPlease restart Service Software as administrator", string.Empty,
                        MessageButtons.Ok, MessageType.Information).ShowDialog();
                    return;
                }

                // Sent while the controller is still connected, before it is stopped below.
                _communicationService.SetManufacturingParameter(new StringPoco { myString = "Manufacturing.Enabled" }, new StringPoco { myString = "false" });

                // When already disconnected, no stop is requested and no wait happens.
                if (_isMainServiceActive)
                {
                    _communicationService.StopQX700Controller();

                    if (!WaitForControllerStopped())
                    {
                        // Throwing here jumps to the catch below, so no file is deleted if the
                        // controller keeps running.
                        throw new Exception("Error during stopping controller");
                    }
                }

                // Steps run in this order, and an exception from any step skips all later ones.
                // Only the log removal and the uninstall swallow their own errors.
                RemoveLogsFolders();

                RemoveImagesFolders();

                RemoveTempDataFilesAndFolders();

                RemoveOldParameterFiles();

                RestoreSupervisionFile();

                RemoveManufacturingAndRDTools();

                RemoveLicenseFile();

                new CustomMessageBox("Information", "Cleaning data successful", string.Empty,
                        MessageButtons.Ok, MessageType.Information)
                    .ShowDialog();
            }
            catch (Exception exception)
            {
                new CustomMessageBox("Error", $"Cleaning data error\n{exception.Message}", string.Empty,
                        MessageButtons.Ok, MessageType.Information)
                    .ShowDialog();
            }
        }

        private void UninstallTools()
        {
            // The uninstaller is looked up in the controller folder; if it is absent, the method
            // does nothing.
            var uninstallerExePath = Path.Combine(_qx700ControllerFolder, "unins000.exe");

            if (!File.Exists(uninstallerExePath))
            {
                return;
            }

            var uninstallArguments = $"/VERYSILENT"; // Fully silent uninstall with no dialog no progress box.

            using var process = new Process();
            var startInfo = new ProcessStartInfo(uninstallerExePath, uninstallArguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };

            process.StartInfo = startInfo;
            process.Start();

            // Waits up to 5 seconds and does not check whether the uninstaller finished or how it
            // exited.
            process.WaitForExit(5 * 1000);
        }

        private static bool IsSoftwareRunning(string softwareName)
        {
            // Matches process names without the .exe extension, as GetProcessesByName requires.
            return Process.GetProcessesByName(softwareName).Length > 0;
        }

        private static void StopSoftware(string softwareName)
        {
            var processes = Process.GetProcessesByName(softwareName);

            foreach (var process in processes)
            {
                // Asks each instance to close its main window, then kills it if it has not exited
                // within 5 seconds.
                process.CloseMainWindow();
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                }
            }
        }

        private void RemoveManufacturingAndRDTools()
        {
            try
            {
                // Uninstall failures are discarded so the remaining tool, folder and shortcut
                // removal still runs.
                UninstallTools();
            }
            catch (Exception)
            {
                // Ignored
            }

            RemoveSimulationTool();

            RemoveTestMainSoftwareTool();

            RemoveDesktopShortcuts();
        }

        private void RemoveTestMainSoftwareTool()
        {
            RemoveSpecificSoftware("TestMainSoftware", "TestMainSoftware");

            // Also removes the shared output folder, whether or not the tool was installed.
            DeleteFolder(EnvironmentManager.PublicFolderOutputFiles.FullName);
        }

        private void RemoveSimulationTool()
        {
            RemoveSpecificSoftware("SimulationTool", "SimulationTool");

            DeleteFolder(EnvironmentManager.QX700InstrumentControllerXmlFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName);
        }

        private static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                // Deletes recursively; a missing folder is a no-op rather than an error.
                Directory.Delete(folder, true);
            }
        }

        private void RemoveSpecificSoftware(string softwareName, string softwareFolderName)
        {
            // Stop software if running
            if (IsSoftwareRunning(softwareName))
            {
                StopSoftware(softwareName);

                // Wait for file handle release
                Thread.Sleep(2000);
            }

            // Remove software
            if (!string.IsNullOrEmpty(softwareFolderName))
            {
                DeleteFolder(Path.Combine(_qx700ControllerFolder, softwareFolderName));
            }
        }

        private void RemoveDesktopShortcuts()
        {
            var publicDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            // Only these exact file names on the all-users desktop are removed; missing ones are
            // skipped.
            var shortcuts = new[]
            {
                "Service Software.lnk",
                "Log Explorer.lnk",
                "Parameters Tool.lnk",
                "Simulation Tool.lnk",
                "Test Main Software.lnk",
                "Swagger.url",
                "Shutdown Computer.lnk",
                "Restart Computer.lnk",
                "Open Taskbar.lnk",
                "File Explorer.lnk"
            };

            foreach (var shortcutFile in shortcuts)
            {
                var filePath = Path.Combine(publicDesktopPath, shortcutFile);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        private static void RestoreSupervisionFile()
        {
            // Only backup file to restore
            var backupSupervisionFile = Path.Combine(EnvironmentManager.QX700InstrumentControllerSupervisionFolder.FullName, "Supervision.backup");
            const string backupExtension = ".db";

            // Deletes every .db file in the supervision folder, matching the extension
            // case-insensitively, before restoring from the backup. Enumerating a missing folder
            // throws, which the caller reports as a clean-data error.
            foreach (var file in Directory
                         .EnumerateFiles(EnvironmentManager.QX700InstrumentControllerSupervisionFolder.FullName)
                         .Where(file => Path.GetExtension(file).Equals(backupExtension, StringComparison.OrdinalIgnoreCase)))
            {
                File.Delete(file);
            }

            // Check if the file exists, then restore it
            if (File.Exists(backupSupervisionFile))
            {
                // Swaps the extension, so "Supervision.backup" becomes "Supervision.db". Without a
                // backup, the folder is left with no .db file.
                var newFileName = Path.GetFileNameWithoutExtension(backupSupervisionFile) + backupExtension;
                var destinationPath = Path.Combine(EnvironmentManager.QX700InstrumentControllerSupervisionFolder.FullName, newFileName);

                // Overwrite is allowed, though the earlier deletion already removed any file with
                // that name.
                File.Copy(backupSupervisionFile, destinationPath, true);
            }
        }

        private static void RemoveLicenseFile()
        {
            if (File.Exists(EnvironmentManager.QX700InstrumentControllerLicenseFile.FullName))
            {
                File.Delete(EnvironmentManager.QX700InstrumentControllerLicenseFile.FullName);
            }
        }

        private static void RemoveTempDataFilesAndFolders()
        {
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerAdjustmentFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerCurvesFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerDebugFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerSwaggerFolder.FullName);

            // Autologon.txt sits in the service folder, not in one of the folders deleted above,
            // so it is removed separately.
            var autoLogonFile = Path.Combine(EnvironmentManager.QX700InstrumentControllerServiceFolder.FullName,
                "Autologon.txt");

            if (File.Exists(autoLogonFile))
            {
                File.Delete(autoLogonFile);
            }
        }

        private static void RemoveOldParameterFiles()
        {
            const string parametersFilename = "Parameters.json";

            // Keeps only a file named exactly "Parameters.json", compared case-sensitively.
            // Subfolders are not enumerated, so their contents remain.
            foreach (var file in Directory.EnumerateFiles(EnvironmentManager.QX700InstrumentControllerParameterFolder.FullName)
                .Where(file => Path.GetFileName(file) != parametersFilename))
            {
                File.Delete(file);
            }
        }

        private static void RemoveLogsFolders()
        {
            try
            {
                // Both deletions share one try, so a failure on the first skips the second. The
                // error is traced and not rethrown, so cleaning continues.
                DeleteFolder(EnvironmentManager.QX700InstrumentControllerLogsFolder.FullName);
                DeleteFolder(EnvironmentManager.QX700InstrumentControllerLogExplorerDatFolder.FullName);
            }
            catch (Exception)
            {
                Trace.TraceWarning("Error during deleting logs folders");
            }
        }

        private static void RemoveImagesFolders()
        {
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerImagesFocusFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerImagesScanFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerImagesStandardFolder.FullName);
            DeleteFolder(EnvironmentManager.QX700InstrumentControllerFailedImagesFolder.FullName);
        }

        /// <summary>
        /// Mirrors the connection check used by the other predicates.
        /// </summary>
        private bool CanExecuteCleanData()
        {
            return _isMainServiceActive;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Removes exactly the five handlers added in the constructor. Without this, the
            // service keeps a reference to the view model and keeps invoking its handlers.
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.InstrumentModeChanged -= OnInstrumentModeChanged;
            _communicationService.InstrumentStateChanged -= OnInstrumentStateChanged;
            _communicationService.ShutdownStateChanged -= OnShutdownStateChanged;
            _communicationService.SerialNumberChanged -= OnSerialNumberChanged;
        }

        #endregion
    }
}
