/*
 * Drives the pressure module manufacturing screen through the injected communication service.
 * Commands reset stored check results, start the tank pressurization and the full pressure
 * up-and-down checks, stop the running action, and import or export parameter files. Check results
 * are read back as InStorage function statuses and shown as green or red colors. A running check
 * sets a 32-minute countdown and busy flags. These are cleared by the service's
 * ManufacturingActionCompleted event, or by the task's continuation if the background call faults.
 * That event is subscribed when a connection is reported, and Dispose removes both subscriptions.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommonData.Data;
using CommonDataEnumTypes;
using CommonData.Managers;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Resources.Helpers;
using WrapperCore = CommonData.Managers.EnvironmentHelpers.WrapperCore;

namespace ServiceSoftware.UserControls;

public class PressureManufacturingViewModel : NotifierBase
{
    private string _SN = "";
    /// <summary>
    /// Backs RemainingTime. The countdown task decrements this field directly, so each tick skips
    /// the setter and does not restart the countdown.
    /// </summary>
    private TimeSpan _timeElapsed = TimeSpan.Zero;
    private Color _tankControl_Color;
    private Color _pressure_TC1_Color;
    private Color _pressure_TC2_Color;
    private bool _actionInProgress;
    private readonly ICommunicationService _communicationService;
    /// <summary>
    /// The previous source is canceled and replaced every time RemainingTime is set.
    /// </summary>
    private CancellationTokenSource? _countdownCts;
    private bool _TC1_Selected;
    private bool _TC2_Selected;
    private bool _isPressureControlRunning;
    private bool _isPressureTankRunning;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ICommand Stop_Command { get; }
    public ICommand ResetPressureTC1_Command { get; }
    public ICommand ResetPressureTC2_Command { get; }
    public ICommand ResetTankControl_Command { get; }
    public ICommand RunPressureControl_Command { get; }
    public ICommand RunTankControl_Command { get; }
    public ICommand GlobalReset_Command { get; }

    /// <summary>
    /// Setting any value, including zero, cancels the running countdown and starts a new one from
    /// that value. With zero the new loop ends at once, which is how completion and fault handling
    /// stop the timer.
    /// </summary>
    public TimeSpan RemainingTime
    {
        get => _timeElapsed;
        set
        {
            _timeElapsed = value;
            Notify(nameof(RemainingTime));
            Notify(nameof(TimeElapsedFormatted));
            StartCountdown();
        }
    }

    public bool IsPressureControlRunning
    {
        get => _isPressureControlRunning;
        set
        {
            // Notification goes through the UI dispatcher because the flag is also cleared from
            // the fault continuation, which may run off the UI thread.
            if (_isPressureControlRunning != value)
            {
                _isPressureControlRunning = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Notify(nameof(IsPressureControlRunning));
                });
            }
        }
    }

    public bool IsPressureTankRunning
    {
        get => _isPressureTankRunning;
        set
        {
            if (_isPressureTankRunning != value)
            {
                _isPressureTankRunning = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Notify(nameof(IsPressureTankRunning));
                });
            }
        }
    }

    /// <summary>
    /// Shows minutes and seconds only, so 32 minutes shows as 32:00 and 95 seconds as 01:35; any
    /// hours part is not shown.
    /// </summary>
    public string TimeElapsedFormatted => _timeElapsed.ToString(@"mm\:ss");

    public bool ActionInProgress
    {
        get => _actionInProgress;
        set
        {
            // Unchanged values are ignored. The repeated clears from WrapAsync's second delegate
            // and from the finally blocks therefore raise at most one notification.
            if (_actionInProgress != value)
            {
                _actionInProgress = value;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Notify(nameof(ActionInProgress));
                });
            }
        }
    }

    public Color TankControl_Color
    {
        get => _tankControl_Color;
        set
        {
            if (_tankControl_Color == value)
                return;

            _tankControl_Color = value;
            Notify();
        }
    }

    public Color Pressure_TC1_Color
    {
        get => _pressure_TC1_Color;
        set
        {
            if (_pressure_TC1_Color == value)
                return;

            _pressure_TC1_Color = value;
            Notify();
        }
    }

    public Color Pressure_TC2_Color
    {
        get => _pressure_TC2_Color;
        set
        {
            if (_pressure_TC2_Color == value)
                return;

            _pressure_TC2_Color = value;
            Notify();
        }
    }

    public string SN
    {
        get => _SN;
        set
        {
            if (_SN == value)
                return;

            _SN = value;
            // Every change is passed to the service as the pressure module serial number
            // parameter. This includes the value just read from the service on connect or import,
            // and the empty string set by the global reset.
            _communicationService.SetManufacturingParameter(new() { myString = "Manufacturing.SerialNumber.PressureModule" }, new() { myString = value });
            Notify();
        }
    }

    /// <summary>
    /// Raises a notification on every set, even when the value is unchanged.
    /// </summary>
    public bool TC1_Selected
    {
        get => _TC1_Selected;
        set
        {
            _TC1_Selected = value;
            Notify();
        }
    }

    public bool TC2_Selected
    {
        get => _TC2_Selected;
        set
        {
            _TC2_Selected = value;
            Notify();
        }
    }

    public PressureManufacturingViewModel(ICommunicationService communicationService)
    {
        _communicationService = communicationService;

        // Every command can always execute; busy state is exposed separately through
        // ActionInProgress.
        ResetPressureTC1_Command = new DelegateCommandLight(ExecuteResetPressureTC1,   () => true);
        ResetPressureTC2_Command = new DelegateCommandLight(ExecuteResetPressureTC2,   () => true);
        RunPressureControl_Command = new DelegateCommandLight(ExecutePressureControl,   () => true);
        GlobalReset_Command = new DelegateCommandLight(ExecuteGlobalReset,    () => true);
        ResetTankControl_Command = new DelegateCommandLight(ExecuteResetTankControl,   () => true);
        RunTankControl_Command = new DelegateCommandLight(ExecuteTankControl,   () => true);
        Stop_Command = new DelegateCommandLight(ExecuteStopCommand,   () => true);

        // The current connection state is applied once before subscribing. An already connected
        // service therefore loads the serial number and hooks completion events without waiting
        // for a change.
        OnConnectionChanged(_communicationService.IsMainServiceActive());
        _communicationService.ConnectionChanged += OnConnectionChanged;
    }

    ~PressureManufacturingViewModel()
    {
        // Finalization runs the same unsubscription as Dispose.
        Dispose();
    }
    
    public void Dispose()
    {
        _communicationService.ConnectionChanged -= OnConnectionChanged;
        _communicationService.ManufacturingActionCompleted -= OnActionCompleted;
    }

    private void OnConnectionChanged(bool connected)
    {
        // On disconnect nothing is unsubscribed. The status refresh below returns early, so the
        // colors keep their last values.
        if (connected)
        {
            SN = _communicationService.GetManufacturingParameter("Manufacturing.SerialNumber.PressureModule");
            _communicationService.ManufacturingActionCompleted += OnActionCompleted;
        }

        UpdateManufacturingStatus();
    }

    private async void ExecuteGlobalReset()
    {
        try
        {
            ActionInProgress = true;
            await WrapperCore.WrapAsync(() =>
            {
                // Clears the InStorage results of all three checks, then the serial number and
                // both thermocouple selections, and refreshes the colors. Clearing the serial also
                // sends the empty value to the service.
                _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckFullPressureUpAndDownTC1, CommonDataEnumTypes.RoboticModuleName.Pressure, SettingsMode.InStorage);
                _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckFullPressureUpAndDownTC2, CommonDataEnumTypes.RoboticModuleName.Pressure, SettingsMode.InStorage);
                _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckTankPressurization, CommonDataEnumTypes.RoboticModuleName.Pressure, SettingsMode.InStorage);
                SN = string.Empty;
                TC1_Selected = TC2_Selected = false;
                UpdateManufacturingStatus();
            }, () => {
                ActionInProgress = false;
            });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExecuteGlobalReset));
        }
        finally
        {
            // ActionInProgress is cleared even when the wrapped work throws and the exception has
            // gone to ExceptionListener. The same pattern is used by the other resets and by
            // import and export.
            ActionInProgress = false;
        }
    }

    private async void ExecuteResetPressureTC1()
    {
        try
        {
            ActionInProgress = true;
            await WrapperCore.WrapAsync(() =>
            {
                _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckFullPressureUpAndDownTC1, CommonDataEnumTypes.RoboticModuleName.Pressure, SettingsMode.InStorage);
                // The refresh makes the TC1 indicator show the reset status straight away.
                UpdateManufacturingStatus();
            }, () => {
                ActionInProgress = false;
            });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExecuteResetPressureTC1));
        }
        finally
        {
            ActionInProgress = false;
        }
    }

    private async void ExecuteResetPressureTC2()
    {
        try
        {
            ActionInProgress = true;
            await WrapperCore.WrapAsync(() =>
            {
                _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckFullPressureUpAndDownTC2, CommonDataEnumTypes.RoboticModuleName.Pressure, SettingsMode.InStorage);
                UpdateManufacturingStatus();
            }, () => {
                ActionInProgress = false;
            });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExecuteResetPressureTC2));
        }
        finally
        {
            ActionInProgress = false;
        }
    }
    
    private async void ExecuteResetTankControl()
    {
        try
        {
            ActionInProgress = true;
            await WrapperCore.WrapAsync(() =>
            {
                _communicationService.ResetFunctionStatus(ManufacturingFunction.CheckTankPressurization, CommonDataEnumTypes.RoboticModuleName.Pressure, SettingsMode.InStorage);
                UpdateManufacturingStatus();
            }, () => {
                ActionInProgress = false;
            });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExecuteResetTankControl));
        }
        finally
        {
            ActionInProgress = false;
        }
    }

    private void ExecuteStopCommand()
    {
        // This method leaves the busy flags and countdown as they are. OnActionCompleted or a
        // faulting check's continuation clears them.
        _communicationService.CancelCurrentAction();
    }

    private void UpdateManufacturingStatus()
    {
        // Without the main service, the colors are left as they are.
        if (!_communicationService.IsMainServiceActive())
            return;

        var manufacturingFunctions = _communicationService.GetManufacturingFunctionsStatus();

        // A check counts as passed only when its first InStorage entry has Status true. A missing
        // entry or a false status shows red; for example, no CheckTankPressurization entry makes
        // TankControl_Color red.
        bool IsFunctionOk(ManufacturingFunction function) 
            => manufacturingFunctions.FirstOrDefault(mf => mf.Function == function && mf.SettingsMode == SettingsMode.InStorage)?.Status == true;

        TankControl_Color = IsFunctionOk(ManufacturingFunction.CheckTankPressurization) ? Colors.Green : Colors.Red;
        Pressure_TC1_Color = IsFunctionOk(ManufacturingFunction.CheckFullPressureUpAndDownTC1) ? Colors.Green : Colors.Red;
        Pressure_TC2_Color = IsFunctionOk(ManufacturingFunction.CheckFullPressureUpAndDownTC2) ? Colors.Green : Colors.Red;
    }

    private void ExecuteTankControl()
    {
        try
        {
            // The countdown and busy flags are set on the calling thread before the check is
            // queued. On success, only OnActionCompleted clears them.
            RemainingTime = TimeSpan.FromMinutes(32);
            ActionInProgress = true;
            IsPressureTankRunning = true;
            // Fire-and-forget: exceptions thrown inside the task are not caught by this try block.
            // No completion event may follow a failed call, so the continuation below reports it
            // and clears the countdown and flags as OnActionCompleted does.
            Task.Run(() =>
            {
                _communicationService.CheckTankPressurization();
            }).ContinueWith(t =>
            {
                ExceptionListener.ManageException(t, nameof(ExecuteTankControl));
                // Setting zero here cancels the 32-minute countdown started above.
                RemainingTime = TimeSpan.Zero;
                ActionInProgress = false;
                IsPressureTankRunning = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExecuteTankControl));
        }
    }

    private void OnActionCompleted()
    {
        // The work runs on the UI dispatcher. Setting RemainingTime to zero cancels the countdown,
        // and both running flags are cleared whichever check finished.
        Application.Current.Dispatcher.Invoke(() =>
        {
            UpdateManufacturingStatus();
            RemainingTime = TimeSpan.Zero;
            ActionInProgress = false;
            IsPressureControlRunning = false;
            IsPressureTankRunning = false;
        });
    }

    /// <summary>
    /// Returns as soon as the loop is queued on the thread pool.
    /// </summary>
    private async void StartCountdown()
    {
        _countdownCts?.Cancel();
        _countdownCts = new CancellationTokenSource();
        var token = _countdownCts.Token;

        _ = Task.Run(async () => {
            try
            {
                while (_timeElapsed > TimeSpan.Zero)
                {
                    // Each pass waits one second, subtracts one second and notifies on the UI
                    // dispatcher, so 32 minutes takes 1920 passes to reach zero. Canceling the
                    // token makes the delay throw TaskCanceledException, which ends the loop
                    // silently.
                    await Task.Delay(1000, token);
                    _timeElapsed = _timeElapsed.Subtract(TimeSpan.FromSeconds(1));
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Notify(nameof(RemainingTime));
                        Notify(nameof(TimeElapsedFormatted));
                    });
                }
            }
            catch (TaskCanceledException)
            {
                // The countdown was canceled.
            }
        });
    }

    private void ExecutePressureControl()
    {
        // At least one thermocouple must be selected. Otherwise an error box is shown and no timer
        // or flag is touched.
        if (!TC1_Selected && !TC2_Selected)
        {
            CustomMessageBox messageBox = new("Error", "Please select at least one Thermo Couple (TC1 and/or TC2) to run the Pressure Control.", string.Empty, MessageButtons.Ok, MessageType.Error);
            messageBox.ShowDialog();
            return;
        }

        try
        {
            RemainingTime = TimeSpan.FromMinutes(32);
            ActionInProgress = true;
            IsPressureControlRunning = true;
            Task.Run(() =>
            {
                // The selections are read when the task runs and become the thermo list: TC1 only
                // gives [TC1], TC2 only gives [TC2], and both give [TC1, TC2].
                if (TC1_Selected && !TC2_Selected)
                {
                    _communicationService.CheckFullPressureUpAndDown(new()
                    {
                        thermoList = [CommonDataEnumTypes.ThermoID.TC1]
                    });
                }
                else if (!TC1_Selected && TC2_Selected)
                {
                    _communicationService.CheckFullPressureUpAndDown(new()
                    {
                        thermoList = [CommonDataEnumTypes.ThermoID.TC2]
                    });
                }
                else if (TC1_Selected && TC2_Selected)
                {
                    _communicationService.CheckFullPressureUpAndDown(new()
                    {
                        thermoList = [CommonDataEnumTypes.ThermoID.TC1, CommonDataEnumTypes.ThermoID.TC2]
                    });
                }
            }).ContinueWith(t =>
            {
                // No completion event may follow a failed call, so the countdown and flags are
                // cleared here as OnActionCompleted does.
                ExceptionListener.ManageException(t, nameof(ExecutePressureControl));
                // Setting zero here stops the countdown started above, matching what the
                // completion event would do.
                RemainingTime = TimeSpan.Zero;
                ActionInProgress = false;
                IsPressureControlRunning = false;
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExecutePressureControl));
        }
    }

    internal async void ImportParameters(string fullName)
    {
        try
        {
            ActionInProgress = true;
            await WrapperCore.WrapAsync(() =>
            {
                _communicationService.ImportPressureParameters(fullName);
                // After the import, the selections are cleared, the colors refreshed and the
                // serial number read back from the service. A changed serial goes through the SN
                // setter, which sends it to the service again.
                TC1_Selected = false;
                TC2_Selected = false;
                UpdateManufacturingStatus();
                SN = _communicationService.GetManufacturingParameter("Manufacturing.SerialNumber.PressureModule");
            }, () => {
                ActionInProgress = false;
            });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ImportParameters));
        }
        finally
        {
            ActionInProgress = false;
        }
    }

    internal async void ExportParameters(string fullName)
    {
        try
        {
            ActionInProgress = true;
            await WrapperCore.WrapAsync(() =>
            {
                // Only exports; selections, colors and the serial number are left unchanged.
                _communicationService.ExportPressureParameters(fullName);
            }, () => {
                ActionInProgress = false;
            });
        }
        catch (Exception ex)
        {
            ExceptionListener.ManageException(ex, nameof(ExportParameters));
        }
        finally
        {
            ActionInProgress = false;
        }
    }
}
