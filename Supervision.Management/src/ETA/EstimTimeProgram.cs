/*
 * Estimates durations, in whole seconds, of instrument stages from their XML programs and fixed
 * per-operation times. Partition and release share one pressure-program walk, and amplification
 * walks thermocycling steps with a per-step compensation. ComputeThermocyclingDuration chains
 * these three, feeding partition's end temperature into amplification and its end pressure into
 * release. The scanning estimate counts chambers from a bit mask, scales by windows per chamber
 * and channel count, and adds exposure time. Loading and unloading grow linearly with the chip
 * count.
 */
using Castle.Core.Internal;

namespace Supervision.Management.ETA
{
    public static class EstimTimeProgram
    {
        /// <summary>
        /// These four times are added to a scan estimate only when onlyProgXml is false, and the
        /// robot-to-camera time is added twice per scan.
        /// </summary>
        private const double _estimDurationTimeRobotMoveBetweenTwoImage = 0.7; //Values in sec
        private const double _estimDurationTimeRobotMovingChipToCamera = 20.0;
        private const double _estimDurationTimeLedBlockMoveBetweenTwoChannels = 0.8;
        private const double _estimDurationTimePostTreatmentImage = 0.5;

        /// <summary>
        /// Per-chip times multiplied by the chip count in the loading and unloading estimates.
        /// </summary>
        private const double _estimDurationTimeThermocyclingLoad = 25.0;
        private const double _estimDurationTimeThermocyclingUnload = 35.0;

        /// <summary>
        /// Added to every amplification step on top of its ramp and hold time.
        /// </summary>
        private const double
            _delayStepDurationCompensation = 3.0;

        /// <summary>
        ///   Compute duration of a pressure program
        /// </summary>
        /// <param name="initialPressure">Initial pressure of pumping block</param>
        /// <param name="xmlPressureProgram">xml file containing the pressure program</param>
        /// <returns>duration of program in seconds</returns>

        private static double ComputePressureDuration(float initialPressure, string xmlPressureProgram,
                                                      bool onlyProgXml, out float endTemperature,
                                                      out float endPressure)
        {
            double ret = 0;
            endTemperature = 0;
            // endPressure follows the running pressure, so each ramp starts from the previous
            // step's target and the caller receives the last target.
            endPressure = initialPressure;
            CommonData.Managers.XMLParser.ParserXML p = new CommonData.Managers.XMLParser.ParserXML();
            p.ParseXMLContentToPressureProgram(xmlPressureProgram);

            // The temperature phase is counted once before the steps, and endTemperature is its
            // value rather than anything derived from the steps.
            endTemperature = p.PressureProgram.Temperature.Value;
            ret += p.PressureProgram.Temperature.Duration;
            foreach (var pStep in p.PressureProgram.StepsList)
            {
                // A zero slope skips the ramp. Example: going from 0 to 40 at slope 2 with a 10 s
                // hold adds 20 + 10 = 30 s.
                if (pStep.Slope != 0)
                    ret += Math.Abs(endPressure - pStep.Pressure) / pStep.Slope;
                ret += pStep.Duration;
                endPressure = pStep.Pressure;
            }

            return Math.Round(ret);
        }

        /// <summary>
        /// Partition and release run the same pressure calculation and differ only in the program
        /// passed in.
        /// </summary>
        public static double ComputePartitionDuration(float initialPressure, string xmlPartitionProgram,
                                                      bool onlyProgXml, out float endTemperature, out float endPressure)
        {
            return ComputePressureDuration(initialPressure, xmlPartitionProgram, onlyProgXml, out endTemperature,
                                           out endPressure);
        }

        public static double ComputeAmplificationDuration(
            float initialTemp, string xmlAmplificationProgram, bool onlyProgXml)
        {
            double ret = 0;
            // The first ramp starts from the caller's temperature, which in
            // ComputeThermocyclingDuration is the partition end temperature.
            float prevTemp = initialTemp;
            CommonData.Managers.XMLParser.ParserXML p = new CommonData.Managers.XMLParser.ParserXML();
            p.ParseXMLContentToThermocyclingProgram(xmlAmplificationProgram);
            foreach (var step in p.ConvertThermocyclingProgramToListOfStep())
            {
                // The step's own slope is used only when it is positive and below the hardware
                // maximum. Otherwise the ramp runs at the maximum slope.
                if(step.SlopeHP > 0 && step.SlopeHP < CommonData.Constants.MAX_HW_TEMPERATURE_SLOPE)
                    ret += Math.Abs(prevTemp - step.TempHP) / step.SlopeHP;
                else
                    ret += Math.Abs(prevTemp - step.TempHP) / CommonData.Constants.MAX_HW_TEMPERATURE_SLOPE;
                // Example: a 60 to 95 ramp at slope 3.5 with a 30 s hold adds 10 + 30 + 3 = 43 s.
                ret += step.Duration + _delayStepDurationCompensation; // Duration in Second
                prevTemp = step.TempHP;
            }

            return Math.Round(ret);
        }

        public static double ComputeReleaseDuration(float initialPressure, string xmlReleaseProgram, bool onlyProgXml,
                                                    out float endTemperature, out float endPressure)
        {
            return ComputePressureDuration(initialPressure, xmlReleaseProgram, onlyProgXml, out endTemperature,
                                           out endPressure);
        }

