namespace CommunicationInterfaces
{
    using CommonData.Data;
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Contract for manufacturing checks. The checks return void; completion is signalled by
    /// ManufacturingActionCompleted and results are read through GetManufacturingFunctionsStatus.
    /// CancelCurrentAction stops the running check.
    /// </summary>
    public interface IManufacturingCommunication : ICommunicationModule
    {
        /// <summary>
        /// raise when a manufacturing action was completed
        /// </summary>
        event Action ManufacturingActionCompleted;

        #region function status
        /// <summary>
        /// reset function status
        /// </summary>
        public void ResetFunctionStatus(ManufacturingFunctionStatusPoco functionPoco);

        /// <summary>
        ///  Get manufacturing function status
        /// </summary>
        public List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus();
        #endregion

        #region pressure
        /// <summary>
        /// Check full pressure up and down
        /// </summary>
        /// <param name="selectedThermos">thermocyclers to be checked, if no one, check tank</param>
        public void CheckFullPressureUpAndDown(ThermoListPoco selectedThermos);

        /// <summary>
        /// check tank pressurization
        /// </summary>
        public void CheckTankPressurization();

        /// <summary>
        /// check thermocycler pressurization
        /// </summary>
        /// <param name="selectedThermos"> thermocyclers to be checked</param>
        /// <param name="settingsMode"> factory or user</param>
        public void CheckThermocyclerPressurization(ThermoListPoco selectedThermos, SettingsMode settingsMode);

        /// <summary>
        /// check pressure holding
        /// </summary>
        /// <param name="selectedThermos">thermocyclers to be checked</param>
        /// <param name="settingsMode">factory or user</param>
        public void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermos, SettingsMode settingsMode);

        #endregion
        #region temperature

        /// <summary>
        /// calibrate temperature offset compensation
        /// </summary>
        /// <param name="selectedThermos">selecteds thermocyclers</param>
        public void CalibrateTemperatureCompensation(ThermoListPoco selectedThermos);

        /// <summary>
        /// check temperature offset compensation
        /// </summary>
        /// <param name="selectedThermos">selecteds thermocyclers</param>
        public void CheckTemperatureCompensation(ThermoListPoco selectedThermos);

        /// <summary>
        /// check Bimetal safety
        /// </summary>
        /// <param name="selectedThermos">selecteds thermocyclers</param>
        public void CheckBimetalSafety(ThermoListPoco selectedThermos);
        #endregion

        #region parameters

        /// <summary>
        /// export pressure parameters in file
        /// </summary>
        /// <param name="filePath">file to export in</param>
        public void ExportManufacturingPressureParameters(StringPoco filePath);

        /// <summary>
        /// export thermocycler parameters in file
        /// </summary>
        /// <param name="filePath">file to export in</param>
        public void ExportManufacturingThermocyclerParameters(StringPoco filePath, StringPoco tcID);

        /// <summary>
        /// imports pressure parameters in file
        /// </summary>
        /// <param name="filePath">file to import</param>
        public void ImportManufacturingPressureParameters(StringPoco filePath);

        /// <summary>
        /// imports thermocycler parameters in file
        /// </summary>
        /// <param name="filePath">file to import</param>
        public void ImportManufacturingThermocyclerParameters(StringPoco filePath, StringPoco tcID);

        /// <summary>
        /// set parameter
        /// </summary>
        /// <param name="param"> parameter</param>
        /// <param name="value">value</param>
        public void SetManufacturingParameter(StringPoco param, StringPoco value);

        /// <summary>
        /// get manufacturing parameter value
        /// </summary>
        /// <param name="paramPoco">paramater poco</param>
        /// <returns>parameter string</returns>
        public string GetManufacturingParameter(StringPoco paramPoco);
        #endregion

        #region commands
        /// <summary>
        /// Cancel the action being performed
        /// </summary>
        public void CancelCurrentAction();

        #endregion
    }
}
