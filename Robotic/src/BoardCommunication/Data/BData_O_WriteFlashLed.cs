/*
 * Builds the six-byte payload for the board request with function code 0x4F, which pulses a flash
 * LED. BuildData first checks the LED index, the current and the pulse duration. If any is out of
 * range it throws a ManagedException before adding a byte. Otherwise it writes the index, the
 * current scaled to board counts, the pulse length and the conversion count, in that order.
 * BuiltDataToString logs the unscaled values as set.
 */
using CommonDataEnumTypes;
using CommonException;
using CommonException.Data;
using System.Collections.Generic;
using Utility;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data
{
    public class BData_O_WriteFlashLed : BoardData, IBData_O_WriteFlashLed
    {
        private InstrumentType _instrumentType;

        #region properties

        public ushort sFlashLedHwIndex { get; set; }//hw led index

        public ushort sCurrent_mA { get; set; }//in mA

        public ushort sPulseDuration_ms { get; set; }//in ms

        public byte sVoltage_ConvPts { get; set; }//number of conversion realized during the pulse

        #endregion properties

        #region constructor

        public BData_O_WriteFlashLed()
        {
            BoardDataId = "BData_O_WriteFlashLed";

            FunctionCode = 0x4F;

            sFlashLedHwIndex = 0;
            sCurrent_mA = 0;
            sPulseDuration_ms = 0;
            sVoltage_ConvPts = 0;

            _instrumentType = InstrumentType.ExAnalyzer;
        }

        #endregion constructor

        #region parse

        public override byte[] BuildData()
        {
            List<byte> dataList = new List<byte>();

            #region Safety

            // Accepted indexes are 1 to 7. Zero, the constructor default, is rejected, so the
            // index must be set before building.
            if (sFlashLedHwIndex < 1 || sFlashLedHwIndex > 7)
            {
                throw new ManagedException("Incorrect Flash Led HwIndex !");
            }

            ushort maxCurrent;
            maxCurrent = 6000;//in mA

            // sCurrent_mA is unsigned, so only the upper limit needs checking; 0 mA passes.
            if (sCurrent_mA > maxCurrent)
            {
                throw new ManagedException($"Incorrect Led Current: {sCurrent_mA} mA, Max value: {maxCurrent} mA");
            }

            ushort pulseMin = 5; //in ms
            ushort pulseMax = 2000; //in ms

            // The constructor default of 0 ms fails this check, so the duration must also be set.
            if (sPulseDuration_ms < pulseMin || sPulseDuration_ms > pulseMax)
            {
                throw new ManagedException($"Incorrect Pulse Duration,: {sPulseDuration_ms} ms, Min value: {pulseMin} ms, Max value: {pulseMax} ms");
            }

            #endregion Safety

            // The index is at most 7 here, so the cast to byte loses nothing. The current after it
            // is scaled in int arithmetic, because the ushort is promoted, and the division
            // truncates. Example: 1000 mA gives 4,095,000 / 8000 = 511.875, sent as 511.
            dataList.Add((byte)sFlashLedHwIndex);

            //Use maxCurrent 6000m<.  // 6000mA * 4095 / 8000 = 3071   //int max 32 767 // if use 6000mA => need uint16
            dataList.AddRange(Conversions.UshortToBytes((ushort)(sCurrent_mA * 4095 / 8000)));
            // The pulse length goes out unscaled, in ms.
            dataList.AddRange(Conversions.UshortToBytes(sPulseDuration_ms));

            
            // sVoltage_ConvPts has no range check and is sent as the final byte.
            dataList.Add(sVoltage_ConvPts);


            return dataList.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sFlashLedHwIndex)}={sFlashLedHwIndex}" + LogDataSeparator +
                   $"{nameof(sCurrent_mA)}={sCurrent_mA}" + LogDataSeparator +
                   $"{nameof(sPulseDuration_ms)}={sPulseDuration_ms}" + LogDataSeparator +
                   $"{nameof(sVoltage_ConvPts)}={sVoltage_ConvPts}";
        }

        #endregion parse
    }
}
