using GalvoTro.Injection.Containers;

namespace Robotic.Thermocycler
{
    /// <summary>
    /// Thermocycler factory for clients to resolve things from the Container
    /// </summary>
    public class ThermoFactory : IThermoFactory
    {
        private IInjectionContainer _container;

        // this will allow to get the existing instance as Thermo object or will help to create a new one.
        private List<IThermo> _thermos = new List<IThermo>();

        /// <summary>
        /// Create a Thermo factory
        /// </summary>
        public ThermoFactory(IInjectionContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Get the desired Thermo, Create one if not exist
        /// </summary>
        /// <param name="thermo"></param>
        public IThermo Thermo(CommonDataEnumTypes.ThermoID thermo)
        {
            // Looks for an instance already handed out, so each ThermoID has a single shared
            // module.
            IThermo thermoItem = _thermos.FirstOrDefault(t => t.ThermoID == thermo);
            if (thermoItem == null)
            {
                return NewThermo(thermo);
            }
            return thermoItem;
        }

        /// <summary>
        /// Get a new named Thermo
        /// </summary>
        /// <param name="thermo"></param>
        public IThermo NewThermo(CommonDataEnumTypes.ThermoID thermo)
        {
            // ThermoID is set after the container resolves the instance; anything that reads it
            // inside the constructor still sees the default value.
            IThermo t = _container.Resolve<IThermo>();
            t.ThermoID = thermo;
            // NewThermo always adds a new instance, even when one for that ID already exists, and
            // the list lookup picks the first one.
            _thermos.Add(t);
            return t;
        }
    }
}
