using CommonData;

namespace Robotic.Optical
{
    /// <summary>
    /// Settings for one LED, from its hardware slot to the current, voltage and acquisition values
    /// used when it lights a capture.
    /// </summary>
    public class LedFeatures
    {
        /// <summary>
        /// ILedLightningDriver object index within SctHaco
        /// </summary>
        public CommonDataEnumTypes.OpticalLedsHwIndexPositions HwIdxPos { get;  set; }

        /// <summary>
        /// description of the led color
        /// </summary>
        public string ColorDescription { get;  set; } = null!;

        /// <summary>
        /// initial led current intensity value (to be retrieved from parameter file)
        /// </summary>
        public ushort Current { get;  set; }

        /// <summary>
        /// maximum current for one Led
        /// </summary>
        public ushort MaxCurrent { get;  set; }

        /// <summary>
        /// number of Led points to convert led current to voltage.
        /// </summary>
        public ushort VoltageConvPts { get;  set; }

        /// <summary>
        /// initial led voltage value
        /// </summary>
        public int Voltage { get;  set; }

        /// <summary>
        /// Gain to use during acquisition
        /// </summary>
        public ushort Gain { get;  set; }


        /// <summary>
        /// Flash time to use during acquisition
        /// </summary>
        public double FlashTime { get;  set; }

        /// <summary>
        /// Z offset to use during acquisition
        /// </summary>
        public float ZOffset { get;  set; }

        /// <summary>
        /// parameters used for led power intensity adjustment (conversion from TPM value to Led current)
        /// sctHaco::LedLightningDriver::SetCurrent set over parameter file must be greater than 4095
        /// </summary>
        public AutoAdjustLedParameters LedAdjustmentParams { get;  set; } = new AutoAdjustLedParameters();
    }

    /// <summary>
    /// All three values start at 0 until they are set from parameters.
    /// </summary>
    public class AutoAdjustLedParameters
    {
        public AutoAdjustLedParameters()
        {
            WavesLength = 0;
            CurrentSetupPoint = 0;
            CurrentTolerance = 0;
        }

        /// <summary>
        /// Wave length of laser
        /// </summary>
        public double WavesLength { get;  set; }

        /// <summary>
        /// tpm index should be as close as possible as this value
        /// </summary>
        public double CurrentSetupPoint { get;  set; }

        /// <summary>
        /// (+/-) allowable current
        /// </summary>
        public double CurrentTolerance { get;  set; }
    }

    /// <summary>
    /// Settings shared by every LED during the position adjustment; all of them start at zero, so
    /// they must be set before use.
    /// </summary>
    public class AutoAdjustLedsPositionsCommonParameters
    {
        public AutoAdjustLedsPositionsCommonParameters()
        {
            FlashTime = 0;
            LedPositionAdjustementStep = 0.0f;
            // A delay of 0 means no pause between adjustment steps.
            CoolingDelay = 0;
            LedPositionAdjustmentWidth = 0.0f;
            DelayBeforeReadTPM = 0;
        }

        public int FlashTime { get;  set; }

        public float LedPositionAdjustementStep { get;  set; }

        /// <summary>
        /// Delay between each adjustment
        /// </summary>
        public int CoolingDelay { get;  set; }

        public float LedPositionAdjustmentWidth { get;  set; }

        /// <summary>
        /// Time delay between capture and read Tpm value
        /// </summary>
        public int DelayBeforeReadTPM { get;  set; }
    }

    /// <summary>
    /// Settings shared by every LED during the current adjustment; all of them start at zero.
    /// </summary>
    public class AutoAdjustLedsCurrentsCommonParameters
    {
        public AutoAdjustLedsCurrentsCommonParameters()
        {
            FlashTime = 0;
            // With the default of 0 the adjustment runs no iteration unless this is set.
            MaxIteration = 0;
            CoolingDelay = 0;
            DelayBeforeReadTPM = 0;
        }

        public int FlashTime { get;  set; }

        public int MaxIteration { get;  set; }

        /// <summary>
        /// Delay between each adjustment (current change)
        /// </summary>
        public int CoolingDelay { get;  set; }

        /// <summary>
        /// Time delay between capture and read Tpm value
        /// </summary>
        public int DelayBeforeReadTPM { get;  set; }
    }
}
