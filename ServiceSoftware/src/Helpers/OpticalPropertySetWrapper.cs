/*
 * Keeps the optical module's camera settings and a fixed set of seven flash LEDs in step with the
 * communication service and exposes them for binding. Connection changes from the service refill
 * the LED list from the reported features. Selecting an LED while connected, with the module
 * READY, moves the chip to that LED's Z offset and the LED onto the camera on a background task,
 * then loads that LED's gain, exposure and position. Turning the white LED on swaps in the white
 * LED's gain and exposure, and turning it off reselects the current LED. IsSelectedLedEnabled is
 * cleared during LED moves and is set from feature status, and RobotPropertyWrapper calls
 * EnableSelectedLed after its own moves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using UiWorkerThread = GalvoTro.WPF.Core.UiWorkerThread;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using ServiceSoftware.Views.Optical;

namespace ServiceSoftware.Helpers
{
    public class OpticalPropertySetWrapper : NotifierBase, IOpticalPropertySetWrapper
    {
        #region Members

        private readonly ICommunicationService _communicationService;
        private double _exposure;
        private double _exposureMin;
        private double _exposureMax;
        private int _gain;
        private int _gainMin;
        private int _gainMax;
        private ILedElement _selectedLed;
        /// <summary>
        /// Last connection state reported by the service; every service-backed step in this class
        /// is skipped while it is false.
        /// </summary>
        private bool _isMainServiceActived;
        private bool _isSelectedLedEnabled;
        private bool _isWhiteLedSwitchOn;
        /// <summary>
        /// Serializes the background move pairs started by OnSelectedLed.
        /// </summary>
        private readonly object _moveLock = new object();
        #endregion

        /// <summary>
        /// Raised only through OnPropertyChanged. IsSelectedLedEnabled, IsWhiteLedSwitchOn and
        /// NotifyChanges call Notify directly, so this event does not fire for those changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            // Raises this class's own event and then the base notification, so listeners on either
            // one see the change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            Notify(name);
        }
        #region IOpticalPropertySetWrapper

        /// <summary>
        /// Exposure, Gain and their limits notify only on a real change; LoadParameterSet writes
        /// their fields without going through these setters.
        /// </summary>
        public double Exposure
        {
            get => _exposure;
            set
            {
                if(_exposure == value)
                    return;

                _exposure = value;
                OnPropertyChanged(nameof(Exposure));
            }
        }

        public double ExposureMin
        {
            get => _exposureMin;
            set
            {
                if(_exposureMin == value)
                    return;

                _exposureMin = value;
                OnPropertyChanged(nameof(ExposureMin));
            }
        }

        public double ExposureMax
        {
            get => _exposureMax;
            set
            {
                if(_exposureMax == value)
                    return;
                _exposureMax = value;
                OnPropertyChanged(nameof(ExposureMax));
            }
        }

        public int Gain
        {
            get => _gain;
            set
            {
	            if (_gain == value)
		            return;

                _gain = value;
                OnPropertyChanged(nameof(Gain));
            }
        }

        public int GainMin
        {
            get => _gainMin;
            set
            {
                if(_gainMin == value)
                    return;
                _gainMin = value;
                OnPropertyChanged(nameof(GainMin));
            }
        }

        public int GainMax
        {
            get => _gainMax;
            set
            {
	            if (_gainMax == value)
		            return;

                _gainMax = value;
                OnPropertyChanged(nameof(GainMax));
            }
        }

        /// <summary>
        /// There is no equality check here. Assigning the same LED again reruns OnSelectedLed,
        /// which repeats both moves and rereads the parameters.
        /// </summary>
        public ILedElement?  SelectedLed
        {
            get => _selectedLed;
            set
            {
                _selectedLed = value;
                OnSelectedLed();
                OnPropertyChanged(nameof(SelectedLed));               
            }
        }

        /// <summary>
        /// Does nothing while disconnected and keeps the selection as assigned.
        /// </summary>
        private void OnSelectedLed()
        {
            if (_isMainServiceActived)
            {
                // If the module is not READY, the field is cleared without a notification here,
                // the setter's following SelectedLed notification then reports null, and the error
                // box is shown on the UI thread.
                if (_communicationService.OpticalProperties.Status != ModuleStatus.READY)
                {
                    _selectedLed = null;
                    UiWorkerThread.UiThreadDispatcher.Dispatch(
                        () => { _ = new CustomMessageBox("Error", "Optical Module not initialized", "OnSelectedLed", MessageButtons.Ok, MessageType.Error).ShowDialog(); });

                    return;
                }

                if (_selectedLed == null) return;

                // Both moves run one after the other in this task, for the LED selected now, and the
                // lock keeps a later selection's moves from running before these end. A failed Z
                // move does not stop the LED move, because MoveChipToZOffset catches its own errors.
                ILedElement led = _selectedLed;
                // Task.Run returns at once, so the parameter reads below run on the caller's
                // thread while the moves may still be going.
                Task.Run(() =>
                {
                    lock (_moveLock)
                    {
                        MoveChipToZOffset(led);
                        GoToSelectedLedInternal(led);
                    }
                });

                // With the white LED on, gain and exposure keep the white LED's values and only
                // position and current are refreshed.
                if (!IsWhiteLedSwitchOn)
                {
                    Gain = _communicationService.GetLedGainParameter(_selectedLed.FlashLedID);
                    Exposure = _communicationService.GetLedExposureParameter(_selectedLed.FlashLedID);
                }
                _selectedLed.LedPosition = _communicationService.GetLedPositionParameter(_selectedLed.FlashLedID);
                // Needs exactly one LedsList entry with this ID: SingleOrDefault throws on
                // duplicates, and a missing entry yields null here.
                _selectedLed.CurrentValue = LedsList.SingleOrDefault(a => a.FlashLedID == _selectedLed.FlashLedID).CurrentValue;

            }
        }

        /// <summary>
        /// Notifies only through the base Notify. It is written from the worker task in
        /// GoToSelectedLedInternal, from feature status events and from RobotPropertyWrapper.
        /// </summary>
        public bool IsSelectedLedEnabled
        {
            get => _isSelectedLedEnabled;
            set
            {
                if (_isSelectedLedEnabled == value)
                    return;

                _isSelectedLedEnabled = value;
                Notify(nameof(IsSelectedLedEnabled));
            }
        }
        /// <summary>
        /// Disables selection, starts a nonblocking LED move and polls it until it leaves
        /// CmdInProgress. Any final status other than success is traced and shown in a message box
        /// on the UI thread. The finally block re-enables selection whether the move succeeded,
        /// failed or threw.
        /// </summary>
        private void GoToSelectedLedInternal(ILedElement led)
        {
            try
            {
                IsSelectedLedEnabled = false;

                RoboticCmdPoco cmd = _communicationService.MoveLedOnCamera(led.FlashLedID, CallingMode.Nonblocking);

                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    // This sleeps the calling thread, which here is the worker task started in
                    // OnSelectedLed, not the UI thread.
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckOpticalCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError($"{nameof(GoToSelectedLedInternal)} FlashLedID:{led.FlashLedID} - {cmd.ErrorMessage}");
                    UiWorkerThread.UiThreadDispatcher.Dispatch(() => { _ = new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(GoToSelectedLedInternal), MessageButtons.Ok, MessageType.Error).ShowDialog(); });
                }

            }
            catch (Exception e)
            {
                Trace.TraceError($"{nameof(GoToSelectedLedInternal)} FlashLedID:{led.FlashLedID} - {e.Message}");
                ExceptionListener.ManageException(e, nameof(GoToSelectedLedInternal));
            }
            finally
            {
                IsSelectedLedEnabled = true;
            }
        }

        /// <summary>
        /// Uses the same start-and-poll pattern to move the grabbed chip to the LED's ZOffsetScan,
        /// but leaves IsSelectedLedEnabled untouched.
        /// </summary>
        private void MoveChipToZOffset(ILedElement led)
        {
            try
            {
                RoboticCmdPoco cmd = _communicationService.MoveGrabbedChipToZOffset(led.ZOffsetScan, CallingMode.Nonblocking);

                while (cmd.StatusCmd == RoboticStatusCmd.CmdInProgress)
                {
                    Thread.Sleep(200);
                    cmd = _communicationService.CheckOpticalCmdStatus(cmd);
                }

                if (cmd.StatusCmd != RoboticStatusCmd.CmdTerminatedSuccesfully)
                {
                    Trace.TraceError($"{nameof(MoveChipToZOffset)} FlashLedID:{led.FlashLedID} - {cmd.ErrorMessage}");
                    UiWorkerThread.UiThreadDispatcher.Dispatch(() => { _ = new CustomMessageBox("Error", cmd.ErrorMessage ?? "", nameof(MoveChipToZOffset), MessageButtons.Ok, MessageType.Error).ShowDialog(); });
                }
            }
            catch (Exception e)
            {
                Trace.TraceError($"{nameof(MoveChipToZOffset)} FlashLedID:{led.FlashLedID} - {e.Message}");
                ExceptionListener.ManageException(e, nameof(MoveChipToZOffset));
            }
        }

        /// <summary>
        /// The entries are created once in the constructor; FillLedsList and UpdateLedsList change
        /// them in place rather than replacing them.
        /// </summary>
        public List<ILedElement> LedsList { get; set; }

        public bool IsWhiteLedSwitchOn
        {
            get => _isWhiteLedSwitchOn;
            set
            {
                if (_isWhiteLedSwitchOn == value) return;
                _isWhiteLedSwitchOn = value;                
                Notify(nameof(IsWhiteLedSwitchOn));
            }
        }

        /// <summary>
        /// Runs ExecuteActivateDeactivateWhiteLed and can execute only while the main service is
        /// active, read each time it is queried.
        /// </summary>
        public IDelegateCommandLight ActivateDeactivateWhiteLed { get; }

        #endregion

        #region ctor - dtor

        /// <summary>
        /// After subscribing and building the list, the current connection state is applied
        /// directly, so a service that is already connected fills the list without waiting for an
        /// event.
        /// </summary>
        public OpticalPropertySetWrapper(ICommunicationService communicationService)
        {
            _communicationService = communicationService;
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.FeatureStatusChanged += OnFeatureStatusChanged;
            _communicationService.WhiteLedSwitchOff += OnWhiteLedSwitchOff;

            // Seven LEDs with fixed IDs, colours and MinAllowedRange 0. Name, maximum current, Z
            // offset, current and position come later from the service in FillLedsList.
            LedsList = new List<ILedElement>
                            {                                     
                                new LedElement
                                {
                                    LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue), FlashLedID = FlashLedsID.Led1_Blue, MinAllowedRange = 0, 
								},
                                new LedElement
								{
	                                LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Teal), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Teal), FlashLedID = FlashLedsID.Led2_Teal, MinAllowedRange = 0, 
								},
                                new LedElement
								{
	                                LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green), FlashLedID = FlashLedsID.Led3_Green, MinAllowedRange = 0, 
								},
                                new LedElement
                                {
                                    LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow), FlashLedID = FlashLedsID.Led4_Yellow, MinAllowedRange = 0,
								},
                                new LedElement
								{
	                                LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red), FlashLedID = FlashLedsID.Led5_Red, MinAllowedRange = 0, 
								},
                                new LedElement
								{
	                                LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkRed), FlashLedID = FlashLedsID.Led6_DeepRed, MinAllowedRange = 0, 
								},
                                new LedElement
								{
	                                LedColor1Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.MediumPurple), LedColor2Value = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.MediumPurple), FlashLedID = FlashLedsID.Led7_Purple, MinAllowedRange = 0, 
								}
							};
            OnConnectionChanged(_communicationService.IsMainServiceActive());

            ActivateDeactivateWhiteLed = new DelegateCommandLight(ExecuteActivateDeactivateWhiteLed, CanActivateDeactivateWhiteLed);
        }

        /// <summary>
        /// Matches each reported feature to an entry by FlashLedID and copies current, maximum
        /// current, colour description as name, Z offset and position. Features with IDs not in the
        /// list are skipped, and entries with no feature keep their values.
        /// </summary>
        private void FillLedsList()
        {
            if (_isMainServiceActived)
            {
                foreach (KeyValuePair<FlashLedsID, LedFeaturesPoco> entry in _communicationService.GetLedsFeatures().LedsIdFeatures)
                {
                    FlashLedsID key = entry.Key;
                    LedFeaturesPoco f = entry.Value;
                    int i = LedsList.FindIndex(a => a.FlashLedID == key);
                    if (i != -1)
                    {
                        LedsList[i].CurrentValue = f.Current;
                        LedsList[i].MaxAllowedRange = f.MaxCurrent;
                        LedsList[i].LedName = f.ColorDescription;
                        LedsList[i].ZOffsetScan = f.ZOffsetScan;
                        LedsList[i].LedPosition = _communicationService.GetLedPositionParameter(LedsList[i].FlashLedID);
                    }
                }

                // Sets the backing field, so no change notification is raised here.
                _isSelectedLedEnabled = true;
            }
        }

        /// <summary>
        /// Detaches the connection and feature-status handlers when the object is finalized.
        /// </summary>
        ~OpticalPropertySetWrapper()
        {
            _communicationService.FeatureStatusChanged -= OnFeatureStatusChanged;
            _communicationService.ConnectionChanged -= OnConnectionChanged;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Unlike FillLedsList, this matches entries by LedName against the colour description, so
        /// it reaches only entries whose names were already filled, and it refreshes only current
        /// and position.
        /// </summary>
        public void UpdateLedsList()
        {
            if (_isMainServiceActived)
            {
                foreach (KeyValuePair<FlashLedsID, LedFeaturesPoco> item in _communicationService.GetLedsFeatures().LedsIdFeatures)
                {
                    LedsList.Where(a => a.LedName == item.Value.ColorDescription).ToList().ForEach(z =>
                    {
                        z.CurrentValue = item.Value.Current;
                        z.LedPosition = _communicationService.GetLedPositionParameter(item.Key);
                    });
                }
            }

            // Runs even when disconnected, where it does nothing; when connected it repeats the
            // moves for the current selection.
            OnSelectedLed();
        }
               
        #region Event Handler
        /// <summary>
        /// On disconnect FillLedsList does nothing, so the entries keep their last values.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            _isMainServiceActived = connected;
            FillLedsList();
        }

        /// <summary>
        /// The event argument is not read; the Optical feature status is fetched again. InFault
        /// disables LED selection and any other status enables it, even while a move is running.
        /// </summary>
        private void OnFeatureStatusChanged(FeaturePoco obj)
        {
            if (_isMainServiceActived)
            {
                FeatureStatus statusLed = _communicationService.GetFeature(Features.Optical).Status;
                FeatureStatus statusWhiteLed = _communicationService.GetFeature(Features.Optical).Status;

                if (statusLed == FeatureStatus.InFault || statusWhiteLed == FeatureStatus.InFault)
                {
                    IsSelectedLedEnabled = false;
                }
                else
                {
                    IsSelectedLedEnabled = true;
                }
            }

        }
        #endregion Event Handler

        /// <summary>
        /// Writes the backing fields directly, so the setters' checks and this class's own event
        /// are skipped; NotifyChanges then raises base notifications by name.
        /// </summary>
        public void LoadParameterSet(CameraParametersPoco paramSet)
        {
            _exposure = paramSet.Exposure;
            _gain = paramSet.Gain;
            _gainMin = paramSet.GainMin;
            _gainMax = paramSet.GainMax;
            _exposureMin = paramSet.ExposureMin;
            _exposureMax = paramSet.ExposureMax;

            NotifyChanges(typeof(CameraParametersPoco));
        }

        /// <summary>
        /// The list index is the enum's numeric value minus one, so this reaches the right entry
        /// only when LedsList order matches that numbering.
        /// </summary>
        public void UpdateSelectedLedPosition(FlashLedsID ledID)
        {
            if (_isMainServiceActived)
                LedsList[(int)ledID - 1].LedPosition = _communicationService.GetLedPositionParameter(ledID);
        }

        /// <summary>
        /// Takes the primitive-typed properties of the given type (int and double count as
        /// primitive, string does not) and calls Notify for each name that is writable here. For
        /// example, an int property Gain yields Notify("Gain"). GetProperty returns null for a name
        /// this class lacks, so each such name must exist here.
        /// </summary>
        private void NotifyChanges(Type? paramSetType)
        {
            if (paramSetType == null)
                return;
  
            PropertyInfo[] parameters = paramSetType.GetProperties().Where(p => p.PropertyType.IsPrimitive).ToArray();
        
            foreach (var item in parameters)
            {
               
               if(GetType().GetProperty(item.Name).CanWrite)
                    Notify(item.Name);
                
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Only ever enables. When either status is not Available, the flag stays as it is, so a
        /// caller's earlier false remains.
        /// </summary>
        public void EnableSelectedLed()
        {
            if (_isMainServiceActived)
            {
                FeaturePoco statusLed = _communicationService.GetFeature(Features.Optical);
                FeaturePoco statusWhiteLed = _communicationService.GetFeature(Features.Optical);
                if (statusLed.Status == FeatureStatus.Available &&
                    statusWhiteLed.Status == FeatureStatus.Available)
                {
                    IsSelectedLedEnabled = true;
                }
            }
        }

        /// <summary>
        /// Passes the switch's current value to the service, so IsWhiteLedSwitchOn must already
        /// hold the wanted state when this runs.
        /// </summary>
        public void ExecuteActivateDeactivateWhiteLed()
        {
            if (_communicationService.OpticalProperties.Status != ModuleStatus.READY)
            {
                UiWorkerThread.UiThreadDispatcher.Dispatch(
                    () => { _ = new CustomMessageBox("Error", "Optical Module not initialized", string.Empty, MessageButtons.Ok, MessageType.Error).ShowDialog(); });

                return;
            }

            _communicationService.ActivateDeactivateWhiteLed(_isWhiteLedSwitchOn);

            if (_isWhiteLedSwitchOn)
            {
                Gain = _communicationService.GetWhiteLedGainParameter();
                Exposure = _communicationService.GetWhiteLedExposureParameter();
            }
            else
           {
                // Restores the selected LED's gain and exposure, and also repeats its moves.
                OnSelectedLed();
            }
        }

        private bool CanActivateDeactivateWhiteLed()
        {
            return _isMainServiceActived;
        }

        /// <summary>
        /// Clears the switch through the setter so bindings update; the service is not called
        /// again.
        /// </summary>
        private void OnWhiteLedSwitchOff()
        {
            if (_isWhiteLedSwitchOn)
                IsWhiteLedSwitchOn = false;
        }
    }
}
