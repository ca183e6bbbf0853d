/*
 * Plugs the robotic subsystem into a host that calls Register, LoadSpecific, Start and Dispose.
 * Register stores the container and lets both bootstrappers add their services. LoadSpecific must
 * come after it, since it initialises the bootstrappers against that stored container, loads the
 * database and subscribes three handlers that Dispose later detaches. Start resolves the
 * instrument and runs its startup checks before starting it.
 */
using ILibraries.BaseClass;
using ILibraries.Parameters;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using Robotic.Communication;
using DalFacade.Library.Interfaces;
using Robotic.Optical;
using CommonData.Interfaces;
using Robotic.IMF;
using Robotic.License;
using CommonData.Data;
using System;
using System.Diagnostics;

namespace Robotic.Library
{
    public class RoboticLibrary : LibraryWithParameters<DatabaseParameter>
    {
        #region Fields

        private readonly RoboticBoot _roboticBoot = new();
        private readonly RoboticCommunicationBoot _roboticCommunicationBoot = new();
        private IInjectionContainer? _container;
        private IGlobalInstrument? _instrument;
        private IIMF? _imf;
        /// <summary>
        /// Keeps serial-number-triggered LoadFile calls from overlapping one another.
        /// </summary>
        private readonly object _lock = new object();

        #endregion

        #region Methods

        public override void Register(IInjectionContainer container)
        {
            _container = container;
            _roboticBoot.Register(container);
            _roboticCommunicationBoot.Register(container);
        }

        protected override void LoadSpecific(DatabaseParameter databaseParameter)
        {
            _roboticBoot.Initialize(_container);
            _roboticCommunicationBoot.Initialize(_container);
            _container?.Resolve<IDalRoboticLoader>().Load(databaseParameter);
            // These subscriptions rely on Register having stored the container first.
            _container!.Resolve<IDalSqlLiteLoader>().OnFileLoaded += OnFileLoaded;
            _container.Resolve<ICameraModule>().CameraInfoVersionLoaded += OnCameraInfoVersionLoaded;
            _container.Resolve<IGlobalInstrument>().SerialNumberChanged += OnSerialNumberChanged;
        }

        private void OnSerialNumberChanged(string newSN)
        {
            // A failed reload is only traced, so a serial number change never passes an exception
            // back to whatever raised the event.
            try
            {
                lock (_lock)
                {
                    _container!.Resolve<IDalSqlLiteLoader>().LoadFile(newSN);
                }
            }
            catch (Exception)
            {
                Trace.TraceInformation("Failed to create new logfile on SerialNumber changing");
            }
        }

        public override void Start(IInjectionContainer container)
        {
            _instrument = container.Resolve<IGlobalInstrument>();
            _imf = container.Resolve<IIMF>();
            try
            {
                // The checks run in this order, and the first exception skips every later step,
                // including Start. The license is read from the handle's path using its Cyphered
                // flag, deserialised, and then shared with the IMF.
                _instrument.RetrieveInstrumentMode();
                _instrument.CheckParametersFileLoaded();
                var licenseHandle = container.Resolve<ILicenseHandle>();
                _instrument.License = LicenseInfo.DeserializeLicenseFile(LicenseInfo.ReadLicenseFile(licenseHandle.LicenseFilePath(), licenseHandle.Cyphered()));
                _instrument.CheckLicenseFile();
                _imf.LicenseInfos = _instrument.License;
                _instrument.CheckDisabledElectronicBoards();
                _instrument.RetrieveAllBoardFirmwareVersions();

                _instrument?.PurgeLogFiles();
                _instrument.Start();
            }
            catch (Exception ex)
            {
                // The failure is reported first and Stop is then attempted. Any error from Stop is
                // swallowed, so only the original exception is notified.
                _instrument.NotifyException(ex);
                try { _instrument.Stop(); }
                catch { }
            }
        }

        public override void Dispose()
        {
            // With no container, no handlers can have been subscribed, so there is nothing to
            // detach.
            if (_container != null)
            {
                _container.Resolve<ICameraModule>().CameraInfoVersionLoaded -= OnCameraInfoVersionLoaded;
                _container.Resolve<IDalSqlLiteLoader>().OnFileLoaded -= OnFileLoaded;
                _container.Resolve<IGlobalInstrument>().SerialNumberChanged -= OnSerialNumberChanged;
            }
        }

        #endregion

        #region Properties

        public override CommonDataEnumTypes.LibraryName Name => CommonDataEnumTypes.LibraryName.Robotic;

        #endregion

        #region Callbacks

        /// <summary>
        /// Handles the loader's OnFileLoaded event. The purge is skipped until Start has set
        /// _instrument.
        /// </summary>
        void OnFileLoaded()
        {
            OnCameraInfoVersionLoaded();
            _instrument?.PurgeLogFiles();
        }

        private void OnCameraInfoVersionLoaded()
        {
            Trace.TraceInformation("QX700 Controller informations", new[] { $"{_container!.Resolve<IMetaDataInstrument>()}" });

        }
        #endregion
    }
}
