/*
 * Builds the request that writes six temperature offsets, sOffsetTempPID1 through sOffsetTempPID6,
 * as one payload of float encodings laid end to end with no count or index bytes.
 */
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_F_WriteTcTempOffset : BoardData, IBData_F_WriteTcTempOffset
    {
        public float sOffsetTempPID1 { get; set; }
        public float sOffsetTempPID2 { get; set; }
        public float sOffsetTempPID3 { get; set; }
        public float sOffsetTempPID4 { get; set; }
        public float sOffsetTempPID5 { get; set; }
        public float sOffsetTempPID6 { get; set; }

        /// <summary>
        /// All six offsets start at 0.0, so sending without setting them writes zero offsets to the
        /// board.
        /// </summary>
        public BData_F_WriteTcTempOffset() : base()
        {
            BoardDataId = nameof(BData_F_WriteTcTempOffset);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteTCTempOffset;
            sOffsetTempPID1 = 0.0f;
            sOffsetTempPID2 = 0.0f;
            sOffsetTempPID3 = 0.0f;
            sOffsetTempPID4 = 0.0f;
            sOffsetTempPID5 = 0.0f;
            sOffsetTempPID6 = 0.0f;
        }

        public override byte[] BuildData()
        {
            // Position alone tells the board which offset is which, so PID1 must come first and
            // PID6 last; the byte layout of each float comes from Conversions.FloatToBytes.
            List<byte> dataArrayToSend = new List<byte>();

            dataArrayToSend.AddRange(Conversions.FloatToBytes(sOffsetTempPID1));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sOffsetTempPID2));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sOffsetTempPID3));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sOffsetTempPID4));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sOffsetTempPID5));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sOffsetTempPID6));
            return dataArrayToSend.ToArray();
        }

        public override string BuiltDataToString()
        {
            return $"{nameof(sOffsetTempPID1)}={sOffsetTempPID1}{nameof(sOffsetTempPID2)}={sOffsetTempPID2}{nameof(sOffsetTempPID3)}={sOffsetTempPID3}{nameof(sOffsetTempPID4)}={sOffsetTempPID4}{nameof(sOffsetTempPID5)}={sOffsetTempPID5}{nameof(sOffsetTempPID6)}={sOffsetTempPID6}";
        }
    }
}
