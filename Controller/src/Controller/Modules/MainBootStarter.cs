using System;
using System.Diagnostics;
using GalvoTro.Injection.Containers;
using GalvoTro.Injection.Containers.Implementation;

namespace Controller.Modules
{
    /// <summary>
    /// Main class to create main container implementation
    /// </summary>
    public class MainBootStarter : IDisposable
    {
        /// <summary>
        /// Instance of the current injection container
        /// </summary>
        public IInjectionContainer Container;

        /// <summary>
        /// Instance of main bootstrapper
        /// </summary>
        public IMainBootStrapper MainBootStrapper;

        /// <summary>
        /// Start service from main
        /// </summary>
        public void Start()
        {
            Container = new InjectionContainer();

            //specific due to server stuff 
            MainBootStrapper = this.MainBootStrapper ?? new MainBootStrapper(Container, new MainLoader());
            

            //MainContainerServices.MainLoader add all implementations required
            MainBootStrapper.AddLibrary(new Logger.Library.LoggerLibrary());
            MainBootStrapper.AddLibrary(new Parameters.Library.ParametersLibrary());
            MainBootStrapper.AddLibrary(new DalFacade.Library.DalFacadeLibrary());
            MainBootStrapper.AddLibrary(new Controller.Communication.QX700InstrumentControllerCommunicationLibrary());
            MainBootStrapper.AddLibrary(new ErrorManager.Library.ErrorManagerLibrary());
            MainBootStrapper.AddLibrary(new Supervision.Library.SupervisionLibrary());
            MainBootStrapper.AddLibrary(new Robotic.Library.RoboticLibrary());
            MainBootStrapper.AddLibrary(new Simulation.Library.SimulationLibrary());
            MainBootStrapper.AddLibrary(new Business.Library.BusinessLibrary());
            MainBootStrapper.AddLibrary(new FeaturesLibrary.FeatureLibrary());
            
            MainBootStrapper.RegisterLibraries();
            MainBootStrapper.LoadLibraries();
            Trace.TraceInformation("MainBootStarter-Start QX700InstrumentController");
            MainBootStrapper.StartLibraries();
        }

        /// <summary>
        /// Destroy current container instance
        /// </summary>
        public void Dispose()
        {
            MainBootStrapper?.Dispose();
            Container?.Dispose();
        }
    }
}
