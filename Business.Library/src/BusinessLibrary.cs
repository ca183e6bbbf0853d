/*
 * Implements ILibrary for the Business library name by sending the injection container to two
 * bootstrappers. Register and Load each walk the same fixed list, calling Register or Initialize
 * on every entry, so both phases reach the same bootstrappers in the same order.
 */
using Business.Base;
using Business.Communication;
using CommonDataEnumTypes;
using ILibraries;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using System;
using System.Collections.Generic;

namespace Business.Library
{
    public class BusinessLibrary : ILibrary
    {
        private readonly List<IBootstrapperCore> _bootBusiness = new()
        {
            new BusinessBaseBoot(),
            new BusinessCommunicationBoot()
        };

        public void Register(IInjectionContainer container)
        {
            foreach (IBootstrapperCore b in _bootBusiness)
            {
                b.Register(container);
            }
        }

        public void Load(IInjectionContainer container)
        {
            foreach (IBootstrapperCore b in _bootBusiness)
            {
                b.Initialize(container);
            }
        }

        /// <summary>
        /// Every call throws InvalidOperationException, whatever the parameter type or value, so
        /// only the parameterless Load initializes the bootstrappers.
        /// </summary>
        public void Load<T>(IInjectionContainer container, T parameter) where T : class, ILibraryWithParameters =>
            throw new InvalidOperationException("Loading with parameter in the Business Library is not allowed");

        public void Start(IInjectionContainer container)
        {
        }

        public void Dispose()
        {
        }

        public LibraryName Name => LibraryName.Business;
    }
}
