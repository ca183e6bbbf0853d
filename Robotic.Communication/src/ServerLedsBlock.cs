using CommonDataEnumTypes;
using CommunicationInterfaces;
using CommunicationPocos;
using GalvoTro.Communication.Grpc.Server;
using GalvoTro.Communication.Grpc.Shared;
using Robotic.Optical;
using System;
using System.Collections.Generic;
using System.Linq;
using CommonException.Extensions;

namespace Robotic.Communication
{
    /// <summary>
    /// Class defining the Server communication for the class Robotic.Optical.LedsBlock.
    /// </summary>
    public class ServerLedsBlock : ServerModuleBase, ILedsBlockCommunication
    {

        // ledsblock class instance containing all the methods accessible from outside
        private readonly ILedsBlock _ledsBlock;

        #region events
        // Event triggered when the white LED is switched off
        public event Action WhiteLedSwitchOff;
        #endregion

        #region constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ledsBlock">Leds block instance</param>
        /// <param name="serverProxy">Server communication instance</param>
        public ServerLedsBlock(ILedsBlock ledsBlock, IServerProxy serverProxy) : base(serverProxy)
        {
            // The LED block is kept for the whole life of this server and is not replaced, so the
            // subscription made below stays valid.
            _ledsBlock = ledsBlock;

            //set events
            _ledsBlock.WhiteLedSwitchOff += OnWhiteLedSwitchOff;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Method called when the white LED is switched off.  
        /// Forwards the notification through the WhiteLedSwitchOff event.
        /// </summary>
        private void OnWhiteLedSwitchOff()
        {
            // The null-conditional call lets the hardware event fire safely when no remote client
            // has subscribed yet.
            WhiteLedSwitchOff?.Invoke();
        }

        #endregion

        #region methods

        /// <summary>
        /// Method returning if the leds warmup has been done in the robotic server since the start of the server
        /// </summary>
        /// <returns>returns True if the leds warmup has been done since the start of the robotic server</returns>
        public bool GetWarmupState()
        {
            // Reports only a flag held by the LED block; no warmup is started or waited for here.
            return _ledsBlock.WarmupDone;
        }

        /// <summary>
        /// Method calling the LEDs block function returning the leds temperature
        /// </summary>
        public LedsTempPoco ReadLedsTemperatures()
        {
            (float temperature, bool isActive) ledsTemp = _ledsBlock.GetLedsTemperatures();
            (float min, float max) ledsTempRange = _ledsBlock.GetLedsTemperaturesRange();
            // The current reading and the allowed range come from two separate calls, so a client
            // sees them side by side without asking twice.
            return new LedsTempPoco()
            {
                LedsTemperature = ledsTemp.temperature,
                IsRegulationActive = ledsTemp.isActive,
                LedsTemperatureMin = ledsTempRange.min,
                LedsTemperatureMax = ledsTempRange.max
            };

        }

        /// <summary>
        /// Method calling the LEDs block function setting the leds temperature regulation
        /// </summary>
        public void SetLedsTemperatureRegulation(bool regulated)
        {
            _ledsBlock.SetLedsTemperatureRegulation(regulated);
        }

        /// <summary>
        /// Method calling the LEDs block function returning the leds features
        /// </summary>
        public LedsFeaturesPoco GetLedsFeatures()
        {
            // Each LED is copied into a transport object so the hardware feature type never
            // crosses the communication boundary.
            Dictionary<FlashLedsID, LedFeatures> ledsIdFeatures = _ledsBlock.GetLedsFeatures();
            LedsFeaturesPoco ledsFeaturesList = new LedsFeaturesPoco();

            // An empty dictionary yields an empty features object, not null.
            foreach (var ledIdFeatures in ledsIdFeatures)
            {
                // Add throws on a duplicate key, but the source is itself a dictionary keyed by
                // the same ID, so keys are unique here.
                ledsFeaturesList.LedsIdFeatures.Add(ledIdFeatures.Key, new LedFeaturesPoco()
                {
                    ColorDescription = ledIdFeatures.Value.ColorDescription,
                    Current = ledIdFeatures.Value.Current,
                    MaxCurrent = ledIdFeatures.Value.MaxCurrent,
                    ZOffsetScan = ledIdFeatures.Value.ZOffset
                });
            }
            return ledsFeaturesList;
        }

        /// <summary>
        /// Method calling the LEDs block function moving the camera above selected leds
        /// </summary>
        public RoboticCmdPoco MoveLedOnCamera(FlashLedsID LedID, CallingMode Mode, bool throwException = false)
        {
            // The module's command object is turned into a result carrying its ID, so a client can
            // poll it later.
            var action = _ledsBlock.MoveLedOnCamera(LedID, Mode, throwException);
            // Error message and code stay null when the command has no exception; clients tell
            // success from the null fields and the status.
            return new RoboticCmdPoco()
            {
                IdCmd = action.Id,
                StatusCmd = action.StatusCmd,
                ErrorMessage = action.Exception?.Message,
                ErrorCode = action.Exception.GetManagedExceptionErrorCode()
            };
        }

        /// <summary>
        /// Method calling the LEDs block function returning the led position parameter
        /// </summary>
        public float GetLedPositionParameter(FlashLedsID LedID)
        {
            return _ledsBlock.GetLedPositionParameter(LedID);
        }
        /// <summary>
        /// Method calling the LEDs block function returning the led gain parameter
        /// </summary>
        public int GetLedGainParameter(FlashLedsID LedID)
        {
            return _ledsBlock.GetLedGainParameter(LedID);
        }
        /// <summary>
        /// Method calling the LEDs block function returning the led flash time parameter
        /// </summary>
        public double GetLedExposureParameter(FlashLedsID LedID)
        {
            // The exposure asked for by the client is read from the LED's flash time parameter.
            return _ledsBlock.GetLedFlashTimeParameter(LedID);
        }
        /// <summary>
        /// Method calling the LEDs block function returning the white led gain parameter
        /// </summary>
        public int GetWhiteLedGainParameter()
        {
            return _ledsBlock.GetWhiteLedGainParameter();
        }
        /// <summary>
        /// Method calling the LEDs block function returning the white led exposure parameter
        /// </summary>
        public double GetWhiteLedExposureParameter()
        {
            return _ledsBlock.GetWhiteLedExposureParameter();
        }
        /// <summary>
        /// Method saving current led position parameter in parameters file
        /// </summary>
        public void SaveCurrentLedPositionInParameters(FlashLedsID LedID)
        {
            _ledsBlock.SaveCurrentLedPositionInParameters(LedID);
        }
        /// <summary>
        /// Method saving current in parameters file
        /// </summary>
        public void SaveLEDCurrentInParameters(FlashLedsID LedID, int current)
        {
            // The current value is passed on unchecked; any range check is left to the LED block.
            _ledsBlock.SaveLEDCurrentInParameters(LedID, current);   
        }
        /// <summary>
        /// Method activating or not the white led 
        /// </summary>
        public void ActivateDeactivateWhiteLed(bool on)
        {
            _ledsBlock.SetWhiteLed(on);
        }
        #endregion
    }
}
