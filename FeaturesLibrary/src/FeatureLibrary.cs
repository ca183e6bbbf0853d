/*
 * Groups the features and features-communication bootstrappers into one library: Register and Load
 * pass the container to each in list order, and Start resolves the features manager and starts it.
 */
using CommonDataEnumTypes;
using FeaturesCommunication;
using FeaturesManagement;
using ILibraries;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using System;
using System.Collections.Generic;


namespace FeaturesLibrary
{
    public class FeatureLibrary : ILibrary, IDisposable
    {
        public LibraryName Name => LibraryName.Feature;


        /// <summary>
        /// Order here is the order in which both Register and Load visit the bootstrappers.
        /// </summary>
        private readonly List<IBootstrapperCore> _bootFeatures = new List<IBootstrapperCore> { new FeaturesBoot(), new FeaturesCommunicationBoot() };


        public void Register(IInjectionContainer container)
        {
            foreach (var b in _bootFeatures)
            {
                b.Register(container);
            }
        }

        public void Load(IInjectionContainer container)
        {
            foreach (var b in _bootFeatures)
            {
                b.Initialize(container);
            }
        }

        /// <summary>
        /// Explicit implementation, so it is reachable only through ILibrary, and every call
        /// throws.
        /// </summary>
        void ILibrary.Load<T>(IInjectionContainer container, T parameter)
        {
            throw new InvalidOperationException("No load with parameter in the feature library");
        }

        public void Start(IInjectionContainer container)
        {
             // Needs IFeaturesManager registered in this container before Start runs.
             container.Resolve<IFeaturesManager>().Start();
        }

        public void Dispose()
        {
        }
    }
}
