/*
 * Drives a WPF screen for thermocycler manufacturing checks. It reads pass/fail results per
 * function from an ICommunicationService and turns each into a green or red Color. It keeps the
 * two thermocycler serial numbers in step with the service, and exposes commands that reset
 * results or start checks for TC1 and TC2 in bench (SettingsMode.InStorage) or instrument mode.
 * Every command built here has a CanExecute that tests ActionInProgress, which each action sets
 * when it starts. Short actions clear it when their wrapped work ends, while checks started on a
 * background task stay busy until the service raises ManufacturingActionCompleted or the task or
 * its continuation clears it. The constructor applies the current connection state and then
 * listens for changes; on connect it loads the serial numbers and subscribes to completion events,
 * and Dispose detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommonData.Data;
using CommonData.Managers;
using EnvironmentHelpers = CommonData.Managers.EnvironmentHelpers;
using CommonDataEnumTypes;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using System.Threading.Tasks;



namespace ServiceSoftware.UserControls
{
    /// <summary>
    /// Most setters follow one pattern: compare with the backing field, assign, then call Notify
    /// from NotifierBase with the property name, so assigning an unchanged value raises nothing.
    /// RemainingTime is an exception because it notifies on every set. The two TempCalib check-box
    /// properties always notify both names. The serial number setters also write to the service
    /// before notifying.
    /// </summary>
    public class ThermocyclersManufacturingViewModel : NotifierBase
    {
        /// <summary>
        /// Which thermocycler the bench temperature calibration targets. None is the default,
        /// because it is the first member and so has value 0. While the selection is None,
        /// Run_TempCalib_Bench cannot execute.
        /// </summary>
        public enum TempCalibSelection
        {
            None,
            TC1,
            TC2
        }

        /// <summary>
        /// Backing field for TempCalibSelected and, through it, for the two TempCalib check-box
        /// properties, which only compute from it and store nothing of their own.
        /// </summary>
        private TempCalibSelection _tempCalibSelected;
        /// <summary>
        /// Set to true at the start of every action. Depending on the action, it is cleared by the
        /// WrapAsync completion delegate, a finally block, the background task, its continuation or
        /// OnActionCompleted.
        /// </summary>
        private bool _actionInProgress;
        
        #region Services

        /// <summary>
        /// The single dependency of this class. It is used to read statuses and parameters, to
        /// reset results, to start checks, and as the source of the ConnectionChanged and
        /// ManufacturingActionCompleted events.
        /// </summary>
        private readonly ICommunicationService _communicationService;

        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #region Functionality Control Color Properties

        /// <summary>
        /// Instrument-mode result colors for pressurization and pressure holding.
        /// UpdateManufacturingStatus fills them from the SettingsMode.Instrument entries.
        /// </summary>
        private Color _pressure_TC1_Instrument_Color;
        private Color _pressure_TC2_Instrument_Color;
        private Color _holding_TC2_Instrument_Color;
        private Color _holding_TC1_Instrument_Color;

        /// <summary>
        /// Bench result colors. UpdateManufacturingStatus fills them from the
        /// SettingsMode.InStorage entries for Thermocycler1 and Thermocycler2.
        /// </summary>
        private Color _pressure_TC1_Bench_Color;
        private Color _pressure_TC2_Bench_Color;
        private Color _holding_TC1_Bench_Color;
        private Color _holding_TC2_Bench_Color;
        private Color _temp_Calib_TC1_Bench_Color;
        private Color _temp_Calib_TC2_Bench_Color;
        private Color _temp_Ctrl_TC1_Bench_Color;
        private Color _temp_Ctrl_TC2_Bench_Color;
        private Color _securityCtrl_TC1_Bench_Color;
        private Color _securityCtrl_TC2_Bench_Color;

        private Color _roomTemp_State_Color;
        private Color _sole1_State_Color;
        private Color _sole2_State_Color;
        private Color _sole3_State_Color;

        /// <summary>
        /// Every command's CanExecute reads this. Because the setter ignores equal values, the
        /// double clear done by the wrapper delegate and then the finally block raises only one
        /// notification.
        /// </summary>
        public bool ActionInProgress
        {
            get
            {
                return _actionInProgress;
            }

            set
            {
                if (_actionInProgress != value)
                {
                    _actionInProgress = value;
                    Notify(nameof(ActionInProgress));
                }
            }
        }

        /// <summary>
        /// Green when the service reports CheckThermocyclerPressureHolding as passed for
        /// Thermocycler1 in Instrument mode, red when that entry is missing or failed. Color is a
        /// struct, so != compares channel values, and re-assigning the same color does not notify.
        /// </summary>
        public Color Holding_TC1_Instrument_Color
        {
            get
            {
                return _holding_TC1_Instrument_Color;
            }

            set
            {
                if (_holding_TC1_Instrument_Color != value)
                {
                    _holding_TC1_Instrument_Color = value;
                    Notify(nameof(Holding_TC1_Instrument_Color));
                }
            }
        }

        /// <summary>
        /// Green when the Instrument-mode CheckThermocyclerPressureHolding entry for Thermocycler2
        /// reports success, otherwise red.
        /// </summary>
        public Color Holding_TC2_Instrument_Color
        {
            get
            {
                return _holding_TC2_Instrument_Color;
            }

            set
            {
                if (_holding_TC2_Instrument_Color != value)
                {
                    _holding_TC2_Instrument_Color = value;
                    Notify(nameof(Holding_TC2_Instrument_Color));
                }
            }
        }

        /// <summary>
        /// Green when the Instrument-mode CheckThermocyclerPressurization entry for Thermocycler2
        /// reports success, otherwise red.
        /// </summary>
        public Color Pressure_TC2_Instrument_Color
        {
            get
            {
                return _pressure_TC2_Instrument_Color;
            }

            set
            {
                if (_pressure_TC2_Instrument_Color != value)
                {
                    _pressure_TC2_Instrument_Color = value;
                    Notify(nameof(Pressure_TC2_Instrument_Color));
                }
            }
        }

        /// <summary>
        /// Green when the Instrument-mode CheckThermocyclerPressurization entry for Thermocycler1
        /// reports success, otherwise red.
        /// </summary>
        public Color Pressure_TC1_Instrument_Color
        {
            get
            {
                return _pressure_TC1_Instrument_Color;
            }

            set
            {
                if (_pressure_TC1_Instrument_Color != value)
                {
                    _pressure_TC1_Instrument_Color = value;
                    Notify(nameof(Pressure_TC1_Instrument_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckThermocyclerPressurization entry for Thermocycler1 reports
        /// success. ExecuteResetTC1PressureCtrlBench resets exactly that entry.
        /// </summary>
        public Color Pressure_TC1_Bench_Color
        {
            get
            {
                return _pressure_TC1_Bench_Color;
            }

            set
            {
                if (_pressure_TC1_Bench_Color != value)
                {
                    _pressure_TC1_Bench_Color = value;
                    Notify(nameof(Pressure_TC1_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckThermocyclerPressurization entry for Thermocycler2 reports
        /// success, otherwise red.
        /// </summary>
        public Color Pressure_TC2_Bench_Color
        {
            get
            {
                return _pressure_TC2_Bench_Color;
            }

            set
            {
                if (_pressure_TC2_Bench_Color != value)
                {
                    _pressure_TC2_Bench_Color = value;
                    Notify(nameof(Pressure_TC2_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckThermocyclerPressureHolding entry for Thermocycler1
        /// reports success, otherwise red.
        /// </summary>
        public Color Holding_TC1_Bench_Color
        {
            get
            {
                return _holding_TC1_Bench_Color;
            }

            set
            {
                if (_holding_TC1_Bench_Color != value)
                {
                    _holding_TC1_Bench_Color = value;
                    Notify(nameof(Holding_TC1_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckThermocyclerPressureHolding entry for Thermocycler2
        /// reports success, otherwise red.
        /// </summary>
        public Color Holding_TC2_Bench_Color
        {
            get
            {
                return _holding_TC2_Bench_Color;
            }

            set
            {
                if (_holding_TC2_Bench_Color != value)
                {
                    _holding_TC2_Bench_Color = value;
                    Notify(nameof(Holding_TC2_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckTemperatureCompensation entry for Thermocycler1 reports
        /// success, otherwise red.
        /// </summary>
        public Color Temp_Calib_TC1_Bench_Color
        {
            get
            {
                return _temp_Calib_TC1_Bench_Color;
            }

            set
            {
                if (_temp_Calib_TC1_Bench_Color != value)
                {
                    _temp_Calib_TC1_Bench_Color = value;
                    Notify(nameof(Temp_Calib_TC1_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckTemperatureCompensation entry for Thermocycler2 reports
        /// success, otherwise red.
        /// </summary>
        public Color Temp_Calib_TC2_Bench_Color
        {
            get
            {
                return _temp_Calib_TC2_Bench_Color;
            }

            set
            {
                if (_temp_Calib_TC2_Bench_Color != value)
                {
                    _temp_Calib_TC2_Bench_Color = value;
                    Notify(nameof(Temp_Calib_TC2_Bench_Color));
                }
            }
        }

        public Color Temp_Ctrl_TC1_Bench_Color
        {
            get
            {
                return _temp_Ctrl_TC1_Bench_Color;
            }

            set
            {
                if (_temp_Ctrl_TC1_Bench_Color != value)
                {
                    _temp_Ctrl_TC1_Bench_Color = value;
                    Notify(nameof(Temp_Ctrl_TC1_Bench_Color));
                }
            }
        }
        
        public Color Temp_Ctrl_TC2_Bench_Color
        {
            get
            {
                return _temp_Ctrl_TC2_Bench_Color;
            }

            set
            {
                if (_temp_Ctrl_TC2_Bench_Color != value)
                {
                    _temp_Ctrl_TC2_Bench_Color = value;
                    Notify(nameof(Temp_Ctrl_TC2_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckBimetalSafety entry for Thermocycler1 reports success.
        /// Run_SecurityControl_Bench runs that check.
        /// </summary>
        public Color SecurityCtrl_TC1_Bench_Color
        {
            get
            {
                return _securityCtrl_TC1_Bench_Color;
            }

            set
            {
                if (_securityCtrl_TC1_Bench_Color != value)
                {
                    _securityCtrl_TC1_Bench_Color = value;
                    Notify(nameof(SecurityCtrl_TC1_Bench_Color));
                }
            }
        }

        /// <summary>
        /// Green when the InStorage CheckBimetalSafety entry for Thermocycler2 reports success,
        /// otherwise red.
        /// </summary>
        public Color SecurityCtrl_TC2_Bench_Color
        {
            get
            {
                return _securityCtrl_TC2_Bench_Color;
            }

            set
            {
                if (_securityCtrl_TC2_Bench_Color != value)
                {
                    _securityCtrl_TC2_Bench_Color = value;
                    Notify(nameof(SecurityCtrl_TC2_Bench_Color));
                }
            }
        }


        public Color RoomTemp_State_Color
        {
            get
            {
                return _roomTemp_State_Color;
            }

            set
            {
                if (_roomTemp_State_Color != value)
                {
                    _roomTemp_State_Color = value;
                    Notify(nameof(RoomTemp_State_Color));
                }
            }
        }

        public Color Sole1_State_Color
        {
            get
            {
                return _sole1_State_Color;
            }

            set
            {
                if (_sole1_State_Color != value)
                {
                    _sole1_State_Color = value;
                    Notify(nameof(Sole1_State_Color));
                }
            }
        }

        public Color Sole2_State_Color
        {
            get
            {
                return _sole2_State_Color;
            }

            set
            {
                if (_sole2_State_Color != value)
                {
                    _sole2_State_Color = value;
                    Notify(nameof(Sole2_State_Color));
                }
            }
        }

        public Color Sole3_State_Color
        {
            get
            {
                return _sole3_State_Color;
            }

            set
            {
                if (_sole3_State_Color != value)
                {
                    _sole3_State_Color = value;
                    Notify(nameof(Sole3_State_Color));
                }
            }
        }

        #endregion
        


        #region Other Properties

        /// <summary>
        /// Null until the first connect loads it from the service. The global reset sets it to an
        /// empty string.
        /// </summary>
        private string _SN_TC2;
        private string _SN_TC1;
        /// <summary>
        /// A copy of the selected serial number, taken when a calibration starts. Later edits to
        /// SN_TC1 or SN_TC2 do not change it until the next start.
        /// </summary>
        private string _currentTC_SN;
        /// <summary>
        /// Only ExecuteTempCalib sets this and only ExecuteCancelTempCalib clears it.
        /// </summary>
        private bool _tempCalibrationInProgress;

        /// <summary>
        /// Every change also writes the value to the service under the TC2 serial number key. This
        /// includes loads from the service and the empty value written by the global reset.
        /// </summary>
        public string SN_TC2
        {
            get
            {
                return _SN_TC2;
            }

            set
            {
                // String != compares contents, so typing the same serial number again sends
                // nothing to the service.
                if (_SN_TC2 != value)
                {
                    _SN_TC2 = value;
                    // The service call runs before Notify. If it throws, the field already holds
                    // the new value but no change notification is raised.
                    _communicationService.SetManufacturingParameter(
                        new StringPoco { myString = "Manufacturing.SerialNumber.TC2" },
                        new StringPoco { myString = value });
                    Notify(nameof(SN_TC2));
                }
            }
        }

        /// <summary>
        /// Every change also writes the value to the service under the TC1 serial number key,
        /// including values that were just read back from it.
        /// </summary>
        public string SN_TC1
        {
            get
            {
                return _SN_TC1;
            }

            set
            {
                // Same rule as SN_TC2, with the TC1 key; a value equal to the cached one is
                // neither stored nor written.
                if (_SN_TC1 != value)
                {
                    _SN_TC1 = value;
                    _communicationService.SetManufacturingParameter(
                        new StringPoco { myString = "Manufacturing.SerialNumber.TC1" },
                        new StringPoco { myString = value });
                    Notify(nameof(SN_TC1));
                }
            }
        }

        /// <summary>
        /// While true, Run_TempCalib_Bench's CanExecute refuses, so a second calibration cannot be
        /// started until ExecuteCancelTempCalib clears it.
        /// </summary>
        public bool TempCalibrationInProgress
        {
            get
            {
                return _tempCalibrationInProgress;
            }

            set
            {
                if (_tempCalibrationInProgress != value)
                {
                    _tempCalibrationInProgress = value;
                    Notify(nameof(TempCalibrationInProgress));
                }
            }
        }

        /// <summary>
        /// Only ExecuteTempCalib assigns this, from SN_TC1 or SN_TC2 depending on the selection.
        /// </summary>
        public string CurrentTC_SN
        {
            get
            {
                return _currentTC_SN;
            }

            set
            {
                if (_currentTC_SN != value)
                {
                    _currentTC_SN = value;
                    Notify(nameof(CurrentTC_SN));
                }
            }
        }

        /// <summary>
        /// Starts as the raw template, which still contains "TCx", until the first calibration
        /// start replaces the placeholder.
        /// </summary>
        public string TcLabel
        {
            get
            {
                return _tcLabel;
            }

            set
            {
                if (_tcLabel != value)
                {
                    _tcLabel = value;
                    Notify(nameof(TcLabel));
                }
            }
        }


        #endregion

        #region Command Properties

        /// <summary>
        /// Read on the worker thread by ExecutePressureCtrlBench to decide whether TC1 goes into
        /// the checked list. The global reset clears it.
        /// </summary>
        private bool _pressure_TC1_Bench_Selected;

        public bool Pressure_TC1_Bench_Selected
        {
            get
            {
                return _pressure_TC1_Bench_Selected;
            }

            set
            {
                if (_pressure_TC1_Bench_Selected != value)
                {
                    _pressure_TC1_Bench_Selected = value;
                    Notify(nameof(Pressure_TC1_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Adds TC2 to the bench pressurization list. Selecting both sends one request with TC1
        /// then TC2.
        /// </summary>
        private bool _pressure_TC2_Bench_Selected;

        public bool Pressure_TC2_Bench_Selected
        {
            get
            {
                return _pressure_TC2_Bench_Selected;
            }

            set
            {
                if (_pressure_TC2_Bench_Selected != value)
                {
                    _pressure_TC2_Bench_Selected = value;
                    Notify(nameof(Pressure_TC2_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Read by ExecutePressureCtrlInstrument. The global reset does not clear the instrument
        /// selections.
        /// </summary>
        private bool _pressure_TC1_Instrument_Selected;

        public bool Pressure_TC1_Instrument_Selected
        {
            get
            {
                return _pressure_TC1_Instrument_Selected;
            }

            set
            {
                if (_pressure_TC1_Instrument_Selected != value)
                {
                    _pressure_TC1_Instrument_Selected = value;
                    Notify(nameof(Pressure_TC1_Instrument_Selected));
                }
            }
        }

        /// <summary>
        /// Adds TC2 to the instrument pressurization list built in ExecutePressureCtrlInstrument.
        /// </summary>
        private bool _pressure_TC2_Instrument_Selected;

        public bool Pressure_TC2_Instrument_Selected
        {
            get
            {
                return _pressure_TC2_Instrument_Selected;
            }

            set
            {
                if (_pressure_TC2_Instrument_Selected != value)
                {
                    _pressure_TC2_Instrument_Selected = value;
                    Notify(nameof(Pressure_TC2_Instrument_Selected));
                }
            }
        }

        /// <summary>
        /// Read by ExecuteHoldingCtrlInstrument to include TC1 in the Instrument-mode holding
        /// check.
        /// </summary>
        private bool _holding_TC1_Instrument_Selected;

        public bool Holding_TC1_Instrument_Selected
        {
            get
            {
                return _holding_TC1_Instrument_Selected;
            }

            set
            {
                if (_holding_TC1_Instrument_Selected != value)
                {
                    _holding_TC1_Instrument_Selected = value;
                    Notify(nameof(Holding_TC1_Instrument_Selected));
                }
            }
        }

        /// <summary>
        /// Adds TC2 to the instrument holding list built in ExecuteHoldingCtrlInstrument.
        /// </summary>
        private bool _holding_TC2_Instrument_Selected;

        public bool Holding_TC2_Instrument_Selected
        {
            get
            {
                return _holding_TC2_Instrument_Selected;
            }

            set
            {
                if (_holding_TC2_Instrument_Selected != value)
                {
                    _holding_TC2_Instrument_Selected = value;
                    Notify(nameof(Holding_TC2_Instrument_Selected));
                }
            }
        }

        /// <summary>
        /// Read by ExecuteHoldingCtrlBench to include TC1 in the InStorage holding check. The
        /// global reset clears it.
        /// </summary>
        private bool _holding_TC1_Bench_Selected;

        public bool Holding_TC1_Bench_Selected
        {
            get
            {
                return _holding_TC1_Bench_Selected;
            }

            set
            {
                if (_holding_TC1_Bench_Selected != value)
                {
                    _holding_TC1_Bench_Selected = value;
                    Notify(nameof(Holding_TC1_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Adds TC2 to the bench holding list built in ExecuteHoldingCtrlBench.
        /// </summary>
        private bool _holding_TC2_Bench_Selected;

        public bool Holding_TC2_Bench_Selected
        {
            get
            {
                return _holding_TC2_Bench_Selected;
            }

            set
            {
                if (_holding_TC2_Bench_Selected != value)
                {
                    _holding_TC2_Bench_Selected = value;
                    Notify(nameof(Holding_TC2_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Setting this raises RaiseCanExecuteChanged because Run_TempCalib_Bench needs a selection
        /// to execute. The other commands only depend on ActionInProgress.
        /// </summary>
        public TempCalibSelection TempCalibSelected
        {
            get
            {
                return _tempCalibSelected;
            }

            set
            {
                if (_tempCalibSelected != value)
                {
                    _tempCalibSelected = value;
                    Notify(nameof(TempCalibSelected));
                    // Run_TempCalib_Bench is declared as IDelegateCommandLight, not ICommand, so
                    // that this call is available here.
                    Run_TempCalib_Bench.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Together with TempCalib_TC2_Bench_Selected, this acts as a radio pair over
        /// TempCalibSelected. Both notifications are raised so the other check box updates.
        /// Clearing this flag only resets the selection when TC1 is the one selected, so unchecking
        /// one box never clears the other.
        /// </summary>
        public bool TempCalib_TC1_Bench_Selected
        {
            get
            {
                return TempCalibSelected == TempCalibSelection.TC1;
            }

            set
            {
                // Example: with TC2 selected, checking TC1 sets the selection to TC1, and the TC2
                // getter then returns false. Unchecking TC1 while TC2 is selected leaves TC2 in
                // place.
                if (value)
                    TempCalibSelected = TempCalibSelection.TC1;
                else if (TempCalibSelected == TempCalibSelection.TC1)
                    TempCalibSelected = TempCalibSelection.None;

                // Both notifications are raised even when the selection did not change, so a bound
                // check box re-reads the computed value.
                Notify(nameof(TempCalib_TC1_Bench_Selected));
                Notify(nameof(TempCalib_TC2_Bench_Selected));
            }
        }

        public bool TempCalib_TC2_Bench_Selected
        {
            get
            {
                return TempCalibSelected == TempCalibSelection.TC2;
            }

            set
            {
                // Mirror of the TC1 setter: true selects TC2, and false clears the selection only
                // when TC2 holds it.
                if (value)
                    TempCalibSelected = TempCalibSelection.TC2;
                else if (TempCalibSelected == TempCalibSelection.TC2)
                    TempCalibSelected = TempCalibSelection.None;

                Notify(nameof(TempCalib_TC2_Bench_Selected));
                Notify(nameof(TempCalib_TC1_Bench_Selected));
            }
        }

        /// <summary>
        /// Bench temperature control selection. The global reset clears it, and no execute method
        /// in this class reads it.
        /// </summary>
        private bool _tempCtrl_TC1_Bench_Selected;

        public bool TempCtrl_TC1_Bench_Selected
        {
            get
            {
                return _tempCtrl_TC1_Bench_Selected;
            }

            set
            {
                if (_tempCtrl_TC1_Bench_Selected != value)
                {
                    _tempCtrl_TC1_Bench_Selected = value;
                    Notify(nameof(TempCtrl_TC1_Bench_Selected));
                }
            }
        }

        private bool _tempCtrl_TC2_Bench_Selected;

        public bool TempCtrl_TC2_Bench_Selected
        {
            get
            {
                return _tempCtrl_TC2_Bench_Selected;
            }

            set
            {
                if (_tempCtrl_TC2_Bench_Selected != value)
                {
                    _tempCtrl_TC2_Bench_Selected = value;
                    Notify(nameof(TempCtrl_TC2_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Read through its field, not the property, by ExecuteSecurityControl on the worker
        /// thread.
        /// </summary>
        private bool _securityCtrl_TC1_Bench_Selected;

        public bool SecurityCtrl_TC1_Bench_Selected
        {
            get
            {
                return _securityCtrl_TC1_Bench_Selected;
            }

            set
            {
                if (_securityCtrl_TC1_Bench_Selected != value)
                {
                    _securityCtrl_TC1_Bench_Selected = value;
                    Notify(nameof(SecurityCtrl_TC1_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Together with the TC1 flag, it decides which of the three CheckBimetalSafety requests
        /// ExecuteSecurityControl sends.
        /// </summary>
        private bool _securityCtrl_TC2_Bench_Selected;

        public bool SecurityCtrl_TC2_Bench_Selected
        {
            get
            {
                return _securityCtrl_TC2_Bench_Selected;
            }

            set
            {
                if (_securityCtrl_TC2_Bench_Selected != value)
                {
                    _securityCtrl_TC2_Bench_Selected = value;
                    Notify(nameof(SecurityCtrl_TC2_Bench_Selected));
                }
            }
        }

        /// <summary>
        /// Resets every bench result for both thermocyclers, clears both serial numbers and the
        /// bench selections.
        /// </summary>
        public ICommand Global_Reset_Command { get; }

        /// <summary>
        /// Each bench reset command clears one InStorage result for one thermocycler through
        /// ResetFunctionStatus and then refreshes all colors.
        /// </summary>
        public ICommand ResetTC1_PressureControl_Bench { get; }
        public ICommand ResetTC2_PressureControl_Bench { get; }

        public ICommand ResetTC2_HoldingControl_Bench { get; }
        public ICommand ResetTC1_HoldingControl_Bench { get; }

        /// <summary>
        /// Reset the InStorage CheckTemperatureCompensation result for one thermocycler.
        /// </summary>
        public ICommand ResetTC1_TempCalib_Bench { get; }
        public ICommand ResetTC2_TempCalib_Bench { get; }

        public ICommand ResetTC1_TempControl_Bench { get; }
        public ICommand ResetTC2_TempControl_Bench { get; }

        /// <summary>
        /// Reset the InStorage CheckBimetalSafety result for one thermocycler.
        /// </summary>
        public ICommand ResetTC1_SecurityControl_Bench { get; }
        public ICommand ResetTC2_SecurityControl_Bench { get; }

        /// <summary>
        /// Runs the InStorage pressurization check on the thermocyclers selected by the two
        /// Pressure bench flags.
        /// </summary>
        public ICommand Run_PressureControl_Bench { get; }

        /// <summary>
        /// Runs the InStorage pressure holding check on the thermocyclers selected by the two
        /// Holding bench flags.
        /// </summary>
        public ICommand Run_HoldingControl_Bench { get; }

        /// <summary>
        /// Switches into calibration mode for the selected thermocycler. Its CanExecute also
        /// depends on TempCalibSelected and TempCalibrationInProgress.
        /// </summary>
        public IDelegateCommandLight Run_TempCalib_Bench { get; }

        public ICommand Run_TempControl_Bench { get; }

        /// <summary>
        /// Runs CheckBimetalSafety for the thermocyclers selected by the two SecurityCtrl bench
        /// flags.
        /// </summary>
        public ICommand Run_SecurityControl_Bench { get; }

        /// <summary>
        /// Instrument resets clear a SettingsMode.Instrument result instead of an InStorage one;
        /// otherwise they match the bench resets.
        /// </summary>
        public ICommand ResetTC1_PressureControl_Instrument { get; }
        public ICommand ResetTC2_PressureControl_Instrument { get; }

        public ICommand ResetTC2_HoldingControl_Instrument { get; }
        public ICommand ResetTC1_HoldingControl_Instrument { get; }

        /// <summary>
        /// Runs the pressurization check in Instrument mode on the instrument-selected
        /// thermocyclers.
        /// </summary>
        public ICommand Run_PressureControl_Instrument { get; }

        /// <summary>
        /// Runs the pressure holding check in Instrument mode on the instrument-selected
        /// thermocyclers.
        /// </summary>
        public ICommand Run_HoldingControl_Instrument { get; }

        /// <summary>
        /// Leaves calibration mode. It is gated only by ActionInProgress, not by
        /// TempCalibrationInProgress.
        /// </summary>
        public ICommand CancelTempCalib_Command { get; }

        /// <summary>
        /// "TCx" is the placeholder that ExecuteTempCalib replaces with TC1 or TC2.
        /// </summary>
        private const string TcLabelTemplate = "Temperature calibration of TCx, SN:";

        /// <summary>
        /// Backs both RemainingTime and TimeElapsedFormatted. Apart from this initializer, it is
        /// only written through the RemainingTime setter.
        /// </summary>
        private TimeSpan _timeElapsed = TimeSpan.Zero;
        /// <summary>
        /// Initial label text is the unfilled template, so "TCx" shows until ExecuteTempCalib
        /// replaces it.
        /// </summary>
        private string _tcLabel = TcLabelTemplate;

        #endregion

        #region Properties

        /// <summary>
        /// Property for the RemainingTimeTile
        /// </summary>
        public TimeSpan RemainingTime
        {
            get
            {
                return _timeElapsed;
            }
            set
            {
                // No equality check here: every assignment, even TimeSpan.Zero over TimeSpan.Zero,
                // raises both notifications.
                _timeElapsed = value;
                Notify(nameof(RemainingTime)); // Déclenche la notification pour RemainingTime
                Notify(nameof(TimeElapsedFormatted)); // Déclenche la notification pour mettre à jour le TimeElapsedFormatted
            }
        }

        /// <summary>
        /// The "mm" format drops whole hours and the sign.
        /// </summary>
        public string TimeElapsedFormatted => _timeElapsed.ToString(@"mm\:ss");

        #endregion

        #region Constructors

        /// <summary>
        /// Each CanExecute lambda reads the current state whenever it is queried, so no command
        /// caches its availability.
        /// </summary>
        public ThermocyclersManufacturingViewModel(ICommunicationService communicationService)
        {
            // The service is used without a null check. A null argument throws when the
            // constructor reads the connection state below.
            _communicationService = communicationService;

            // Cancel needs only that no other action is running; it does not check whether a
            // calibration is actually in progress.
            CancelTempCalib_Command = new DelegateCommandLight(
                ExecuteCancelTempCalib,
                () => !ActionInProgress);

            // The global reset is blocked while any action is busy, like the other commands built
            // here.
            Global_Reset_Command = new DelegateCommandLight(
                ExecuteGlobalReset,
                () => !ActionInProgress);

            // Each reset command pairs with one Execute method that handles a single function,
            // thermocycler and mode.
            ResetTC1_PressureControl_Bench = new DelegateCommandLight( 
                ExecuteResetTC1PressureCtrlBench,
                () => !ActionInProgress);

            ResetTC2_PressureControl_Bench = new DelegateCommandLight(
                ExecuteResetTC2PressureCtrlBench,
                () => !ActionInProgress);

            ResetTC1_HoldingControl_Bench = new DelegateCommandLight(
                ExecuteResetTC1HoldingCtrlBench,
                () => !ActionInProgress);

            ResetTC2_HoldingControl_Bench = new DelegateCommandLight(
                ExecuteResetTC2HoldingCtrlBench,
                () => !ActionInProgress);

            ResetTC1_TempCalib_Bench = new DelegateCommandLight(
                ExecuteResetTC1TempCalib,
                () => !ActionInProgress);

            ResetTC2_TempCalib_Bench = new DelegateCommandLight(
                ExecuteResetTC2TempCalib,
                () => !ActionInProgress);

            ResetTC1_SecurityControl_Bench = new DelegateCommandLight(
                ExecuteResetTC1SecurityCtrlBench,
                () => !ActionInProgress);

            ResetTC2_SecurityControl_Bench = new DelegateCommandLight(
                ExecuteResetTC2SecurityCtrlBench,
                () => !ActionInProgress);

            // This command stays unavailable after it starts until OnActionCompleted, the task or
            // its fault continuation clears ActionInProgress.
            Run_PressureControl_Bench = new DelegateCommandLight(
                ExecutePressureCtrlBench, 
                () => !ActionInProgress);

            // For this command, the continuation clears ActionInProgress when the background task
            // ends.
            Run_HoldingControl_Bench = new DelegateCommandLight(
                ExecuteHoldingCtrlBench,
                () => !ActionInProgress);

            // Unlike the other commands, this one also needs a thermocycler selection and no
            // calibration already running. Its CanExecute is refreshed whenever TempCalibSelected
            // changes.
            Run_TempCalib_Bench = new DelegateCommandLight(
                ExecuteTempCalib,
                () => !ActionInProgress && !TempCalibrationInProgress && TempCalibSelected != TempCalibSelection.None);

            // Available whenever nothing is running; executing it only refreshes colors.
            Run_TempControl_Bench = new DelegateCommandLight(
                ExecuteTempControlBench,
                () => !ActionInProgress);

            // Like the pressurization check, it stays busy until a completion event unless nothing
            // was selected or the task faulted.
            Run_SecurityControl_Bench = new DelegateCommandLight(
                ExecuteSecurityControl,
                () => !ActionInProgress);

            // Instrument-mode reset commands gated by ActionInProgress only.
            ResetTC1_PressureControl_Instrument = new DelegateCommandLight(
                ExecuteResetTC1PressureCtrlInstrument,
                () => !ActionInProgress);

            ResetTC2_PressureControl_Instrument = new DelegateCommandLight(
                ExecuteResetTC2PressureCtrlInstrument,
                () => !ActionInProgress);

            ResetTC1_HoldingControl_Instrument = new DelegateCommandLight(
                ExecuteResetTC1HoldingCtrlInstrument,
                () => !ActionInProgress);

            ResetTC2_HoldingControl_Instrument = new DelegateCommandLight(
                ExecuteResetTC2HoldingCtrlInstrument,
                () => !ActionInProgress);

            // Mirrors Run_PressureControl_Bench but targets the instrument selections and
            // SettingsMode.Instrument.
            Run_PressureControl_Instrument = new DelegateCommandLight(
                ExecutePressureCtrlInstrument, 
                () => !ActionInProgress);

            // Mirrors Run_HoldingControl_Bench but targets the instrument selections and
            // SettingsMode.Instrument.
            Run_HoldingControl_Instrument = new DelegateCommandLight(
                ExecuteHoldingCtrlInstrument,
                () => !ActionInProgress);
            
            // The constructor applies the current connection state before subscribing, so the
            // screen starts populated when the service is already up.
            OnConnectionChanged(_communicationService.IsMainServiceActive());

            // From here on, each connection change reruns OnConnectionChanged with the new state.
            _communicationService.ConnectionChanged += OnConnectionChanged;
        }

        /// <summary>
        /// The finalizer detaches both event handlers. Because the service holds these handlers, it
        /// keeps this object reachable until Dispose is called explicitly.
        /// </summary>
        ~ThermocyclersManufacturingViewModel()
        {
            Dispose();
        }

        /// <summary>
        /// Detaches both handlers, so the service stops calling OnConnectionChanged and
        /// OnActionCompleted on this instance. It changes no property.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.ManufacturingActionCompleted -= OnActionCompleted;
        }

        #endregion

        /// <summary>
        /// Runs once from the constructor with the current state and again on every connection
        /// change. On connect it reloads both serial numbers and subscribes to
        /// ManufacturingActionCompleted. A disconnect leaves the subscription in place, so each
        /// reconnect adds another handler and OnActionCompleted then runs once per connect.
        /// </summary>
        private void OnConnectionChanged(bool connected)
        {
            // A false value skips both the serial number reload and the event subscription.
            if(connected)
            {
                // Assigning through the setters sends each value straight back to the service with
                // SetManufacturingParameter, because the setter always writes when the value
                // differs from the cached one.
                SN_TC1 = _communicationService.GetManufacturingParameter("Manufacturing.SerialNumber.TC1");
                SN_TC2 = _communicationService.GetManufacturingParameter("Manufacturing.SerialNumber.TC2");

                _communicationService.ManufacturingActionCompleted += OnActionCompleted;
            }

            // Runs on disconnect as well, but UpdateManufacturingStatus does nothing without an
            // active main service, so the colors keep their last values.
            UpdateManufacturingStatus();
        }

        /// <summary>
        /// Maps each function, mode and thermocycler result to green or red. It only runs while the
        /// main service is active. Otherwise every color keeps its previous value, which is the
        /// default Color until the first successful read.
        /// </summary>
        private void UpdateManufacturingStatus()
        {
            // The service is queried again rather than trusting a caller's flag, because command
            // actions also call this method.
            if (_communicationService.IsMainServiceActive())
            {
                // The list is read once per refresh, and all fourteen lookups below scan this one
                // snapshot, so the colors set in one call agree with each other.
                var manufacturingFunctions = _communicationService.GetManufacturingFunctionsStatus();

                // A missing entry counts as failed, so a function the service does not report
                // shows red rather than raising an error. If several entries match, only the first
                // one is used.
                bool IsFunctionOk(ManufacturingFunction function, SettingsMode mode, RoboticModuleName module)
                {
                    var mf = manufacturingFunctions.FirstOrDefault(mf => mf.Function == function && mf.SettingsMode == mode && mf.Module == module);
                    // Example: an entry with Status true gives green, an entry with Status false
                    // gives red, and no entry at all also gives red.
                    return mf != null && mf.Status;
                }

                // Bench colors all use SettingsMode.InStorage; only the function and module change
                // from line to line.
                Pressure_TC1_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressurization, SettingsMode.InStorage, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                Pressure_TC2_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressurization, SettingsMode.InStorage, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;

                Holding_TC1_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressureHolding, SettingsMode.InStorage, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                Holding_TC2_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressureHolding, SettingsMode.InStorage, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;

                Temp_Calib_TC1_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckTemperatureCompensation, SettingsMode.InStorage, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                Temp_Calib_TC2_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckTemperatureCompensation, SettingsMode.InStorage, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;

                Temp_Ctrl_TC1_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckTemperatureCompensation, SettingsMode.InStorage, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                Temp_Ctrl_TC2_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckTemperatureCompensation, SettingsMode.InStorage, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;

                // Bimetal safety results feed the SecurityCtrl colors that ExecuteSecurityControl
                // refreshes through the completion event.
                SecurityCtrl_TC1_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckBimetalSafety, SettingsMode.InStorage, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                SecurityCtrl_TC2_Bench_Color = IsFunctionOk(ManufacturingFunction.CheckBimetalSafety, SettingsMode.InStorage, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;

                // Instrument mode has only pressurization and holding entries here, matching the
                // four instrument commands.
                Pressure_TC1_Instrument_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressurization, SettingsMode.Instrument, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                Pressure_TC2_Instrument_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressurization, SettingsMode.Instrument, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;

                Holding_TC1_Instrument_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressureHolding, SettingsMode.Instrument, RoboticModuleName.Thermocycler1) ? Colors.Green : Colors.Red;
                Holding_TC2_Instrument_Color = IsFunctionOk(ManufacturingFunction.CheckThermocyclerPressureHolding, SettingsMode.Instrument, RoboticModuleName.Thermocycler2) ? Colors.Green : Colors.Red;
            }
        }



        /// <summary>
        /// The caller passes tcID as "TC1" or "TC2". Any value other than "TC1" refreshes the TC2
        /// serial number. After the import, colors and the matching serial number are reloaded from
        /// the service. The serial number goes through its setter, so it is written back to the
        /// service.
        /// </summary>
        internal async void ImportParameters(string fullName, string tcID)
        {
            try
            {
                // Set before the await, so every command is gated for the whole import.
                ActionInProgress = true;
                // The second delegate resets ActionInProgress, and so does the finally block, so
                // the flag is cleared whether WrapAsync succeeds or throws.
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    // fullName and tcID are passed through unchanged; the service interprets the
                    // file and the thermocycler identifier.
                    _communicationService.ImportThermocyclerParameters(fullName, tcID);
                    // The refresh runs after the import inside the wrapped work, so the colors
                    // show the imported results.
                    UpdateManufacturingStatus();
                    // Equals is ordinal and case-sensitive, so "tc1" goes down the TC2 branch.
                    if (tcID.Equals("TC1"))
                        SN_TC1 = _communicationService.GetManufacturingParameter("Manufacturing.SerialNumber.TC1");
                    else
                        SN_TC2 = _communicationService.GetManufacturingParameter("Manufacturing.SerialNumber.TC2");
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                // An async void method cannot pass exceptions to its caller, so this catch is
                // where a failure from WrapAsync is handled.
                ExceptionListener.ManageException(e, nameof(ImportParameters));
            }
            finally
            {
                // This clears the flag even if the exception escaped the wrapper and was handled
                // by the listener above.
                ActionInProgress = false;

            }
        }

        /// <summary>
        /// Sends the export request for the given thermocycler. No status or serial number is
        /// reloaded, because an export does not change instrument state.
        /// </summary>
        internal async void ExportParameters(string fullName, string tcID)
        {
            try
            {
                // The flag stays set for the whole export, blocking the other commands.
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    // Only the export request is sent. No property of this class changes apart
                    // from ActionInProgress.
                    _communicationService.ExportThermocyclerParameters(fullName, tcID);
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                // Failures are reported through the listener with this method's name, and the
                // finally block still clears the flag.
                ExceptionListener.ManageException(e, nameof(ExportParameters));
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        #region Command exce

        /// <summary>
        /// This only switches the view into calibration mode and fills in the label. Nothing is
        /// sent to the instrument here. Run_TempCalib_Bench can only execute when TC1 or TC2 is
        /// selected, so the TC2 fallback below is reached only for TC2.
        /// </summary>
        private void ExecuteTempCalib()
        {
            // Set first, so Run_TempCalib_Bench's CanExecute refuses from here on.
            TempCalibrationInProgress = true;

            // Example: with TC1 selected and SN_TC1 holding a value, CurrentTC_SN receives that
            // same value. With TC2 selected, it receives SN_TC2, which may still be null before
            // the first connect.
            CurrentTC_SN = TempCalibSelected == TempCalibSelection.TC1 ? SN_TC1 : SN_TC2;
            // For example, with TC2 selected this gives "Temperature calibration of TC2, SN:". The
            // serial number is shown separately through CurrentTC_SN.
            TcLabel = TcLabelTemplate.Replace("TCx", TempCalibSelected == TempCalibSelection.TC1 ? "TC1" : "TC2");
        }

        /// <summary>
        /// Only leaves calibration mode. No request is sent to the instrument.
        /// </summary>
        private void ExecuteCancelTempCalib()
        {
            // CurrentTC_SN and TcLabel keep their last values; the next ExecuteTempCalib
            // overwrites both.
            TempCalibrationInProgress = false;
        }

        /// <summary>
        /// Resets every bench function for both thermocyclers. It also clears both serial numbers
        /// and all bench selections, then reloads the colors. Instrument-mode results are left
        /// unchanged.
        /// </summary>
        private async void ExecuteGlobalReset()
        {
            try
            {
                // Set before the await, so no other command can start while the reset runs.
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    // Reset all manufacturing functions status
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    // If any ResetFunctionStatus call throws, the remaining resets, the serial
                    // number clears, the selection clears and the refresh below are all skipped.
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);

                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);

                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckTemperatureCompensation, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckTemperatureCompensation, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);

                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckBimetalSafety, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    // Only InStorage results are reset. The four Instrument-mode results keep
                    // their values.
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckBimetalSafety, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);

                    // Each setter also writes an empty serial number to the service, so the stored
                    // values are cleared as well as the displayed ones.
                    SN_TC1 = SN_TC2 = string.Empty;

                    // Bench pressure and holding selections are cleared; the instrument selection
                    // flags are not touched.
                    Pressure_TC1_Bench_Selected = false;
                    Pressure_TC2_Bench_Selected = false;
                    Holding_TC1_Bench_Selected = false;
                    Holding_TC2_Bench_Selected = false;
                    // Setting the calibration flag to false only changes the selection when that
                    // thermocycler is the selected one, so after these two lines the selection is
                    // None.
                    TempCalib_TC1_Bench_Selected = false;
                    TempCalib_TC2_Bench_Selected = false;
                    // TempCtrl and SecurityCtrl selections are cleared too, so the next security
                    // check sends nothing until a thermocycler is chosen again.
                    TempCtrl_TC1_Bench_Selected = false;
                    TempCtrl_TC2_Bench_Selected = false;
                    SecurityCtrl_TC1_Bench_Selected = false;
                    SecurityCtrl_TC2_Bench_Selected = false;

                    // The refresh runs last, so the colors reflect every reset above in one pass.
                    UpdateManufacturingStatus();
                },
                    () =>
                    {
                        ActionInProgress = false;
                    });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteGlobalReset));
            }
            finally
            {
                // Clears the flag even when the wrapper threw and the listener handled the
                // exception.
                ActionInProgress = false;
            }
        }

        /// <summary>
        /// Resets the InStorage pressurization result for Thermocycler1. Of the colors, only
        /// Pressure_TC1_Bench_Color reads that entry.
        /// </summary>
        private async void ExecuteResetTC1PressureCtrlBench()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC1PressureCtrlBench));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the InStorage pressurization result for Thermocycler2, which feeds
        /// Pressure_TC2_Bench_Color.
        /// </summary>
        private async void ExecuteResetTC2PressureCtrlBench()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC2PressureCtrlBench));
            }
            finally 
            {
                ActionInProgress = false;
            }
        }

        /// <summary>
        /// Resets the InStorage pressure holding result for Thermocycler1, which feeds
        /// Holding_TC1_Bench_Color.
        /// </summary>
        private async void ExecuteResetTC1HoldingCtrlBench()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC1HoldingCtrlBench));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the InStorage pressure holding result for Thermocycler2, which feeds
        /// Holding_TC2_Bench_Color.
        /// </summary>
        private async void ExecuteResetTC2HoldingCtrlBench()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC2HoldingCtrlBench));
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        /// <summary>
        /// Resets the Instrument-mode pressurization result for Thermocycler1, which feeds
        /// Pressure_TC1_Instrument_Color.
        /// </summary>
        private async void ExecuteResetTC1PressureCtrlInstrument()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler1, SettingsMode.Instrument);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC1PressureCtrlInstrument));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the Instrument-mode pressurization result for Thermocycler2, which feeds
        /// Pressure_TC2_Instrument_Color.
        /// </summary>
        private async void ExecuteResetTC2PressureCtrlInstrument()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressurization, RoboticModuleName.Thermocycler2, SettingsMode.Instrument);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC2PressureCtrlInstrument));
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        /// <summary>
        /// Resets the Instrument-mode pressure holding result for Thermocycler1, which feeds
        /// Holding_TC1_Instrument_Color.
        /// </summary>
        private async void ExecuteResetTC1HoldingCtrlInstrument()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler1, SettingsMode.Instrument);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC1HoldingCtrlInstrument));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the Instrument-mode pressure holding result for Thermocycler2, which feeds
        /// Holding_TC2_Instrument_Color.
        /// </summary>
        private async void ExecuteResetTC2HoldingCtrlInstrument()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckThermocyclerPressureHolding, RoboticModuleName.Thermocycler2, SettingsMode.Instrument);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC2HoldingCtrlInstrument));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the InStorage temperature compensation result for Thermocycler1, then refreshes
        /// all colors.
        /// </summary>
        private async void ExecuteResetTC1TempCalib()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckTemperatureCompensation, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC1TempCalib));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the InStorage temperature compensation result for Thermocycler2, then refreshes
        /// all colors.
        /// </summary>
        private async void ExecuteResetTC2TempCalib()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckTemperatureCompensation, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC2TempCalib));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the InStorage bimetal safety result for Thermocycler1, which feeds
        /// SecurityCtrl_TC1_Bench_Color.
        /// </summary>
        private async void ExecuteResetTC1SecurityCtrlBench()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckBimetalSafety, RoboticModuleName.Thermocycler1, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC1SecurityCtrlBench));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        /// <summary>
        /// Resets the InStorage bimetal safety result for Thermocycler2, which feeds
        /// SecurityCtrl_TC2_Bench_Color.
        /// </summary>
        private async void ExecuteResetTC2SecurityCtrlBench()
        {
            try
            {
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckBimetalSafety, RoboticModuleName.Thermocycler2, SettingsMode.InStorage);
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteResetTC2SecurityCtrlBench));
            }
            finally
            {
                ActionInProgress = false;
            }
        }
        
        /// <summary>
        /// A synchronous method that hands its work to a background task, so the command returns as
        /// soon as the task is scheduled.
        /// </summary>
        private void ExecuteSecurityControl()
        {
            try
            {
                ActionInProgress = true;
                // The work is started and not awaited, so ActionInProgress stays true until
                // OnActionCompleted clears it. Exceptions thrown inside the task never reach this
                // catch block; the continuation below reports them and clears ActionInProgress.
                Task.Run(() =>
                {
                    // The three conditions are mutually exclusive and give exactly one call. With
                    // neither thermocycler selected, nothing is sent and no completion event will
                    // arrive, so ActionInProgress is cleared at once.
                    if (_securityCtrl_TC1_Bench_Selected && !_securityCtrl_TC2_Bench_Selected)
                        _communicationService.CheckBimetalSafety(
                            new ThermoListPoco
                            {
                                thermoList = new List<ThermoID> { ThermoID.TC1 }
                            });
                    // Example: TC1 unchecked and TC2 checked sends one request whose list holds
                    // only TC2.
                    if (!_securityCtrl_TC1_Bench_Selected && _securityCtrl_TC2_Bench_Selected)
                        _communicationService.CheckBimetalSafety(
                            new ThermoListPoco
                            {
                                thermoList = new List<ThermoID> { ThermoID.TC2 }
                            });
                    // With both boxes checked, a single request carries TC1 then TC2 instead of
                    // two separate requests.
                    if (_securityCtrl_TC1_Bench_Selected && _securityCtrl_TC2_Bench_Selected)
                        _communicationService.CheckBimetalSafety(
                            new ThermoListPoco
                            {
                                thermoList = new List<ThermoID> { ThermoID.TC1, ThermoID.TC2 }
                            });
                    // In this case the flag is cleared from the worker thread, since no request
                    // was sent to end with a completion event.
                    if (!_securityCtrl_TC1_Bench_Selected && !_securityCtrl_TC2_Bench_Selected)
                        ActionInProgress = false;
                }).ContinueWith(t =>
                {
                    // The continuation passes the faulted Task itself to the listener. Because of
                    // OnlyOnFaulted, it runs only when the task threw.
                    ExceptionListener.ManageException(t, nameof(ExecuteSecurityControl));
                    ActionInProgress = false;
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception e)
            {
                // This catch sees only exceptions raised while setting the flag or scheduling the
                // task, not those thrown inside it.
                ExceptionListener.ManageException(e, nameof(ExecuteSecurityControl));
            }

        }

        /// <summary>
        /// Nothing is sent to the instrument here. This action only re-reads the status colors.
        /// </summary>
        private async void ExecuteTempControlBench()
        {
            try
            {
                // The flag covers only the refresh below and is cleared by both the wrapper
                // delegate and the finally block.
                ActionInProgress = true;
                await EnvironmentHelpers.WrapperCore.WrapAsync(() =>
                {
                    UpdateManufacturingStatus();
                }, () =>
                {
                    ActionInProgress = false;
                });
            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteTempControlBench));
            }
            finally
            {
                ActionInProgress = false;
            }
        }

        /// <summary>
        /// Synchronous, like ExecuteSecurityControl: the check itself runs on a background task.
        /// </summary>
        private void ExecutePressureCtrlBench()
        {
            try
            {
                // Set on the calling thread before the task starts, so the command is blocked at
                // once.
                ActionInProgress = true;
                // The task is not awaited, so ActionInProgress stays true until OnActionCompleted
                // clears it when the check ends. The task clears it itself when it sends nothing,
                // and the continuation below reports a failure and clears it.
                Task.Run(() =>
                {
                        // The list is built in TC1, TC2 order from the current selections. If it
                        // is empty, nothing is sent, ActionInProgress is cleared and only the status
                        // is refreshed.
                        var thermoListPoco = new List<ThermoID>();

                        // The property getters are read on the worker thread when the task runs,
                        // not when the command was invoked.
                        if (Pressure_TC1_Bench_Selected)
                            thermoListPoco.Add(ThermoID.TC1);
                        if (Pressure_TC2_Bench_Selected)
                            thermoListPoco.Add(ThermoID.TC2);

                        // Example: TC1 and TC2 both selected sends one InStorage request with the
                        // list TC1, TC2; only TC2 selected sends a list with just TC2.
                        if(thermoListPoco.Count > 0)
                            _communicationService.CheckThermocyclerPressurization(
                                new ThermoListPoco
                                {
                                    thermoList = thermoListPoco
                                }, SettingsMode.InStorage);
                        else
                            ActionInProgress = false;
                    // Runs on the worker thread, so the color setters raise PropertyChanged off
                    // the UI thread.
                    UpdateManufacturingStatus();
                    }).ContinueWith(t =>
                    {
                        // Reached only on failure; a successful run leaves ActionInProgress to
                        // OnActionCompleted or the empty-list branch.
                        ExceptionListener.ManageException(t, nameof(ExecutePressureCtrlBench));
                        ActionInProgress = false;
                    }, TaskContinuationOptions.OnlyOnFaulted);

            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecutePressureCtrlBench));
            }
        }
        private void ExecuteHoldingCtrlBench()
        {
            try
            {
                // Set before scheduling, so the command is gated until the continuation runs.
                ActionInProgress = true;
                // This follows the same pattern as the bench pressurization check: it is not
                // awaited, and the status refresh runs on the worker thread. The holding check
                // runs to its end within the call and raises no completion event, so the
                // continuation clears ActionInProgress when the task ends and reports a failure.
                Task.Run(() =>
                {
                    var thermoListPoco = new List<ThermoID>();

                    // As in the pressurization check, the list is built in TC1, TC2 order from the
                    // bench holding flags.
                    if (Holding_TC1_Bench_Selected)
                        thermoListPoco.Add(ThermoID.TC1);
                    if (Holding_TC2_Bench_Selected)
                        thermoListPoco.Add(ThermoID.TC2);

                    // With an empty list nothing is sent, but the refresh still runs, and the
                    // continuation clears the flag afterward.
                    if (thermoListPoco.Count > 0)
                        _communicationService.CheckThermocyclerPressureHolding(
                            new ThermoListPoco
                            {
                                thermoList = thermoListPoco
                            }, SettingsMode.InStorage);
                    // This refresh runs after CheckThermocyclerPressureHolding returns, so the
                    // holding colors show the result of this run.
                    UpdateManufacturingStatus();
                }).ContinueWith(t =>
                {
                    ExceptionListener.ManageException(t, nameof(ExecuteHoldingCtrlBench));
                    ActionInProgress = false;
                });

            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecutePressureCtrlBench));
            }
        }

        private void ExecutePressureCtrlInstrument()
        {
            try
            {
                // Set on the calling thread before the background work is scheduled.
                ActionInProgress = true;
                // This mirrors the bench pressurization check, but uses SettingsMode.Instrument
                // and the instrument selection flags.
                Task.Run(() =>
               {
                   var thermoListPoco = new List<ThermoID>();

                   if (Pressure_TC1_Instrument_Selected)
                       thermoListPoco.Add(ThermoID.TC1);
                   if (Pressure_TC2_Instrument_Selected)
                       thermoListPoco.Add(ThermoID.TC2);

                   // Example: only the TC1 instrument flag set sends one Instrument-mode request
                   // for TC1. With neither set, the flag is cleared here.
                   if (thermoListPoco.Count > 0)
                       _communicationService.CheckThermocyclerPressurization(
                           new ThermoListPoco
                           {
                               thermoList = thermoListPoco
                           }, SettingsMode.Instrument);
                   else
                       ActionInProgress = false;
                   // Refreshes on the worker thread right after the request is sent, before any
                   // completion event arrives.
                   UpdateManufacturingStatus();
               }).ContinueWith(t =>
               {
                   // Runs only when the task faulted, because of OnlyOnFaulted.
                   ExceptionListener.ManageException(t, nameof(ExecutePressureCtrlInstrument));
                   ActionInProgress = false;
               }, TaskContinuationOptions.OnlyOnFaulted);

            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecutePressureCtrlInstrument));
            }
        }
        private void ExecuteHoldingCtrlInstrument()
        {
            try
            {
                // Set before scheduling; the continuation below clears it when the task ends.
                ActionInProgress = true;
                // This mirrors the bench holding check, but uses SettingsMode.Instrument and the
                // instrument selection flags.
                Task.Run(() =>
                {
                    var thermoListPoco = new List<ThermoID>();

                    if (Holding_TC1_Instrument_Selected)
                        thermoListPoco.Add(ThermoID.TC1);
                    if (Holding_TC2_Instrument_Selected)
                        thermoListPoco.Add(ThermoID.TC2);

                    // An empty list skips the request but still refreshes the colors.
                    if (thermoListPoco.Count > 0)
                        _communicationService.CheckThermocyclerPressureHolding(
                            new ThermoListPoco
                            {
                                thermoList = thermoListPoco
                            }, SettingsMode.Instrument);
                    // Refresh after the Instrument-mode holding call has returned, on the worker
                    // thread.
                    UpdateManufacturingStatus();
                }).ContinueWith(t =>
                {
                    // This continuation has no OnlyOnFaulted option, so it runs after every run of
                    // the task.
                    ExceptionListener.ManageException(t, nameof(ExecuteHoldingCtrlInstrument));
                    ActionInProgress = false;
                });

            }
            catch (Exception e)
            {
                ExceptionListener.ManageException(e, nameof(ExecuteHoldingCtrlInstrument));
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised by the communication service, possibly off the UI thread, so the refresh is
        /// marshalled through the dispatcher because it sets bound properties. This is the point
        /// where a long-running check ends: colors are re-read, the countdown is zeroed and
        /// ActionInProgress is cleared so the command buttons re-enable.
        /// </summary>
        private void OnActionCompleted()
        {
            // Invoke is synchronous, so the raising thread waits until the UI update has finished.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Colors are refreshed first, so by the time ActionInProgress turns false they
                // already show the finished check.
                UpdateManufacturingStatus();
                // The countdown is zeroed through the property so that both RemainingTime and
                // TimeElapsedFormatted notify.
                RemainingTime = TimeSpan.Zero;
                // Cleared last inside the dispatcher call. This is how long-running checks that
                // sent a request leave the busy state.
                ActionInProgress = false;
            });
        }

        #endregion

    }
}
