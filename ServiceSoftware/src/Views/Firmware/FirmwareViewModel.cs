/*
 * Shows version information for the host computer, the electronic boards and the cameras, and
 * drives firmware downloads to the boards. The constructor builds the computer entries, then one
 * descriptor per ElectronicBoardID name and one per CameraInfosID name. It then applies the
 * current connection state and subscribes to connection, camera info and instrument state events.
 * Board and camera lists are indexed by casting an enum value to int, so those values must run
 * from zero in declaration order. A disconnect blanks the entries, and later events refill them
 * from the service. The converters turn a bool into a brush and "None" into italic text.
 */
using CommonData.EnumTypes;
using System;
using System.Collections.Generic;
using CommunicationPocos;
using CommunicationInterfaces;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ServiceSoftware.Helpers;
using System.Windows;
using Castle.Core.Internal;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.UiWorkerThread;

namespace ServiceSoftware.Views.Firmware
{
    class FirmwareViewModel : NotifierBase, IDisposable
    {
        #region Fields

        private readonly ICommunicationService _communicationService;
        private string _cameraSerialNumber;
        /// <summary>
        /// The board and camera lists are sized to their enums in the constructor, and later code
        /// edits their entries in place by index.
        /// </summary>
        private List<ComputerDescriptor> _infosComputer;
        private List<BoardCameraDescriptor> _infosCamera;
        private List<BoardFirmwareDescriptor> _boardsFirmware;
        /// <summary>
        /// Together with _isMainServiceActived, this flag decides through CanExecuteFirmwareActions
        /// whether both commands are enabled.
        /// </summary>
        private bool _downloadInProgress;
        private bool _isMainServiceActived;

        #endregion Fields

        #region Constructor

        public FirmwareViewModel(ICommunicationService communicationService)
        {
            _communicationService = communicationService;

            //Commands
            RefreshFirmwareProperties = new DelegateCommandLight(ExecuteRefreshFirmwareProperties, CanExecuteFirmwareActions);
            // Both commands must exist before OnConnectionChanged runs below, because setting
            // IsMainServiceActived raises CanExecuteChanged on them.
            DownloadFirmware = new DelegateCommandLight(ExecuteDownloadFirmware, CanExecuteFirmwareActions);

            //Computer informations
            _infosComputer = new List<ComputerDescriptor>
            {
               new ComputerDescriptor {Name = "OS Master",CurrentVersion = BiosAndMasterVersionHelper.GetOSMasterVersion()},
               new ComputerDescriptor {Name = "BIOS",CurrentVersion = BiosAndMasterVersionHelper.GetBiosVersion()}
            };

            // Only the OS Master entry gets the "None" placeholder, which
            // InfosCompVersionDisplayConverter shows in italics. The BIOS value is kept as
            // returned.
            if (_infosComputer[0].CurrentVersion.IsNullOrEmpty())
            {
                _infosComputer[0].CurrentVersion = "None";
            }


            //Boards informations
            _boardsFirmware = new List<BoardFirmwareDescriptor>();
            // Adds one blank descriptor per enum name, in declaration order. The name itself is
            // not used, and BoardName stays empty until RefreshOneFirmwareProperties fills it.
            string[] typeNames = Enum.GetNames(typeof(CommonDataEnumTypes.ElectronicBoardID));
            foreach (string name in typeNames)
            {
                BoardFirmwareDescriptor desc = new BoardFirmwareDescriptor();
                desc.BoardName = String.Empty;
                desc.CurrentFirmwareVersion = String.Empty;
                desc.ExpectedFirmwareVersion = String.Empty;
                desc.FirmwareToUpdate = false;
                desc.FirmwareOutOfDate = false;
                desc.DownloadingInProgress = false;
                _boardsFirmware.Add(desc);
            }

            // Cameras informations
            _infosCamera = new List<BoardCameraDescriptor>();
            // Camera entries start with the enum name as their display name, and
            // ExecuteRefreshCameraProperties later replaces it with the name from the service.
            foreach (string name in Enum.GetNames(typeof(CameraInfosID)))
            {
                var desc = new BoardCameraDescriptor
                {
                    Name = name,
                    CurrentCameraVersion = string.Empty,
                    ExpectedCameraVersion = string.Empty
                };

                _infosCamera.Add(desc);
            }

            // Manage connection
            OnConnectionChanged(_communicationService.IsMainServiceActive());
            // Subscriptions are made only after the initial state is applied, and Dispose removes
            // all three.
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.CameraInfoVersionLoaded += OnCameraInfoVersionLoaded;
            _communicationService.InstrumentStateChanged += OnInstrumentStateChanged;

        }

