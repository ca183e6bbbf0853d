/*
 * Builds a one-byte request from sCodePID and parses the reply into a regulation flag, an error
 * byte, a float temperature and a ushort PWM value for each of six channels. The reply starts with
 * the echoed code byte, followed by 8-byte channel blocks laid out as flag, error, four float
 * bytes and two PWM bytes. Code '0' fills all six channels from consecutive blocks. Codes '1' to
 * '6' fill only that channel from the single block at offset 1, and the other channels keep
 * whatever an earlier parse left. ParsedDataToString picks which fields to log from rCodePID, so
 * its output follows the last ParseData call.
 */
using CommonException.Data;
using Utility;
using System.Collections.Generic;
using Robotic.Com232;

namespace Robotic.BoardCommunication.Data {
	/// <summary>
	/// Requests regulation status by a one-character code: '0' returns all six channels, '1' to '6'
	/// return one channel.
	/// </summary>
	public class BData_S_ReadTempPID : BoardData, IBData_S_ReadTempPID {
		#region properties

		/// <summary>
		/// Sent as the low byte of the char, so '0' goes out as 0x30.
		/// </summary>
		public char sCodePID { get; set; }
		/// <summary>
		/// Taken from the first reply byte whenever the reply has at least 9 bytes. This happens
		/// before the 49-byte check for code '0' and also for unknown codes.
		/// </summary>
		public char rCodePID { get; set; }

		/// <summary>
		/// Each flag keeps its previous value until a reply for its own channel, or for code '0',
		/// is parsed.
		/// </summary>
		public bool rIsRegulatedPID1 { get; set; }
		public bool rIsRegulatedPID2 { get; set; }
		public bool rIsRegulatedPID3 { get; set; }
		public bool rIsRegulatedPID4 { get; set; }
		public bool rIsRegulatedPID5 { get; set; }
		public bool rIsRegulatedPID6 { get; set; }

		/// <summary>
		/// Raw error byte, copied unchanged from the second byte of the channel's block.
		/// </summary>
		public byte rErrorPID1 { get; set; }
		public byte rErrorPID2 { get; set; }
		public byte rErrorPID3 { get; set; }
		public byte rErrorPID4 { get; set; }
		public byte rErrorPID5 { get; set; }
		public byte rErrorPID6 { get; set; }

		/// <summary>
		/// Decoded by Conversions.BytesToFloat from bytes 2 to 5 of the channel's block, passed in
		/// wire order.
		/// </summary>
		public float rTempPID1 { get; set; }
		public float rTempPID2 { get; set; }
		public float rTempPID3 { get; set; }
		public float rTempPID4 { get; set; }
		public float rTempPID5 { get; set; }
		public float rTempPID6 { get; set; }

		/// <summary>
		/// Decoded by Conversions.BytesToUshort from the last two bytes of the channel's block.
		/// These are never logged.
		/// </summary>
		public ushort rPwmPID1 { get; set; }
		public ushort rPwmPID2 { get; set; }
		public ushort rPwmPID3 { get; set; }
		public ushort rPwmPID4 { get; set; }
		public ushort rPwmPID5 { get; set; }
		public ushort rPwmPID6 { get; set; }

		#endregion properties

		#region constructor

		/// <summary>
		/// Defaults to code '0', so a request sent without setting sCodePID asks for all six
		/// channels.
		/// </summary>
		public BData_S_ReadTempPID() {
			BoardDataId = "BData_S_ReadTempPID";
			FunctionCode = 0x53;

			sCodePID = '0';
			rCodePID = '0';

			rIsRegulatedPID1 = false;
			rIsRegulatedPID2 = false;
			rIsRegulatedPID3 = false;
			rIsRegulatedPID4 = false;
			rIsRegulatedPID5 = false;
			rIsRegulatedPID6 = false;

			rErrorPID1 = 0;
			rErrorPID2 = 0;
			rErrorPID3 = 0;
			rErrorPID4 = 0;
			rErrorPID5 = 0;
			rErrorPID6 = 0;

			rTempPID1 = 0;
			rTempPID2 = 0;
			rTempPID3 = 0;
			rTempPID4 = 0;
			rTempPID5 = 0;
			rTempPID6 = 0;

			rPwmPID1 = 0;
			rPwmPID2 = 0;
			rPwmPID3 = 0;
			rPwmPID4 = 0;
			rPwmPID5 = 0;
			rPwmPID6 = 0;
		}

		#endregion constructor

		#region parse

		//function appelé à l'envoi de la commande sur le port série
		public override byte[] BuildData() {
			// The cast keeps only the low 8 bits of the char. '3' goes out as 0x33, and a char
			// above U+00FF would wrap.
			List<byte> dataList = new List<byte>() { (byte)sCodePID };
			return dataList.ToArray();
		}

