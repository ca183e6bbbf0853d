using CommonData.Data;
using CommonDataEnumTypes;
using CommunicationPocos;
using DalFacade;
using Utility;
using Robotic.Pressure;
using Robotic.Loading;

namespace Robotic.SettingsValidator
{
    /// <summary>
    /// Manufacturing checks and settings for the pressure system. Each finished action raises
    /// ManufacturingActionCompleted and updates FunctionStatusList.
    /// </summary>
    public interface IManufacturingSettingsValidator
    {
        /// <summary>
        /// Raised after each manufacturing action is done
        /// </summary>
        event Action ManufacturingActionCompleted;
        /// <summary>
        /// List of <see cref="ManufacturingFunctionStatusPoco"/>
        /// </summary>
        List<ManufacturingFunctionStatusPoco> FunctionStatusList { get; }
        /// <summary>
        /// Read parameters from file
        /// </summary>
        void LoadParameters();

        /// <summary>
        /// Reset function status by module and settings mode
        /// </summary>
        /// <param name="function">manufacturing function</param>
        /// <param name="module">robotic module enum type</param>
        public void ResetFunctionStatus(ManufacturingFunction function, CommonDataEnumTypes.RoboticModuleName module, SettingsMode settingsMode);

        /// <summary>
        /// Get list of parameters with its status (default, failed or successful)
        /// </summary>
        /// <returns>List of manufacturing functions with its status</returns>
        public List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus();

        /// <summary>
        /// Try to fully pressurize and vacuumize on the selected thermocycler to check
        /// the seal in vacuum.
        /// </summary>
        void CheckFullPressureUpAndDown(ThermoListPoco selectedThermos);

        /// <summary>
        /// Pressurized the tank and check is pressure matched the characteristics.
        /// </summary>
        void CheckTankPressurization();

        /// <summary>
        /// Pressurized the thermocycler and check is pressure matched the characteristics.
        /// </summary>
        /// <param name="selectedThermos">Thermoscyler to pressurize.</param>
        /// <param name="settingsMode">Thermoscyler settings to save the result.</param>
        void CheckThermocyclerPressurization(ThermoListPoco selectedThermos, SettingsMode settingsMode);

        /// <summary>
        /// Checks how pressure is hold by the thermocycler when reaching target.
        /// </summary>
        /// <param name="selectedThermos">Thermoscyler to pressurize.</param>
        /// <param name="settingsMode">Thermoscyler settings to save the result.</param>
        void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermos, SettingsMode settingsMode);

        /// <summary>
        /// Calibrate and check temperature compensation on the external surface for 
        /// 3 temperature ranges.
        /// </summary>
        void CalibrateTemperatureCompensation(ThermoListPoco selectedThermos);
        /// <summary>
        /// to check temperature compensation is applied correctly
        /// </summary>
        void CheckTemperatureCompensation(ThermoListPoco selectedThermos);

        /// <summary>
        /// Open the lid at low temperature to firstly check bimetal safety.
        /// </summary>
        void CheckBimetalSafety(ThermoListPoco selectedThermos);
        /// <summary>
        /// Import parameters of Pressure subsystem in manufacturing mode (<see cref="CommonDataEnumTypes.InstrumentMode"/>)
        /// </summary>
        /// <param name="filePath">json file name</param>
        void ImportManufacturingPressureParameters(string filePath);
        /// <summary>
        /// Eport parameters of Pressure subsystem in manufacturing mode <see cref="CommonDataEnumTypes.InstrumentMode"/>
        /// </summary>
        /// <param name="filePath">json file name</param>
        void ExportManufacturingPressureParameters(string filePath);

        /// <summary>
        /// Set manufacturing settings Parameter of Pressure subsystem <see cref="CommonDataEnumTypes.InstrumentMode"/>
        /// </summary>
        /// <param name="paramName">parameter key</param>
        /// <param name="paramValue">new parameter value</param>
        void SetManufacturingParameter(string paramName, string paramValue);
        /// <summary>
        /// Get manufacturing settings Parameter of Pressure subsystem <see cref="CommonDataEnumTypes.InstrumentMode"/>
        /// </summary>
        /// <param name="paramPoco">parameter key</param>
        /// <returns>parameter value</returns>
        string GetManufacturingParameter(string paramPoco);
        /// <summary>
        /// Import parameters of a Pressure Thermocycler subsystem in manufacturing mode <see cref="CommonDataEnumTypes.InstrumentMode"/>
        /// </summary>
        /// <param name="filePath">json file name</param>
        /// <param name="tcID">corresponding thermocycler ID</param>
        void ImportManufacturingThermocyclerParameters(string filePath, string tcID);
        /// <summary>
        /// Export parameters of a Pressure Thermocycler subsystem in manufacturing mode <see cref="CommonDataEnumTypes.InstrumentMode"/>
        /// </summary>
        /// <param name="filePath">json file name</param>
        /// <param name="tcID">corresponding thermocycler ID</param>
        void ExportManufacturingThermocyclerParameters(string filePath, string tcID);
        /// <summary>
        /// Cancel manufacturing temperature action
        /// </summary>
        void CancelCurrentAction();
    }
   
}
