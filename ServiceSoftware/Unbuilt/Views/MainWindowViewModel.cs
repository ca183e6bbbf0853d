/*
 * Holds the main window's status: whether the main service is connected, the instrument state and
 * mode, the most severe faulted feature level, and two LED colors derived from them. The
 * constructor reads the current connection state, then subscribes to five ICommunicationService
 * events whose handlers update these properties. CloseWindows removes those subscriptions and
 * disconnects, so it must run when the window closes. Setters notify only on real changes, and
 * both commands can run only while the service is active.
 */
using CommonDataEnumTypes;
using CommunicationPocos;
using ServiceSoftware.Interfaces;
using ServiceSoftware.Views.Feature;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using GalvoTro.WPF.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Media;

namespace ServiceSoftware.Views
{
    internal class MainWindowViewModel : NotifierBase
    {
        private readonly ICommunicationService _communicationService;
        private string _version;
        private bool _isMainServiceActived;
        private InstrumentState _instrumentState;
        private InstrumentMode _instrumentMode;
        private Color _color;
        private Color _colorFeaturesStatus;
        /// <summary>
        /// Most severe faulted feature level; 0 means no faulted feature, 1 shows red and any other
        /// value orange.
        /// </summary>
        private int _highestFeatureLevel;

        public IDelegateCommandLight OpenFeatureView { get; }
        public IDelegateCommandLight InitializeAllCommand { get; }

        public Color LedLightStatusColor
        {
            get => _color;
            set
            {
                if (_color == value)
                    return;
                _color = value;
                Notify(nameof(LedLightStatusColor));
            }
        }

        public Color LedLightFeaturesStatusColor
        {
            get => _colorFeaturesStatus;
            set
            {
                if (_colorFeaturesStatus == value)
                    return;
                _colorFeaturesStatus = value;
                Notify(nameof(LedLightFeaturesStatusColor));
            }
        }

        public int HighestFeatureLevel
        {
            get => _highestFeatureLevel;
            set
            {
                if (_highestFeatureLevel == value)
                    return;
                _highestFeatureLevel = value;
                UpdateLedLightStatusColor();
                Notify(nameof(HighestFeatureLevel));
            }
        }

        public InstrumentState InstrumentState
        {
            get => _instrumentState;
            set
            {
                if (value == _instrumentState)
                    return;
                _instrumentState = value;
                Notify(nameof(InstrumentState));
            }
        }

        public InstrumentMode InstrumentMode
        {
            get => _instrumentMode;
            set
            {
                if (_instrumentMode == value)
                    return;
                _instrumentMode = value;
                Notify(nameof(InstrumentMode));
            }
        }

        public ILeftDrawerNavigator LeftDrawerNavigator { get; }
        public IMenuAdapterHolder MenuAdapterHolder { get; }
        public IInformationBar InformationBar { get; }

        public string Version
        {
            get => _version;
            set
            {
                if (_version == value)
                    return;
                _version = value;
                Notify(nameof(Version));
            }
        }

        public bool IsMainServiceActived
        {
            get => _isMainServiceActived;
            set
            {
                if (_isMainServiceActived == value)
                    return;
                _isMainServiceActived = value;
                UpdateLedLightStatusColor();
                Notify(nameof(IsMainServiceActived));
            }
        }

        public MainWindowViewModel(ILeftDrawerNavigator leftDrawerNavigator, ICommunicationService communicationService, IMenuAdapterHolder menuAdapterHolder, IInformationBar informationBar)
        {
            LeftDrawerNavigator = leftDrawerNavigator;
            _communicationService = communicationService;
            MenuAdapterHolder = menuAdapterHolder;
            InformationBar = informationBar;
            Trace.TraceInformation("ServiceSoftware Launched");
            // The version text comes from the entry assembly's file version attribute; with no
            // entry assembly this throws InvalidOperationException.
            var attribute = (AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly() ?? throw new InvalidOperationException(), typeof(AssemblyFileVersionAttribute));
            // Assigned to the field without notifying, since nothing is bound yet during
            // construction.
            _version = $"v{attribute.Version}";

            InitializeAllCommand = new DelegateCommandLight(ExecuteInitializeAll, CanExecuteCommand);
            OpenFeatureView = new DelegateCommandLight(ExecuteOpenFeatureView, CanExecuteCommand);

            // Syncs with the service's current state before subscribing. The explicit color update
            // is still needed: if the service is inactive, IsMainServiceActived stays false, its
            // setter returns early, and the colors would keep their default value instead of red
            // and gray.
            OnConnectionChanged(_communicationService.IsMainServiceActive());
            UpdateLedLightStatusColor();

            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.InstrumentStateChanged += OnInstrumentStateChanged;
            _communicationService.InstrumentModeChanged += OnInstrumentModeChanged;
            _communicationService.FeatureStatusChanged += OnFeaturesStatusChanged;
        }