		//function appelé par driver pour analyser et remplir les variables de sortie
		public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray) {
			// The length is read before base.ParseData, so a null array throws here.
			int length = dataArray.Length;

			base.ParseData(dataArray);

			// Nine bytes are the minimum, enough for the code and one channel block.
			if (length < 9) {
				return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
			}

			// When the code is '0' but the reply has only 9 to 48 bytes, this field is already
			// updated when the insufficient-length result is returned, and no channel field
			// changes.
			rCodePID = (char)dataArray[0];

			// For code '0' all six blocks must be present, 1 + 6 * 8 = 49 bytes.
			if (dataArray[0] == 0x30) {
				if (length < 49) {
					return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
				}

				// Only a flag byte equal to exactly 1 counts as regulated.
				rIsRegulatedPID1 = (dataArray[1] == 1) ? true : false;
				// Block n starts at 1 + 8 * (n - 1). For channel 3 that is offset 17: the flag is
				// at 17, the error at 18, the float at 19 to 22 and the PWM at 23 to 24.
				rErrorPID1 = dataArray[2];
				rTempPID1 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID1 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);

				rIsRegulatedPID2 = (dataArray[9] == 1) ? true : false;
				rErrorPID2 = dataArray[10];
				rTempPID2 = Conversions.BytesToFloat(dataArray[11], dataArray[12], dataArray[13], dataArray[14]);
				rPwmPID2 = Conversions.BytesToUshort(dataArray[15], dataArray[16]);

				rIsRegulatedPID3 = (dataArray[17] == 1) ? true : false;
				rErrorPID3 = dataArray[18];
				rTempPID3 = Conversions.BytesToFloat(dataArray[19], dataArray[20], dataArray[21], dataArray[22]);
				rPwmPID3 = Conversions.BytesToUshort(dataArray[23], dataArray[24]);

				rIsRegulatedPID4 = (dataArray[25] == 1) ? true : false;
				rErrorPID4 = dataArray[26];
				rTempPID4 = Conversions.BytesToFloat(dataArray[27], dataArray[28], dataArray[29], dataArray[30]);
				rPwmPID4 = Conversions.BytesToUshort(dataArray[31], dataArray[32]);

				rIsRegulatedPID5 = (dataArray[33] == 1) ? true : false;
				rErrorPID5 = dataArray[34];
				rTempPID5 = Conversions.BytesToFloat(dataArray[35], dataArray[36], dataArray[37], dataArray[38]);
				rPwmPID5 = Conversions.BytesToUshort(dataArray[39], dataArray[40]);

				rIsRegulatedPID6 = (dataArray[41] == 1) ? true : false;
				rErrorPID6 = dataArray[42];
				rTempPID6 = Conversions.BytesToFloat(dataArray[43], dataArray[44], dataArray[45], dataArray[46]);
				rPwmPID6 = Conversions.BytesToUshort(dataArray[47], dataArray[48]);
			}
			else if (dataArray[0] == 0x31) {
				// Codes 0x31 to 0x36 are the characters '1' to '6'. Each single-channel reply
				// holds its block at offset 1, so only bytes 1 to 8 are read and the 9-byte
				// minimum is enough.
				rIsRegulatedPID1 = (dataArray[1] == 1) ? true : false;
				rErrorPID1 = dataArray[2];
				rTempPID1 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID1 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);
			}
			else if (dataArray[0] == 0x32) {
				rIsRegulatedPID2 = (dataArray[1] == 1) ? true : false;
				rErrorPID2 = dataArray[2];
				rTempPID2 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID2 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);
			}
			else if (dataArray[0] == 0x33) {
				rIsRegulatedPID3 = (dataArray[1] == 1) ? true : false;
				rErrorPID3 = dataArray[2];
				rTempPID3 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID3 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);
			}
			else if (dataArray[0] == 0x34) {
				rIsRegulatedPID4 = (dataArray[1] == 1) ? true : false;
				rErrorPID4 = dataArray[2];
				rTempPID4 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID4 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);
			}
			else if (dataArray[0] == 0x35) {
				rIsRegulatedPID5 = (dataArray[1] == 1) ? true : false;
				rErrorPID5 = dataArray[2];
				rTempPID5 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID5 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);
			}
			else if (dataArray[0] == 0x36) {
				rIsRegulatedPID6 = (dataArray[1] == 1) ? true : false;
				rErrorPID6 = dataArray[2];
				rTempPID6 = Conversions.BytesToFloat(dataArray[3], dataArray[4], dataArray[5], dataArray[6]);
				rPwmPID6 = Conversions.BytesToUshort(dataArray[7], dataArray[8]);
			}

			// An unknown code still returns NoError with only rCodePID updated.
			return ErrorCodesBoardDriverIndex.NoError;
		}

		/// <summary>
		/// Logs the requested code, which may differ from the echoed rCodePID.
		/// </summary>
		public override string BuiltDataToString() {
			return $"{nameof(sCodePID)}={sCodePID}";
		}

		/// <summary>
		/// PWM values are parsed but never logged; the output follows the echoed code.
		/// </summary>
		public override string ParsedDataToString() {
			// For code '0', logs the code followed by regulation flag, error and temperature for
			// each of the six channels, 19 fields in all.
			if (rCodePID == '0') {
				return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
					   $"{nameof(rIsRegulatedPID1)}={rIsRegulatedPID1}" + LogDataSeparator +
					   $"{nameof(rErrorPID1)}={rErrorPID1}" + LogDataSeparator +
					   $"{nameof(rTempPID1)}={rTempPID1}" + LogDataSeparator +
					   $"{nameof(rIsRegulatedPID2)}={rIsRegulatedPID2}" + LogDataSeparator +
					   $"{nameof(rErrorPID2)}={rErrorPID2}" + LogDataSeparator +
					   $"{nameof(rTempPID2)}={rTempPID2}" + LogDataSeparator +
					   $"{nameof(rIsRegulatedPID3)}={rIsRegulatedPID3}" + LogDataSeparator +
					   $"{nameof(rErrorPID3)}={rErrorPID3}" + LogDataSeparator +
					   $"{nameof(rTempPID3)}={rTempPID3}" + LogDataSeparator +
					   $"{nameof(rIsRegulatedPID4)}={rIsRegulatedPID4}" + LogDataSeparator +
					   $"{nameof(rErrorPID4)}={rErrorPID4}" + LogDataSeparator +
					   $"{nameof(rTempPID4)}={rTempPID4}" + LogDataSeparator +
					   $"{nameof(rIsRegulatedPID5)}={rIsRegulatedPID5}" + LogDataSeparator +
					   $"{nameof(rErrorPID5)}={rErrorPID5}" + LogDataSeparator +
					   $"{nameof(rTempPID5)}={rTempPID5}" + LogDataSeparator +
					   $"{nameof(rIsRegulatedPID6)}={rIsRegulatedPID6}" + LogDataSeparator +
					   $"{nameof(rErrorPID6)}={rErrorPID6}" + LogDataSeparator +
					   $"{nameof(rTempPID6)}={rTempPID6}";
			}
			else {
				// Each single-channel code logs only that channel's fields. Other channels may
				// still hold values from an earlier reply, but they are not shown.
				if (rCodePID == '1') {
					return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
						   $"{nameof(rIsRegulatedPID1)}={rIsRegulatedPID1}" + LogDataSeparator +
						   $"{nameof(rErrorPID1)}={rErrorPID1}" + LogDataSeparator +
						   $"{nameof(rTempPID1)}={rTempPID1}";
				}
				else if (rCodePID == '2') {
					return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
						   $"{nameof(rIsRegulatedPID2)}={rIsRegulatedPID2}" + LogDataSeparator +
						   $"{nameof(rErrorPID2)}={rErrorPID2}" + LogDataSeparator +
						   $"{nameof(rTempPID2)}={rTempPID2}";
				}
				else if (rCodePID == '3') {
					return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
						   $"{nameof(rIsRegulatedPID3)}={rIsRegulatedPID3}" + LogDataSeparator +
						   $"{nameof(rErrorPID3)}={rErrorPID3}" + LogDataSeparator +
						   $"{nameof(rTempPID3)}={rTempPID3}";
				}
				else if (rCodePID == '4') {
					return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
						   $"{nameof(rIsRegulatedPID4)}={rIsRegulatedPID4}" + LogDataSeparator +
						   $"{nameof(rErrorPID4)}={rErrorPID4}" + LogDataSeparator +
						   $"{nameof(rTempPID4)}={rTempPID4}";
				}
				else if (rCodePID == '5') {
					return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
						   $"{nameof(rIsRegulatedPID5)}={rIsRegulatedPID5}" + LogDataSeparator +
						   $"{nameof(rErrorPID5)}={rErrorPID5}" + LogDataSeparator +
						   $"{nameof(rTempPID5)}={rTempPID5}";
				}
				else if (rCodePID == '6') {
					return $"{nameof(rCodePID)}={rCodePID}" + LogDataSeparator +
						   $"{nameof(rIsRegulatedPID6)}={rIsRegulatedPID6}" + LogDataSeparator +
						   $"{nameof(rErrorPID6)}={rErrorPID6}" + LogDataSeparator +
						   $"{nameof(rTempPID6)}={rTempPID6}";
				}
			}
			// Reached for any echoed code outside '0' to '6', such as one left by an unknown
			// reply. Only the code is logged.
			return $"{nameof(rCodePID)}={rCodePID}";
		}

        #endregion parse
    }
}
