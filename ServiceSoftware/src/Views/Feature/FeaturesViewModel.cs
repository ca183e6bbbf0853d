/*
 * Keeps the list of features the communication service reports as in fault in step with that
 * service. The constructor applies the current connection state, then subscribes to connection,
 * main service status and feature status events. A connection to the service or any feature status
 * change reloads the fault list, while a service status change only updates the active flag.
 * Dispose removes the same three subscriptions. The acknowledge command passes a feature to the
 * service, and the service also decides whether that feature is acknowledgeable.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceProcess;
using System.Windows;
using CommonData.EnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.WPF.Core;
using GalvoTro.WPF.Core.Commands;
using ServiceSoftware.Interfaces;

namespace ServiceSoftware.Views.Feature
{
    public class FeaturesViewModel : NotifierBase, IDisposable
    {
        #region Fields
        private readonly ICommunicationService _communicationService;
        private bool _isMainServiceActived;
        private ObservableCollection<FeaturePoco> _featuresListInFault;
        #endregion Fields

        #region Constructor

        public FeaturesViewModel(ICommunicationService communicationService)
        {
            // The collection is created before the first connection check, so the bound list is
            // not null even when the service is disconnected.
            FeaturesListInFault = new ObservableCollection<FeaturePoco>();

            _communicationService = communicationService;

            // Applies the current state once, so a service that is already connected fills the
            // list without waiting for an event.
            OnConnectionChanged(_communicationService.IsMainServiceActive());

            //Subscribing to communication service events
            _communicationService.ConnectionChanged += OnConnectionChanged;
            _communicationService.MainServiceStatusChanged += OnMainServiceStatusChanged;
            _communicationService.FeatureStatusChanged += NotifyFeatureStatusChanged;

            // CanAcknowledgeCommand asks the service about the feature each time it is evaluated,
            // rather than reading the cached list.
            AcknowledgeCommand = new DelegateCommandLight<CommonDataEnumTypes.Features>(ExecuteAcknowledge, CanAcknowledgeCommand);
        }
        #endregion Constructor

        #region NavigableView methods

        /// <summary>
        /// Removes exactly the handlers the constructor added, so the service no longer holds this
        /// view model through them.
        /// </summary>
        public void Dispose()
        {
            _communicationService.ConnectionChanged -= OnConnectionChanged;
            _communicationService.MainServiceStatusChanged -= OnMainServiceStatusChanged;
            _communicationService.FeatureStatusChanged -= NotifyFeatureStatusChanged;
        }

        #endregion NavigableView methods
        #region Commands

        public IDelegateCommandLight AcknowledgeCommand { get; }

        #endregion Commands

        #region Properties
        /// <summary>
        /// Written by both connection and service status events, so the last event received wins.
        /// </summary>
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
                Notify("IsMainServiceActived");
            }
        }
        public ObservableCollection<FeaturePoco> FeaturesListInFault
        {
            get { return _featuresListInFault; }
            set
            {
                if (_featuresListInFault == value)
                {
                    return;
                }

                _featuresListInFault = value;
                Notify("FeaturesListInFault");
            }
        }
        #endregion Properties
        #region Communications event handlers
        private void OnMainServiceStatusChanged(ServiceControllerStatus status)
        {
            // Any status other than Running, such as Stopped or StartPending, counts as inactive.
            IsMainServiceActived = status == ServiceControllerStatus.Running;
        }

        private void OnConnectionChanged(bool connected)
        {
            // A disconnect only clears the flag, and the last fault list stays as it was.
            IsMainServiceActived = connected;
            if (connected)
            {
                UpdateFeatureList();
            }
        }
        private void UpdateFeatureList()
        {
            // Builds a fresh collection and replaces the whole property, which raises one change
            // notification instead of one per added item.
            var asynchService = new ObservableCollection<FeaturePoco>();
            foreach (var item in _communicationService.GetFeatures(CommonDataEnumTypes.FeatureStatus.InFault))
            {
                asynchService.Add(item);
            }
            // Invoke runs the assignment synchronously on the UI dispatcher, so the bound property
            // changes on the UI thread whichever thread called this method.
            Application.Current.Dispatcher.Invoke(() => { FeaturesListInFault = asynchService; });

        }
        #endregion Communications event handlers

        #region Command methods (executing/CanExecuting methods)

        void ExecuteAcknowledge(CommonDataEnumTypes.Features feature)
        {
            _communicationService.AcknowledgeFeatureInFault(feature);
        }

        bool CanAcknowledgeCommand(CommonDataEnumTypes.Features feature)
        {
            return _communicationService.GetFeature(feature).Acknowledgeable;
        }
        #endregion Command methods (executing/CanExecuting methods)

        #region Others
        /// <summary>
        /// The received feature is ignored, and the whole fault list is fetched again from the
        /// service.
        /// </summary>
        private void NotifyFeatureStatusChanged(FeaturePoco featurePoco)
        {
            // Update feature list view
            UpdateFeatureList();
        }
        #endregion Others

    }
}
