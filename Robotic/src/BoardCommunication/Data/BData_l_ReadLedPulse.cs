/*
 * Decodes the LED current-monitoring answer for a measuring pulse: a LED mask, a sample count,
 * three raw current readings scaled into the _mA properties, and a LED id derived from the mask.
 * Only ParseData and ParsedDataToString are defined here, so the request carries whatever the base
 * class builds.
 */
using CommonData;
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_l_ReadLedPulse : BoardData, IBData_l_ReadLedPulse
    {
        public byte rSelectedLedMask { get; set; }
        public int rHwLedIdUsed { get; set; }
        public ushort rSampleCount { get; set; }
        public int rAverageCurrent_mA { get; set; }
        public int rMinCurrent_mA { get; set; }
        public int rMaxCurrent_mA { get; set; }
        private CommonDataEnumTypes.InstrumentType _instrumentType;

        public BData_l_ReadLedPulse() : base()
        {
            BoardDataId = nameof(BData_l_ReadLedPulse);
            FunctionCode = (byte)ReadWriteFunctionCode.ReadMeasuringPulseLedCurrentMonitoring;
            rSelectedLedMask = 0;
            rSampleCount = 0;
            rAverageCurrent_mA = 0;
            rMinCurrent_mA = 0;
            rMaxCurrent_mA = 0;
            _instrumentType = CommonDataEnumTypes.InstrumentType.ExAnalyzer;
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex error = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);

            if (dataArray.Length >= 9)
            {
                rSelectedLedMask = dataArray[0];
                rSampleCount = Conversions.BytesToUshort(dataArray[1], dataArray[2]);
                // Each current is raw × 1000 / 375.375, computed in float and truncated toward
                // zero; a raw 375 gives 375000 / 375.375 ≈ 999.0, stored as 999.
                rAverageCurrent_mA = (int)(Conversions.BytesToUshort(dataArray[3], dataArray[4]) * 1000 / 375.375f);
                rMinCurrent_mA = (int)(Conversions.BytesToUshort(dataArray[5], dataArray[6]) * 1000 / 375.375f);
                rMaxCurrent_mA = (int)(Conversions.BytesToUshort(dataArray[7], dataArray[8]) * 1000 / 375.375f);

                // The mask is shifted right by one, so bit 0 is ignored. Each single higher bit
                // maps to an id from 7 down to 1, no bit gives 0, and several bits give -1. For
                // example, 0x04 → 2 → 6, 0x03 → 1 → 7, and 0x06 → 3 → -1.
                rHwLedIdUsed = (rSelectedLedMask >> 1) switch
                {
                    0 => 0,
                    1 => 7,
                    2 => 6,
                    4 => 5,
                    8 => 4,
                    16 => 3,
                    32 => 2,
                    64 => 1,
                    _ => -1,
                };
            }
            else
            {
                error = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return error;
        }

        public override string ParsedDataToString()
        {
            return $"{nameof(rSelectedLedMask)}={rSelectedLedMask}{LogDataSeparator}{nameof(rHwLedIdUsed)}={rHwLedIdUsed}{LogDataSeparator}{nameof(rSampleCount)}={rSampleCount}{LogDataSeparator}{nameof(rAverageCurrent_mA)}={rAverageCurrent_mA}{LogDataSeparator}{nameof(rMinCurrent_mA)}={rMinCurrent_mA}{LogDataSeparator}{nameof(rMaxCurrent_mA)}={rMaxCurrent_mA}";
        }
    }
}
