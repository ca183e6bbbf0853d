/*
 * Builds the one-byte payload for function code 0x51 that switches the general fan: 1 when
 * sActivation is true, 0 when false. It only sends data, so it has no parse override.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
    public class BData_Q_WriteGeneralFanActivation : BoardData, IBData_Q_WriteGeneralFanActivation
    {
        #region properties
        public bool sActivation { get; set; }

        #endregion properties

        #region constructor

        public BData_Q_WriteGeneralFanActivation() {
			BoardDataId = "BData_Q_WriteGeneralFanActivation";

			FunctionCode = 0x51;

			sActivation = false;
		}


        #endregion constructor

        #region parse

        public override byte[] BuildData() {
			List<byte> dataList = new List<byte>() { (byte)(sActivation ? 1 : 0) };
			return dataList.ToArray();
		}

	
        #endregion parse
	}
}