        #endregion Constructor

        #region NavigableView methods

        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.CameraInfoVersionLoaded -= OnCameraInfoVersionLoaded;
            _communicationService.InstrumentStateChanged -= OnInstrumentStateChanged;
        }
        #endregion NavigableView methods

        #region Properties

        public IDelegateCommandLight RefreshFirmwareProperties { get; private set; }
        public IDelegateCommandLight DownloadFirmware { get; private set; }
        /// <summary>
        /// Notifies only when the serial number actually changes.
        /// </summary>
        public string CameraSerialNumber
        {
            get { return _cameraSerialNumber; }
            set
            {
                if (_cameraSerialNumber == value)
                {
                    return;
                }

                _cameraSerialNumber = value;
                Notify("CameraSerialNumber");
            }
        }
        public List<ComputerDescriptor> InfosComputer
        {
            get { return _infosComputer; }
            set
            {
                if (_infosComputer == value)
                {
                    return;
                }

                _infosComputer = value;
            }
        }
        public List<BoardCameraDescriptor> InfosCamera
        {
            get { return _infosCamera; }
            set
            {
                if (_infosCamera == value)
                {
                    return;
                }

                _infosCamera = value;
            }
        }
        public List<BoardFirmwareDescriptor> BoardsFirmware
        {
            get { return _boardsFirmware; }
            set
            {
                if (_boardsFirmware == value)
                {
                    return;
                }

                _boardsFirmware = value;
            }
        }
        public bool DownloadInProgress
        {
            get { return _downloadInProgress; }
            set
            {
                if (_downloadInProgress == value)
                {
                    return;
                }

                _downloadInProgress = value;

                // Re-evaluating both commands whenever the flag flips keeps them disabled for the
                // whole download run.
                RefreshFirmwareProperties.RaiseCanExecuteChanged();
                DownloadFirmware.RaiseCanExecuteChanged();

                Notify("DownloadInProgress");
            }
        }
        public bool IsMainServiceActived
        {
            get { return _isMainServiceActived; }
            set
            {
                if (_isMainServiceActived == value)
                {
                    return;
                }

                _isMainServiceActived = value;

                // Losing the service disables both commands, and regaining it enables them again
                // when no download is running.
                RefreshFirmwareProperties.RaiseCanExecuteChanged();
                DownloadFirmware.RaiseCanExecuteChanged();

                Notify("IsMainServiceActived");
            }
        }

        #endregion Properties

        #region Command methods (executing/CanExecuting methods)

