/*
 * View model for the power meter panel. Its connect, disconnect and read commands delegate to the
 * communication service. All three commands are enabled by the optical view model's image-capture
 * predicate. The selected wavelength is sent to the device on change, but only while it is
 * connected. Connecting also sends the current wavelength, so a value picked beforehand still
 * takes effect. Readings land in PowerMeterValue, which is reset to 0 on disconnect.
 */
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;
using System.Collections.ObjectModel;

namespace ServiceSoftware.Views.Optical
{
    class PowerMeterViewModel: NotifierBase
    {
        private readonly OpticalViewModel _opticalViewModel;
        private readonly ICommunicationService _communicationService;
        private double _waveLength;
        private double _powerMeterValue;
        /// <summary>
        /// Created once per view model and never replaced; exposed read-only through WavesLength as
        /// the preset choices.
        /// </summary>
        private WavesLength _wavesLentgh = new WavesLength();
        public IDelegateCommandLight ConnectPowerMeterCommand { get; }
        public IDelegateCommandLight DisconnectPowerMeterCommand { get; }
        public IDelegateCommandLight ReadPowerMeterCommand { get; }
        public double WaveLength
        {
            get => _waveLength;
            set
            {
                // The equality check skips both the change notification and the device write when
                // the same wavelength is set again.
                if (value != _waveLength)
                {
                    _waveLength = value;
                    Notify(nameof(WaveLength));
                    // While disconnected the value is only stored; ExecuteConnectPowerMeterCommand
                    // sends it later. If nothing was selected, that is 0.
                    if(_communicationService.IsPowerMeterConnected())
                        _communicationService.SetWaveLength(_waveLength);
                }
            }
        }
        public WavesLength WavesLength => _wavesLentgh;

        public double PowerMeterValue
        {
            get => _powerMeterValue;
            set
            {
                if (value != _powerMeterValue)
                {
                    _powerMeterValue = value;
                    Notify(nameof(PowerMeterValue));
                }
            }
        }

        public PowerMeterViewModel(OpticalViewModel opticalViewModel, ICommunicationService communicationService)
        {
            _opticalViewModel = opticalViewModel;
            _communicationService = communicationService;
            // The three commands share one can-execute predicate, so the power meter buttons are
            // enabled exactly when image capture is.
            ConnectPowerMeterCommand = new DelegateCommandLight(ExecuteConnectPowerMeterCommand, _opticalViewModel.CanExecuteCaptureImage);
            DisconnectPowerMeterCommand = new DelegateCommandLight(ExecuteDisconnectPowerMeterCommand, _opticalViewModel.CanExecuteCaptureImage);
            ReadPowerMeterCommand = new DelegateCommandLight(ExecuteReadPowerMeterCommand, _opticalViewModel.CanExecuteCaptureImage);
        }

        private void ExecuteConnectPowerMeterCommand()
        {
            _communicationService.ConnectPowerMeter();
            // The stored wavelength is pushed right after connecting, because setter changes made
            // while disconnected never reached the device.
            _communicationService.SetWaveLength(WaveLength);
        }
        private void ExecuteDisconnectPowerMeterCommand()
        {
            _communicationService.DisconnectPowerMeter();
            // Zeroing the reading keeps the display from showing a stale value once the meter is
            // disconnected.
            PowerMeterValue = 0;
        }
        private void ExecuteReadPowerMeterCommand()
        {
            // Assigning through the property raises a notification only when the new reading
            // differs from the last one.
            PowerMeterValue = _communicationService.ReadPower();
        }
    }

    /// <summary>
    /// A preset list of seven wavelengths in insertion order; 527 appears both second and last.
    /// </summary>
    class WavesLength : ObservableCollection<double>
    {
        public WavesLength()
        {
            Add(470);
            Add(527);
            Add(545);
            Add(575);
            Add(634);
            Add(670);
            Add(527);
        }
    }
}