        public static int ComputeThermocyclingDuration(string xmlPartitionProgram, string xmlAmplificationProgram,
                                                       string xmlReleaseProgram,
                                                       out int partitionDuration, out int amplificationDuration,
                                                       out int releaseDuration)
        {
            // Partition always starts from zero pressure.
            const float initialPressure = 0;
            float endTemp = 0;
            float endPress = 0;
            double durationPartition = 0;
            double durationAmplification = 0;
            double durationRelease = 0;
            if (!xmlPartitionProgram.IsNullOrEmpty() || !xmlAmplificationProgram.IsNullOrEmpty() || !xmlReleaseProgram.IsNullOrEmpty())
            {
                // Each stage is skipped on its own when its XML is null or empty. A skipped
                // partition leaves endTemp and endPress at 0 for the later stages.
                if (!xmlPartitionProgram.IsNullOrEmpty())
                    durationPartition = ComputePartitionDuration(initialPressure, xmlPartitionProgram, false, out endTemp, out endPress);

                if (!xmlAmplificationProgram.IsNullOrEmpty())
                    durationAmplification = ComputeAmplificationDuration(endTemp, xmlAmplificationProgram, false);

                if (!xmlReleaseProgram.IsNullOrEmpty())
                    durationRelease = ComputeReleaseDuration(endPress, xmlReleaseProgram, false, out endTemp, out endPress);
            }

            // Each stage is rounded separately and the total is the sum of the rounded parts, so
            // the out values add up exactly to the return value.
            partitionDuration = (int)Math.Round(durationPartition);
            amplificationDuration = (int)Math.Round(durationAmplification);
            releaseDuration = (int)Math.Round(durationRelease);
            return partitionDuration + amplificationDuration + releaseDuration; //Duration in sec
        }

        public static double ComputeScanningChipDuration(string xmlScanProgram, int chambersMaskToScan,
                                                         CommonDataEnumTypes.ChipType chipType, bool onlyProgXml)
        {
            double ret = 0;
            // A null or empty scan program gives 0 before any parsing.
            if (xmlScanProgram.IsNullOrEmpty())
                return 0;
            CommonData.Managers.XMLParser.ParserXML p = new CommonData.Managers.XMLParser.ParserXML();
            p.ParseXMLContentToScanningProgram(xmlScanProgram);

            //Count the number of chambers to scan
            int nbChamberToScan = 0;
            int nbWindowPerChamber = 0;
            // Windows per chamber equals the number of tile-image enum values for the chip type.
            // Any other chip type leaves it at 0, which removes every per-image term.
            switch (chipType)
            {
                case CommonDataEnumTypes.ChipType.Ruby:
                    nbWindowPerChamber = Enum.GetValues(typeof(CommonDataEnumTypes.RubyTileImage)).Length;
                    break;
                case CommonDataEnumTypes.ChipType.S4NiO:
                    nbWindowPerChamber = Enum.GetValues(typeof(CommonDataEnumTypes.S4NiOTileImage)).Length;
                    break;
            }

            int chambersMask = chambersMaskToScan;
            // Counts the set bits in the low 16 bits of the mask and ignores higher bits. For
            // example, 0x0005 gives 2 chambers.
            for (int i = 0; i < 16; i++)
            {
                if ((chambersMask & 0x0001) > 0)
                    nbChamberToScan++;
                chambersMask = chambersMask >> 1;
            }

            int imagesCount = nbWindowPerChamber * nbChamberToScan;
            int imagesCountAllChannels = imagesCount * p.ScanningProgram.Channels.Count;
            int ledBlockMoveCount = 0;
            // The sum of consecutive IlluminationID differences reduces to the last ID minus the
            // first; for IDs 1, 3, 2 it is 2 - 1 = 1. It is then scaled per image.
            for (int i = 1; i < p.ScanningProgram.Channels.Count; i++)
            {
                ledBlockMoveCount += (int)p.ScanningProgram.Channels[i].IlluminationID -
                                     (int)p.ScanningProgram.Channels[i - 1].IlluminationID;
            }
            ledBlockMoveCount *= imagesCount;

            // With onlyProgXml true, only exposure time is counted.
            if (!onlyProgXml)
            {
                ret += _estimDurationTimeRobotMovingChipToCamera;
                ret += _estimDurationTimeRobotMoveBetweenTwoImage * imagesCount;
                ret += _estimDurationTimeLedBlockMoveBetweenTwoChannels * ledBlockMoveCount;
                ret += _estimDurationTimePostTreatmentImage * imagesCountAllChannels;
                ret += _estimDurationTimeRobotMovingChipToCamera;
            }

            foreach (var c in p.ScanningProgram.Channels )
            {
                // Exposure is divided by 1000 and counted once per image for each channel.
                // Example: channels at 500 and 1500 with 8 images add 4 + 12 = 16 s.
                ret += c.ExposureTime/1000.0* imagesCount;
            }
            return Math.Round(ret);
        }

        public static double ComputeLoadingDuration(int nbChipsToLoad)
        {
            // Example: 3 chips give 25 × 3 = 75 s.
            return Math.Round(_estimDurationTimeThermocyclingLoad * nbChipsToLoad);
        }

        public static double ComputeUnloadingDuration(int nbChipsToLoad)
        {
            // Example: 3 chips give 35 × 3 = 105 s.
            return Math.Round(_estimDurationTimeThermocyclingUnload * nbChipsToLoad);
        }
    }
}
