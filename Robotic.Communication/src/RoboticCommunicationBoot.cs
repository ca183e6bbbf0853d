/*
 * Wires the communication layer into the dependency-injection container. Register maps each of
 * twelve communication interfaces to its Server* implementation with a singleton lifetime.
 * Initialize then resolves all twelve and stores them in fields. Because the lifetimes are
 * singletons, the instance resolved here is the same one every other consumer of that interface
 * receives. Resolution depends on the mappings from Register being in place.
 */
using CommunicationInterfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;
using System.Diagnostics;

namespace Robotic.Communication
{
    public class RoboticCommunicationBoot : BootStrapperCore
    {
        /// <summary>
        /// Hold the instances resolved in Initialize for as long as this boot object lives.
        /// </summary>
        private IRobotCommunication                 _robotCommunication;
        private IPressureCommunication              _pressureCommunication;
        private IThermoCommunication                _thermoCommunication;
        private IGlobalInstrumentCommunication      _globalInstrumentCommunication;
        private IOpticalCommunication               _opticalCommunication;
        private ILoadingModuleCommunication         _loadingModuleCommunication;
        private IIMFCommunication                   _imfCommunication;
        private ILedsBlockCommunication             _ledsBlockCommunication;
        private IAxisDriverCommunication            _axisDriverCommunication;
        private IBoardDriverCommunication           _boardDriverCommunication;
        private IPowerMeterCommunication            _powerMeterCommunication;
        private IManufacturingCommunication         _manufacturingCommunication;

        /// <summary>
        /// Only declares mappings and constructs no implementation here, so an unresolvable
        /// constructor dependency of a Server* class shows up later, when Initialize resolves it.
        /// </summary>
        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IPressureCommunication                 , ServerPressure>                 (LifeTime.Singleton);
            container.Register<IRobotCommunication                    , ServerRobot>                    (LifeTime.Singleton);
            container.Register<IThermoCommunication                   , ServerThermo>                   (LifeTime.Singleton);
            container.Register<IGlobalInstrumentCommunication         , ServerGlobalInstrument>         (LifeTime.Singleton);
            container.Register<IOpticalCommunication                  , ServerOptical>                  (LifeTime.Singleton);
            container.Register<ILoadingModuleCommunication            , ServerLoading>                  (LifeTime.Singleton);
            container.Register<IIMFCommunication                      , ServerIMF>                      (LifeTime.Singleton);
            container.Register<ILedsBlockCommunication                , ServerLedsBlock>                (LifeTime.Singleton);
            container.Register<IAxisDriverCommunication               , ServerAxisDriver>               (LifeTime.Singleton);
            container.Register<IBoardDriverCommunication              , ServerBoardDriver>              (LifeTime.Singleton);
            container.Register<IPowerMeterCommunication               , ServerPowerMeter>               (LifeTime.Singleton);
            container.Register<IManufacturingCommunication            , ServerManufacturing>            (LifeTime.Singleton);
        }


        public override void Initialize(IInjectionContainer container)
        {
            Trace.TraceInformation($"RoboticCommunicationBoot Initialize");

            // If a singleton has not been created yet, Resolve runs its constructor. For
            // ServerGlobalInstrument this is where event forwarding starts. A constructor that
            // throws stops Initialize partway and leaves the later fields unset.
            _robotCommunication           = container.Resolve<IRobotCommunication>();
            _pressureCommunication        = container.Resolve<IPressureCommunication>();
            _thermoCommunication          = container.Resolve<IThermoCommunication>();
            _globalInstrumentCommunication= container.Resolve<IGlobalInstrumentCommunication>();
            _opticalCommunication         = container.Resolve<IOpticalCommunication>();
            _loadingModuleCommunication   = container.Resolve<ILoadingModuleCommunication>();
            _imfCommunication             = container.Resolve<IIMFCommunication>();
            _ledsBlockCommunication       = container.Resolve<ILedsBlockCommunication>();
            _axisDriverCommunication      = container.Resolve<IAxisDriverCommunication>();
            _boardDriverCommunication     = container.Resolve<IBoardDriverCommunication>();
            _powerMeterCommunication      = container.Resolve<IPowerMeterCommunication>();
            _manufacturingCommunication   = container.Resolve<IManufacturingCommunication>();
        }
    }
}
