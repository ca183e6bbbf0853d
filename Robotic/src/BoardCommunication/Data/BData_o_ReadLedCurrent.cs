/*
 * Sends a one-byte position for function code 0x6F and decodes the answer into a measurement count
 * and 100 current samples. ParseData needs at least 202 bytes: two for rNbMes, then 100 two-byte
 * raw values. Each raw value is scaled and stored in rData. A shorter answer leaves the previous
 * values and returns a short-answer code. Only the position and the count are logged, not the
 * samples.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using CommonDataEnumTypes;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	public class BData_o_ReadLedCurrent : BoardData, IBData_o_ReadLedCurrent {
		private InstrumentType _instrumentType;

		#region properties
		public byte sPosition { get; set; }

        public ushort rNbMes { get; set; }

		/// <summary>
		/// data are in µA
		/// </summary>
		public ushort[] rData { get; set; }

		#endregion properties

		#region constructor

		public BData_o_ReadLedCurrent() {
			BoardDataId = "BData_o_ReadLedCurrent";
			FunctionCode = 0x6F;

            sPosition = 0;
            rNbMes = 0;
            rData = new ushort[0];

            _instrumentType = InstrumentType.ExAnalyzer;
        }

		#endregion constructor

		#region parse

		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
		{
			ErrorCodesBoardDriverIndex ret = ErrorCodesBoardDriverIndex.NoError;

			base.ParseData(dataArray);


            if (dataArray.Length >= 202)
            {
                rNbMes = Conversions.BytesToUshort(dataArray[0], dataArray[1]);

                // Copying from offset 2 puts sample i at bytes 2i and 2i+1 of the copy. Bytes past
                // the first 202 are copied but never read.
                byte[] dataArrayToTreat = new byte[dataArray.Length - 2];
                System.Array.Copy(dataArray, 2, dataArrayToTreat, 0, dataArray.Length-2);

                rData = new ushort[100];
                // The loop always reads 100 samples, whatever value rNbMes holds.
                for (int i = 0; i < 100; i++)
				{
					double data = Conversions.BytesToUshort(dataArrayToTreat[i * 2], dataArrayToTreat[i * 2 + 1]);

                    // Example: raw 3754 gives 3754 / 375.375 * 1000 = 10000.67, and the cast to
                    // ushort truncates it to 10000.
                    data = data / 375.375 * 1000;

					rData[i] = (ushort)data;
				}		
            }
            else
            {
                ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }

            return ret;
		}

		public override byte[] BuildData() {
			List<byte> dataList = new List<byte>() { sPosition };
			return dataList.ToArray();
		}

		public override string BuiltDataToString() {
			return $"{nameof(sPosition)}={sPosition}";
		}

		public override string ParsedDataToString() {
			return $"{nameof(rNbMes)}={rNbMes}";
		}

		#endregion parse
	}
}
