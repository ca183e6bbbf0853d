/*
 * Decorates a license handle so that the cypher check can be replaced during simulation, while the
 * license file path always comes from the wrapped handle.
 */
using Robotic.License;
using Simulation.Base;
using Simulation.Base.Interfaces;

namespace Simulation.Robotic.Modules
{
    public class LicenseHandleSimulation: SimulationDecoratorBase, ILicenseHandle
    {
        #region Members
        private readonly ILicenseHandle _licenseHandle;
        #endregion

        #region Constructor
        public LicenseHandleSimulation(ISimulationInvoker invoker, ILicenseHandle licenseHandle) : base(invoker)
        {
            _licenseHandle = licenseHandle;
        }
        #endregion

        #region ILicenceHandle implementation

        /// <summary>
        /// SimulateMethod gets the real check plus an Opening alternative that reports the license
        /// as not cyphered.
        /// </summary>
        public bool Cyphered() =>
                SimulateMethod(() => _licenseHandle.Cyphered(), (SimulationReference.Opening, () => false));

        public string LicenseFilePath() => _licenseHandle.LicenseFilePath();
        #endregion
    }
}