        private void ExecuteDownloadFirmware()
        {
            // Works in two phases on a background task. First it starts a download on every board
            // flagged FirmwareToUpdate and records the returned command per board. Then it polls
            // those commands until none is still in progress.
            var DownloadCmdList = new Dictionary<CommonDataEnumTypes.ElectronicBoardID, RoboticCmdPoco>();
            RoboticCmdPoco cmdResult = null;

            Task.Run(() =>
            {
                try
                {
                    // Set inside the task and cleared in the finally block, so the commands stay
                    // disabled until the polling ends or an exception escapes.
                    DownloadInProgress = true;
                    foreach (CommonDataEnumTypes.ElectronicBoardID board in Enum.GetValues(typeof(CommonDataEnumTypes.ElectronicBoardID)))
                    {
                        // For each board that need to be updated
                        if (BoardsFirmware[(int)board].FirmwareToUpdate)
                        {
                            try
                            {
                                // Start downloading (async)
                                BoardsFirmware[(int)board].DownloadingInProgress = true;
                                // The descriptor is marked as downloading before the launch, and
                                // the catch below clears that mark if the launch throws.
                                RoboticCmdPoco cmd = _communicationService.LaunchDownloadFirmware(board);
                                DownloadCmdList.Add(board, cmd);
                            }
                            catch (Exception e)
                            {
                                //Error managing
                                BoardsFirmware[(int)board].DownloadingInProgress = false;
                                // A board whose launch throws never enters the wait list. Its
                                // properties are read again, and the error is logged and reported
                                // without stopping the other boards.
                                try { RefreshOneFirmwareProperties(board); }
                                catch (Exception refreshEx) { Trace.TraceError("ExecuteDownloadFirmware - RefreshOneFirmwareProperties: {0}", refreshEx.Message); }
                                string errorMsg = $"Downloading error on board '{BoardsFirmware[(int)board].BoardName}'{Environment.NewLine}{e.Message}";
                                Trace.TraceError("ExecuteDownloadFirmware - LaunchDownloadFirmware: {0}", errorMsg);
                                // The message box is created through the UI thread dispatcher,
                                // because a WPF window cannot be built on this background task.
                                UiThreadDispatcher.DispatchAsync(() =>
                                {
                                    new CustomMessageBox("Error", errorMsg, null, MessageButtons.Ok, MessageType.Error).ShowDialog();
                                }, System.Windows.Threading.DispatcherPriority.Normal); ;

                            }
                        }
                    }

                    // Wait until all commands are executed 
                    int index = 0;
                    // This is a round-robin poll. The index walks the pending commands and, after
                    // the last one, goes back to zero after a 500 ms pause. Example with boards A,
                    // B and C pending: A is still running, so index moves to 1. B has finished and
                    // is removed, so index 1 now points at C. C is running, so index moves to 2,
                    // which equals the remaining count of 2, so the loop sleeps and starts again
                    // at A.
                    while (DownloadCmdList.Count > 0)
                    {
                        if (index >= DownloadCmdList.Count)
                        {
                            index = 0;
                            Task.Delay(500).Wait();
                        }

                        try
                        {
                            cmdResult = _communicationService.CheckRobotCmdStatus(DownloadCmdList.ElementAt(index).Value);
                            // Any status other than CmdInProgress ends tracking for that board,
                            // and only CmdTerminatedSuccesfully counts as success.
                            if (cmdResult.StatusCmd == CommonDataEnumTypes.RoboticStatusCmd.CmdInProgress)
                                index++;
                            else
                            {
                                // Download has failed or finished successfully
                                BoardsFirmware[(int)DownloadCmdList.ElementAt(index).Key].DownloadingInProgress = false;

                                var element = DownloadCmdList.ElementAt(index);
                                // Reading the board again updates its current version, so
                                // FirmwareToUpdate clears when the new version equals the expected
                                // one.
                                RefreshOneFirmwareProperties(element.Key);
                                // Removing the entry without advancing index makes the same
                                // position point at the next pending command.
                                DownloadCmdList.Remove(element.Key);
                                // Manage errors
                                if (cmdResult.StatusCmd != CommonDataEnumTypes.RoboticStatusCmd.CmdTerminatedSuccesfully)
                                {
                                    // BoardName is read after the refresh, so the message uses the
                                    // name the service just reported.
                                    string errorMsg = $"Downloading error on board '{BoardsFirmware[(int)element.Key].BoardName}'{Environment.NewLine}{cmdResult.ErrorMessage}";
                                    Trace.TraceError("ExecuteDownloadFirmware - Terminated with error: {0}", errorMsg);
                                    UiThreadDispatcher.DispatchAsync(() =>
                                    {
                                        new CustomMessageBox("Error", errorMsg, null, MessageButtons.Ok, MessageType.Error).ShowDialog();
                                    }, System.Windows.Threading.DispatcherPriority.Normal);
                                }

                            }
                        }
                        catch (Exception e)
                        {
                            // Manage errors (robotic/communication issues !)
                            BoardsFirmware[(int)DownloadCmdList.ElementAt(index).Key].DownloadingInProgress = false;
                            // A status check that throws drops the board from polling, just as a
                            // finished command would, so one failing board does not keep the loop
                            // alive.
                            var element = DownloadCmdList.ElementAt(index);
                            try { RefreshOneFirmwareProperties(element.Key); }
                            catch (Exception refreshEx) { Trace.TraceError("ExecuteDownloadFirmware - RefreshOneFirmwareProperties: {0}", refreshEx.Message); }
                            DownloadCmdList.Remove(element.Key);
                            string errorMsg = $"Downloading error on board '{BoardsFirmware[(int)element.Key].BoardName}'{Environment.NewLine}{e.Message}";
                            Trace.TraceError("ExecuteDownloadFirmware - Exception while testing end: {0}", errorMsg);
                            UiThreadDispatcher.DispatchAsync(() =>
                            {
                                new CustomMessageBox("Error", errorMsg, null, MessageButtons.Ok, MessageType.Error).ShowDialog();
                            }, System.Windows.Threading.DispatcherPriority.Normal);


                        }
                    }

                }
                finally
                {
                    // Runs on every exit from the try block, which re-enables both commands.
                    DownloadInProgress = false;
                }
            }).ContinueWith(t =>
            {
                // Runs only when an exception escapes the task body, and hands the faulted task to
                // ExceptionListener while holding a lock on the communication service object.
                lock (_communicationService)
                {
                    ExceptionListener.ManageException(t, nameof(ExecuteDownloadFirmware));
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private void RefreshOneFirmwareProperties(CommonDataEnumTypes.ElectronicBoardID boardID)
        {

            // Copies the name and versions reported by the service into the board's descriptor. It
            // then flags the board for update when the cleaned current version differs from the
            // expected one.
            ElecBoardPropertiesPoco elecBProp = _communicationService.ElecBoardProperties(boardID);

            BoardsFirmware[(int)boardID].BoardName = elecBProp.BoardName;
            BoardsFirmware[(int)boardID].CurrentFirmwareVersion = elecBProp.FirmwareVersion;
            BoardsFirmware[(int)boardID].ExpectedFirmwareVersion = elecBProp.ExpectedFirmwareVersion;
            // For simulated firmware version, remove "(Simulated)" text for this comparison
            string fwVersion = elecBProp.FirmwareVersion;
            // Example: for a current version "2.1 Simulated", " Simu" is found at position 3,
            // which cuts the text to "2.1". That then equals an expected "2.1", so the board is
            // not flagged.
            int posSimu = fwVersion.IndexOf(" Simu");
            if (posSimu >= 0)
            {
                fwVersion = fwVersion.Remove(posSimu);
            }

            //Remove space that could exist
            fwVersion = fwVersion.Trim();

            // A board reporting "Disabled" is never flagged, whatever its expected version, and
            // here FirmwareOutOfDate is set to the same value as FirmwareToUpdate.
            BoardsFirmware[(int)boardID].FirmwareToUpdate = fwVersion != elecBProp.ExpectedFirmwareVersion && fwVersion != "Disabled";
            BoardsFirmware[(int)boardID].FirmwareOutOfDate = BoardsFirmware[(int)boardID].FirmwareToUpdate;
        }

        private void ExecuteRefreshFirmwareProperties()
        {
            // Boards are refreshed in enum order with no handler, so an exception from one board
            // stops the rest.
            foreach (CommonDataEnumTypes.ElectronicBoardID boardID in Enum.GetValues(typeof(CommonDataEnumTypes.ElectronicBoardID)))
            {
                RefreshOneFirmwareProperties(boardID);
            }
        }

        private void ExecuteRefreshCameraProperties()
        {
            var opticalProperties = _communicationService.OpticalProperties;

            foreach (CameraInfosID boardId in Enum.GetValues(typeof(CameraInfosID)))
            {
                // Each enum value is matched to the camera entry with the same InfoID, and the
                // name, both versions and the out-of-date flag are all taken from that entry.
                CameraBoardPropertiesPoco cameraBProp = opticalProperties.CameraInfos.FirstOrDefault(a=>a.InfoID== boardId);

                InfosCamera[(int)boardId].Name = cameraBProp.Name;
                InfosCamera[(int)boardId].ExpectedCameraVersion = cameraBProp.ExpectedVersion;
                InfosCamera[(int)boardId].CurrentCameraVersion = cameraBProp.Version;
                // Uses plain string inequality, with none of the simulated-suffix trimming applied
                // to boards.
                InfosCamera[(int)boardId].FirmwareOutOfDate = cameraBProp.Version != cameraBProp.ExpectedVersion;
            }

            CameraSerialNumber = _communicationService.OpticalProperties.CameraSerialNumber;
        }

        private bool CanExecuteFirmwareActions()
        {
            // Both commands share this rule: enabled only while the main service is active and no
            // download is running.
            return IsMainServiceActived && !DownloadInProgress;
        }

        #endregion Command methods (executing/CanExecuting methods)

        #region Communications event handlers

        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;

            // Clean computer virtual display
            for (int index = 0; index < Enum.GetValues(typeof(CommonDataEnumTypes.ElectronicBoardID)).Length; index++)
            {
                // Every board is first shown as "Not connected" and unflagged, so old versions do
                // not remain after a disconnect. When connected, the refresh below overwrites
                // these values.
                BoardsFirmware[index].CurrentFirmwareVersion = "Not connected";
                BoardsFirmware[index].FirmwareToUpdate = false;
                BoardsFirmware[index].FirmwareOutOfDate = false;
            }

            // Clean cameras virtual display
            for (int index = 0; index < Enum.GetValues(typeof(CameraInfosID)).Length; index++)
            {
                // Only the current camera version is blanked, and the expected version and name
                // keep their last values.
                InfosCamera[index].CurrentCameraVersion = "Not connected";
            }

            // Connection event from Service
            if (connected)
            {
                // Update computer virtual display
                ExecuteRefreshFirmwareProperties();
                ExecuteRefreshCameraProperties();
            }
        }

        private void OnInstrumentStateChanged(InstrumentPoco instrumPoco)
        {
            // Update bus virtual display
            if (IsMainServiceActived)
            {
                // Instrument state changes are ignored while disconnected, so the "Not connected"
                // placeholders stay in place.
                ExecuteRefreshFirmwareProperties();
            }
        }

        private void OnCameraInfoVersionLoaded()
        {
            // Unlike the instrument handler, this refresh runs without checking the connection
            // flag.
            ExecuteRefreshCameraProperties();
        }
        #endregion Communications event handlers
    }


    public class FirmVersionDisplayConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool for this cast to succeed: true gives a red brush and false
            // gives white.
            if ((bool)value)
                return System.Windows.Media.Brushes.Red;

            return System.Windows.Media.Brushes.White;
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return true;
        }
    }

    public class InfosCompVersionDisplayConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // "None" is the placeholder the constructor puts in an empty OS Master version, and
            // only that exact text is shown in italics.
            if ((string)value == "None")
                return System.Windows.FontStyles.Italic;

            return System.Windows.FontStyles.Normal;
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
