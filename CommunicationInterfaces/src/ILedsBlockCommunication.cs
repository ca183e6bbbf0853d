namespace CommunicationInterfaces
{
    using CommunicationPocos;
    using CommonDataEnumTypes;
    using GalvoTro.Communication.Grpc.Shared;
    using System;

    /// <summary>
    /// Interface of the leds block communication
    /// </summary>
    public interface ILedsBlockCommunication : ICommunicationModule
    {
        /// <summary>
        /// Read the leds temperatures
        /// </summary>
        /// <returns>LedsTemperature</returns>
        LedsTempPoco ReadLedsTemperatures();

        /// <summary>
        /// Switches the regulation of the leds on/off
        /// </summary>
        /// <param name="regulated">if true regulated</param>
        void SetLedsTemperatureRegulation(bool regulated);

        /// <summary>
        /// Get the warmup state
        /// </summary>
        bool GetWarmupState();

        #region leds
        /// <summary>
        /// Get leds opto features (power + spectrum)
        /// </summary>
        LedsFeaturesPoco GetLedsFeatures();

        /// <summary>
        /// Move focusing frame to led position on camera
        /// </summary>
        /// <param name="LedID">LedID</param>
        /// <param name="Mode">Synchronnous, Asynchronnous</param>
        /// <param name="throwException">if wrapped led is not calibrated 
        /// it send an exception SensorNotCalibrated; default value false</param>
        /// <returns>A RoboticCmdPoco object from which caller can monitor the command status</returns>
        public RoboticCmdPoco MoveLedOnCamera(FlashLedsID LedID, CallingMode Mode, Boolean throwException = false);

        /// <summary>
        /// Returns the stored position parameter for the given LED;
        /// SaveCurrentLedPositionInParameters writes this value.
        /// </summary>
        float GetLedPositionParameter(FlashLedsID LedID);

        /// <summary>
        /// Returns the stored camera gain parameter for the given LED.
        /// </summary>
        Int32 GetLedGainParameter(FlashLedsID LedID);

        /// <summary>
        /// Returns the stored camera exposure parameter for the given LED.
        /// </summary>
        double GetLedExposureParameter(FlashLedsID LedID);

        /// <summary>
        /// Returns the gain parameter for the white LED, which has its own parameters separate from
        /// the flash LEDs.
        /// </summary>
        Int32 GetWhiteLedGainParameter();

        /// <summary>
        /// Returns the exposure parameter for the white LED.
        /// </summary>
        double GetWhiteLedExposureParameter();

        /// <summary>
        /// Stores the current position of the given LED in parameters, so a later
        /// GetLedPositionParameter returns it.
        /// </summary>
        public void SaveCurrentLedPositionInParameters(FlashLedsID LedID);

        /// <summary>
        /// save the led current in parameters
        /// </summary>
        public void SaveLEDCurrentInParameters(FlashLedsID ledID, Int32 current);

        /// <summary>
        /// activate or deactivate the white led
        /// </summary>
        public void ActivateDeactivateWhiteLed(Boolean on);

        #endregion

        /// <summary>
        /// Raised when the white LED switches off; this may happen without a call to
        /// ActivateDeactivateWhiteLed.
        /// </summary>
        event Action WhiteLedSwitchOff;
    }
}