        /// <summary>
        /// Shared by both commands: they can run only while the main service is active.
        /// </summary>
        private bool CanExecuteCommand()
        {
            return _isMainServiceActived;
        }

        private void ExecuteInitializeAll()
        {
            _communicationService.InitializeAllModules();
        }

        private void ExecuteOpenFeatureView()
        {
            MenuAdapterHolder.RequestMainPanelNavigation<FeaturesView>();
        }

        internal void CloseWindows()
        {
            if (IsMainServiceActived)
            {
                _communicationService.StopVideoStream();
            }

            // Forcing Stopped sets IsMainServiceActived to false, turning the LEDs red and gray,
            // before the handlers are removed; removing them before Disconnect keeps any events
            // raised while disconnecting from reaching this view model.
            OnMainServiceStatusChanged(ServiceControllerStatus.Stopped);
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.InstrumentStateChanged -= OnInstrumentStateChanged;
            _communicationService.InstrumentModeChanged -= OnInstrumentModeChanged;
            _communicationService.FeatureStatusChanged -= OnFeaturesStatusChanged;
            _communicationService.Disconnect();
        }

        private void OnConnectionChanged(bool connected)
        {
            IsMainServiceActived = connected;
            // When disconnected, the service's values are replaced by NoState and Idle; the
            // feature level is left as is, since the features LED shows gray anyway while
            // inactive.
            InstrumentState = connected ? _communicationService.InstrumentState : InstrumentState.NoState;
            InstrumentMode = connected ? _communicationService.InstrumentMode : InstrumentMode.Idle;

            if (connected)
            {
                var featuresInFault = _communicationService.GetFeatures(FeatureStatus.Fault);
                HighestFeatureLevel = GetHighestFeatureLevel(featuresInFault);
            }

            // The commands' availability depends on IsMainServiceActived, which was just set
            // above.
            InitializeAllCommand.RaiseCanExecuteChanged();
            OpenFeatureView.RaiseCanExecuteChanged();
        }

        private void OnMainServiceStatusChanged(ServiceControllerStatus status)
        {
            // Only Running counts as active; every other status, pending ones included, turns the
            // service LED red.
            IsMainServiceActived = status == ServiceControllerStatus.Running;
        }

        private void OnInstrumentStateChanged(InstrumentPoco instrumentPoco)
        {
            // Null payloads are ignored, so the last known state stays shown.
            if (instrumentPoco == null)
                return;
            InstrumentState = instrumentPoco.InstrumentState;
        }

        private void OnInstrumentModeChanged(InstrumentPoco instrumentPoco)
        {
            if (instrumentPoco == null)
                return;
            InstrumentMode = instrumentPoco.InstrumentMode;
        }

        /// <summary>
        /// The argument isn't used; the whole fault list is fetched again, so the level reflects
        /// all faulted features, not just the one that changed. Colors are updated here even when
        /// the level is unchanged; the color setters skip equal values, so nothing extra is
        /// notified then.
        /// </summary>
        private void OnFeaturesStatusChanged(FeaturePoco featurePoco)
        {
            List<FeaturePoco> featuresInFault = _communicationService.GetFeatures(FeatureStatus.Fault);
            HighestFeatureLevel = GetHighestFeatureLevel(featuresInFault);
            UpdateLedLightStatusColor();
        }

        /// <summary>
        /// Returns the smallest Level among faulted features, the lowest number counting as most
        /// severe. Example: levels 3 and 1 give 1 (red); levels 2 and 3 give 2 (orange); an empty
        /// list leaves int.MaxValue, which maps to 0 (green).
        /// </summary>
        private int GetHighestFeatureLevel(List<FeaturePoco> featuresInFault)
        {
            var highestSeverity = int.MaxValue;
            foreach (FeaturePoco feature in featuresInFault)
            {
                highestSeverity = Math.Min(highestSeverity, (int)feature.Level);
            }

            if (highestSeverity == int.MaxValue)
            {
                highestSeverity = 0;
            }

            return highestSeverity;
        }

        private void UpdateLedLightStatusColor()
        {
            LedLightStatusColor = _isMainServiceActived ? Colors.Green : Colors.Red;
            // Features LED: gray while the service is inactive, otherwise green for level 0, red
            // for 1 and orange for any other level.
            LedLightFeaturesStatusColor = _isMainServiceActived ? _highestFeatureLevel == 0 ? Colors.Green : _highestFeatureLevel == 1 ? Colors.Red : Colors.Orange : Colors.Gray;
        }
    }
}
