/*
 * Exposes manufacturing checks, calibrations and parameter access to remote clients by forwarding
 * each call to IManufacturingSettingsValidator. StringPoco arguments are unwrapped to plain
 * strings before forwarding. The validator's ManufacturingActionCompleted is relayed as this
 * class's event of the same name; it is subscribed in the constructor and removed in the
 * finalizer. The check methods return void, so the only outputs this class passes back are that
 * event, the status list and parameter values read by the getters.
 */
using CommonDataEnumTypes;
using CommunicationInterfaces;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using CommunicationPocos;
using Robotic.Loading;
using Robotic.RoboticCommand;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonData;
using CommonData.Data;
using Robotic.SettingsValidator;

namespace Robotic.Communication
{
    /// <summary>
    /// Class implementing methods for manufacturing from client
    /// </summary>
    public class ServerManufacturing : ServerModuleBase, IManufacturingCommunication
    {
        #region Internal Members
        /// <summary>
        /// Receives every manufacturing call; this class keeps no other state.
        /// </summary>
        private readonly IManufacturingSettingsValidator _manufacturingSettingsValidator;
        #endregion Internal Members

        #region constructor.destructor
        public ServerManufacturing(IServerProxy serverProxy, IManufacturingSettingsValidator manufacturingSettingsValidator)
              : base(serverProxy)
        {
            _manufacturingSettingsValidator = manufacturingSettingsValidator;
            // Subscribed here so completion notifications reach clients from construction onward.
            _manufacturingSettingsValidator.ManufacturingActionCompleted += OnManufacturingActionCompleted;
        }

        /// <summary>
        /// Removes the relay handler from the validator when this object is finalized.
        /// </summary>
        ~ServerManufacturing()
        {
            _manufacturingSettingsValidator.ManufacturingActionCompleted -= OnManufacturingActionCompleted;
        }

        #endregion Constructor/Destructor

        #region Events
        public event Action ManufacturingActionCompleted;

        /// <summary>
        /// Re-raises the validator's notification; it does nothing if no client handler is
        /// attached.
        /// </summary>
        private void OnManufacturingActionCompleted()
        {
            ManufacturingActionCompleted?.Invoke();
        }
        #endregion

        #region methods

        /// <summary>
        /// SettingsMode is nullable and read with .Value, so a poco without a settings mode throws
        /// InvalidOperationException before the validator is reached.
        /// </summary>
        public void ResetFunctionStatus(ManufacturingFunctionStatusPoco manufacturingFunctionPoco)
        {
            _manufacturingSettingsValidator.ResetFunctionStatus(manufacturingFunctionPoco.Function, manufacturingFunctionPoco.Module, manufacturingFunctionPoco.SettingsMode.Value);            
        }

        /// <summary>
        /// Returns the validator's list object as is, without copying it.
        /// </summary>
        public List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus()
        {
            return _manufacturingSettingsValidator.GetManufacturingFunctionsStatus();
        }

        /// <summary>
        /// The selected thermocyclers are passed unchanged; this check takes no settings mode.
        /// </summary>
        public void CheckFullPressureUpAndDown(ThermoListPoco selectedThermos)
        {
            _manufacturingSettingsValidator.CheckFullPressureUpAndDown(selectedThermos);
        }

        /// <summary>
        /// Forwards cancellation to the validator.
        /// </summary>
        public void CancelCurrentAction()
        {
            _manufacturingSettingsValidator.CancelCurrentAction();
        }

        public void CheckTankPressurization()
        {
            _manufacturingSettingsValidator.CheckTankPressurization();
        }

        /// <summary>
        /// Unlike the full-pressure check, this and the holding check also pass a settings mode.
        /// </summary>
        public void CheckThermocyclerPressurization(ThermoListPoco selectedThermos, SettingsMode settingsMode)
        {
            _manufacturingSettingsValidator.CheckThermocyclerPressurization(selectedThermos, settingsMode);
        }

        public void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermos, SettingsMode settingsMode)
        {
            _manufacturingSettingsValidator.CheckThermocyclerPressureHolding(selectedThermos, settingsMode);
        }

        /// <summary>
        /// Calibration and the matching check below both take only the thermocycler selection.
        /// </summary>
        public void CalibrateTemperatureCompensation(ThermoListPoco selectedThermos)
        {
            _manufacturingSettingsValidator.CalibrateTemperatureCompensation(selectedThermos);
        }

        public void CheckTemperatureCompensation(ThermoListPoco selectedThermos)
        {
            _manufacturingSettingsValidator.CheckTemperatureCompensation(selectedThermos);
        }

        public void CheckBimetalSafety(ThermoListPoco selectedThermos)
        {
            _manufacturingSettingsValidator.CheckBimetalSafety(selectedThermos);
        }

        /// <summary>
        /// The file path is unwrapped from the poco and passed as a plain string.
        /// </summary>
        public void ImportManufacturingPressureParameters(StringPoco filePath)
        {
            _manufacturingSettingsValidator.ImportManufacturingPressureParameters(filePath.myString);
        }

        public void ExportManufacturingPressureParameters(StringPoco filePath)
        {
            _manufacturingSettingsValidator.ExportManufacturingPressureParameters(filePath.myString);
        }

        /// <summary>
        /// Both the name and the value are unwrapped to strings, so any type conversion is done by
        /// the validator.
        /// </summary>
        public void SetManufacturingParameter(StringPoco paramName, StringPoco paramValue)
        {
            _manufacturingSettingsValidator.SetManufacturingParameter(paramName.myString, paramValue.myString);
        }

        /// <summary>
        /// Returns the validator's string for the unwrapped parameter name.
        /// </summary>
        public string GetManufacturingParameter(StringPoco paramPoco)
        {
            return _manufacturingSettingsValidator.GetManufacturingParameter(paramPoco.myString);
        }

        /// <summary>
        /// The thermocycler id is sent as a string in its own poco, next to the file path.
        /// </summary>
        public void ExportManufacturingThermocyclerParameters(StringPoco filePath, StringPoco tcID)
        {
            _manufacturingSettingsValidator.ExportManufacturingThermocyclerParameters(filePath.myString, tcID.myString);
        }

        public void ImportManufacturingThermocyclerParameters(StringPoco filePath, StringPoco tcID)
        {
            _manufacturingSettingsValidator.ImportManufacturingThermocyclerParameters(filePath.myString, tcID.myString);
        }
        #endregion
    }
}
