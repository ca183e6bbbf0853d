/*
 * Declares a factory returning the IThermo for a given ThermoID.
 */
using CommonDataEnumTypes;

namespace Robotic.Thermocycler
{
    public interface IThermoFactory
    {
        IThermo Thermo(ThermoID thermo);
    }
}
