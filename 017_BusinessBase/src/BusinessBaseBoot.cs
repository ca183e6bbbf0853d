#region USING_DIRECTIVES

using System;
using System.Diagnostics;
using Business.Base.Interfaces;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Configuration;
using GalvoTro.Injection.Containers;

#endregion

namespace Business.Base
{
    public class BusinessBaseBoot : BootStrapperCore
    {
        #region METHODS

        public override void Register(IInjectionContainerRegister container)
        {
            container.Register<IBusinessServices, BusinessServices>(LifeTime.Transient);
        }

        public override void Initialize(IInjectionContainer container)
        {
            try
            {
                // Resolving here builds the service once at startup, so registration or
                // constructor errors appear now; the instance is discarded, since a transient
                // registration yields a new one per resolve.
                container.Resolve<IBusinessServices>();
            }
            catch (Exception ex)
            {
                // Only the message is traced, without the stack trace, and startup carries on even
                // when resolution fails.
                Trace.TraceError(ex.Message);
            }
        }

        #endregion
    }
}
