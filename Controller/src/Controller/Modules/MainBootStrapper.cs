using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CommonData;
using ILibraries;
using GalvoTro.Injection.Containers;

namespace Controller.Modules
{
    /// <summary>
    /// Define class MainBootStrapper
    /// </summary>
    public class MainBootStrapper : IMainBootStrapper
    {
        #region Private members

        /// <summary>
        /// Instance of the current injection container
        /// </summary>
        private readonly IInjectionContainer _container;

        /// <summary>
        /// Instance of the current IMainLoader implementation
        /// </summary>
        private readonly IMainLoader _initializer;
        
        /// <summary>
        /// Define an internal dictionary of the mapped implementations (key->NameConst,value->Implementation)
        /// defined in the MainContainerServices.MainBoot
        /// </summary>
        private readonly Dictionary<CommonDataEnumTypes.LibraryName, ILibrary> _libraries;

        /// <summary>
        /// Defines if BootStrapper instance is already disposed
        /// </summary>
        private bool _disposed;
        #endregion


        #region Constructor
        /// <summary>
        /// Create new MainBootStrapper instance
        /// </summary>
        /// <param name="container">IInjectionContainer implementation</param>
        /// <param name="initializer">IMainLoader implementation</param>
        public MainBootStrapper(IInjectionContainer container, IMainLoader initializer)
        {
            _container = container;
            _initializer = initializer;
            _libraries = new Dictionary<CommonDataEnumTypes.LibraryName, ILibrary>();
        }
        #endregion

        #region Destructor

        /// <summary>
        /// Destructor MainBootStrapper
        /// </summary>
        ~MainBootStrapper()
        {
            Dispose(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add library to dictionary
        /// </summary>
        /// <param name="library">Library</param>
        /// <returns>true for added , false for rejected</returns>
        public bool AddLibrary(ILibrary library)
        {
            return _libraries.TryAdd(library.Name, library);
        }
        /// <summary>
        /// Register method to Register all implementation 
        /// </summary>
        public void RegisterLibraries()
        {
            foreach (var library in _libraries.Values)
            {
                library.Register(_container);
            }
        }

        /// <summary>
        /// Load method to load all implementation
        /// </summary>
        public void LoadLibraries()
        {
            foreach (var library in _libraries.Values)
            {
                _initializer.Load(_container, library);
            }
        }

        /// <summary>
        /// Start all libraries objects
        /// </summary>
        public void StartLibraries()
        {
            Trace.TraceInformation($"{"StartLibraries-Begin"}");
            foreach (var library in _libraries.Values.OrderBy(l => l.Name))
            {
                Trace.TraceInformation($"{"StartLibraries"}-{library.Name}");
                library.Start(_container);
            }
            Trace.TraceInformation($"{"StartLibraries-End"}");
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Dispose objects
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose objects
        /// </summary>
        /// <param name="disposing">Disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (!disposing) return;

            foreach (var library in _libraries.Values.OrderByDescending(l => l.Name))
            {
                library.Dispose();
            }

            _disposed = true;
        }
        #endregion
    }
}
