/*
 * Plugs the data-access layer into the injection container as one library, passing each lifecycle
 * call to three bootstrappers for the SQLite log, supervision and robotic stores. Register must
 * run before Load<T>, because Load<T> calls Initialize on the same bootstrappers in the same list
 * order. The parameterless Load and Dispose do nothing, and Start only writes a trace line.
 */
using DalFacade.Library.Helper;
using ILibraries;
using ILibraries.Parameters;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using System.Diagnostics;

namespace DalFacade.Library
{
    public class DalFacadeLibrary : ILibrary
    {
        /// <summary>
        /// The order of this list sets the order of both registration and initialization.
        /// </summary>
        private readonly List<IBootstrapperCore> _bootstrapperCores = new List<IBootstrapperCore>
        {
            new DalSqlLiteBoot(),
            new DalSupervisionBoot(),
            new DalRoboticBoot(),
        };

        public void Register(IInjectionContainer container)
        {
            foreach (var item in _bootstrapperCores)
            {
                item.Register(container);
            }
        }

        public void Load(IInjectionContainer container)
        {
        }

        /// <summary>
        /// The parameter is never read; it only selects this overload, which runs initialization.
        /// </summary>
        public void Load<T>(IInjectionContainer container, T parameter)
            where T : class, ILibraryWithParameters
        {
            Trace.TraceInformation("DalFacadeLibrary: Loading started with parameters.");

            foreach (var item in _bootstrapperCores)
            {
                Trace.TraceInformation($"{item.GetType()}: Loading started with parameters.");
                item.Initialize(container);
                Trace.TraceInformation($"{item.GetType()}: Loading done.");
            }

            Trace.TraceInformation("DalFacadeLibrary: Loading done.");
        }

        public void Start(IInjectionContainer container)
        {
            Trace.TraceInformation("DalFacadeLibrary: Start.");
        }

        public void Dispose()
        {
        }

        #region Properties

        public CommonDataEnumTypes.LibraryName Name => CommonDataEnumTypes.LibraryName.DalFacade;

        #endregion Properties
    }
}
