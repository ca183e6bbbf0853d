/*
 * Runs manufacturing checks and calibrations on selected thermocyclers, and resets and reads
 * function status. It also imports and exports pressure and thermocycler parameters by path, and
 * gets or sets single parameters by name. Every method hands its arguments to the inherited
 * ServerCall; only the status list and the parameter read cast the reply. Text arguments travel as
 * StringPoco, while GetManufacturingParameter returns a plain string.
 */
using CommunicationPocos;
using CommunicationInterfaces;
using GalvoTro.Communication.Grpc.Client;
using GalvoTro.Communication.Grpc.Shared;
using System;
using Data = CommonData.Data;
using System.Collections.Generic;

namespace ServiceSoftware.Communication.Clients
{
    public class ClientManufacturing : ClientModuleBase, IManufacturingCommunication
    {
        public event Action ManufacturingActionCompleted;

        public ClientManufacturing(IClientProxy clientProxy) : base(clientProxy) { }

        public void ResetFunctionStatus(ManufacturingFunctionStatusPoco function)
        {
            ServerCall(function);
        }

        public List<ManufacturingFunctionStatusPoco> GetManufacturingFunctionsStatus()
        {
            // The list cast is a reference conversion, so a null reply yields null, not an empty
            // list.
            return (List<ManufacturingFunctionStatusPoco>)ServerCall();
        }

        public void CheckFullPressureUpAndDown(ThermoListPoco selectedThermos)
        {
            ServerCall(selectedThermos);
        }

        public void CheckTankPressurization()
        {
            ServerCall();
        }

        /// <summary>
        /// settingsMode is a shared enum of CommonDataEnumTypes, the one namespace whose enums the
        /// transport carries. A different SettingsMode type would not match this signature.
        /// </summary>
        public void CheckThermocyclerPressurization(ThermoListPoco selectedThermos, CommonDataEnumTypes.SettingsMode settingsMode)
        {
            ServerCall(selectedThermos, settingsMode);
        }

        public void CheckThermocyclerPressureHolding(ThermoListPoco selectedThermos, CommonDataEnumTypes.SettingsMode settingsMode)
        {
            ServerCall(selectedThermos, settingsMode);
        }

        public void CalibrateTemperatureCompensation(ThermoListPoco selectedThermos)
        {
            // CalibrateTemperatureCompensation and CheckTemperatureCompensation send the same
            // single ThermoListPoco argument.
            ServerCall(selectedThermos);
        }

        public void CheckTemperatureCompensation(ThermoListPoco selectedThermos)
        {
            ServerCall(selectedThermos);
        }

        public void CheckBimetalSafety(ThermoListPoco selectedThermos)
        {
            ServerCall(selectedThermos);
        }

        public void ImportManufacturingPressureParameters(StringPoco filePath)
        {
            ServerCall(filePath);
        }

        public void ExportManufacturingPressureParameters(StringPoco filePath)
        {
            ServerCall(filePath);
        }

        public void ImportManufacturingThermocyclerParameters(StringPoco filePath, StringPoco tcID)
        {
            // filePath comes first and tcID second; both are StringPoco, so swapped arguments
            // compile without error, and the same holds for name and value in
            // SetManufacturingParameter.
            ServerCall(filePath, tcID);
        }

        public void ExportManufacturingThermocyclerParameters(StringPoco filePath, StringPoco tcID)
        {
            ServerCall(filePath, tcID);
        }

        public void SetManufacturingParameter(StringPoco paramName, StringPoco paramValue)
        {
            ServerCall(paramName, paramValue);
        }

        public string GetManufacturingParameter(StringPoco paramName)
        {
            // The string cast lets a null reply reach the caller as null, while a reply of any
            // other type throws InvalidCastException.
            return (string)ServerCall(paramName);
        }

        public void CancelCurrentAction()
        {
            ServerCall();
        }
    }
}
