/*
 * Builds a request that names one thermo-resistance PID by a single code character, and parses the
 * board's reply into up to six float temperatures. BuildData sends only that code byte. ParseData
 * reads the code echoed in the first reply byte and uses it to decide whether the payload holds
 * all six temperatures or just one. The rTempPID properties are written only by the constructor
 * and ParseData, and a single-PID reply updates only one of them, so the others keep their earlier
 * values. ParsedDataToString picks its fields from rCodePID, so its output reflects the last
 * ParseData call.
 */
using Robotic.Com232;
using System.Collections.Generic;
using CommonData.EnumTypes;
using CommonException.Data;
using Utility;


namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Read temperature set point for a thermo-resistance PID
    /// </summary>
    public class BData_t_ReadTemperatureSetPoint : BoardData, IBData_t_ReadTemperatureSetPoint
    {
        #region Variable
        /// <summary>
        /// Variable
        /// </summary>
        public char sCodePID { get; set; }
        /// <summary>
        /// Variable
        /// </summary>
        public char rCodePID { get; set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float rTempPID1 { get; private set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float rTempPID2 { get; private set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float rTempPID3 { get; private set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float rTempPID4 { get; private set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float rTempPID5 { get; private set; }
        /// <summary>
        /// Variable
        /// </summary>
        public float rTempPID6 { get; private set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public BData_t_ReadTemperatureSetPoint()
        {
            // Both codes start as the character '0', the code that ParseData treats as a reply
            // carrying all six temperatures. Every temperature starts at zero, so a value never
            // received reads as 0.
            BoardDataId = nameof(BData_t_ReadTemperatureSetPoint);
            FunctionCode = 116;
            sCodePID = '0';
            rCodePID = '0';
            rTempPID1 = 0;
            rTempPID2 = 0;
            rTempPID3 = 0;
            rTempPID4 = 0;
            rTempPID5 = 0;
            rTempPID6 = 0;
        }

        #region Class Public Methods

        /// <summary>
        /// Fill the boarddata structure
        /// Override this method to fill Data specific to each command
        /// </summary>
        /// <returns>
        /// List of parameters
        /// </returns>
        public override byte[] BuildData()
        {
            // The char is cast to a single byte, so only its low eight bits are sent; '3', for
            // example, goes out as the ASCII digit byte 0x33.
            var buffer = new List<byte> { (byte)sCodePID };
            return buffer.ToArray();
        }

        /// <summary>
        /// Parse received data
        /// Specific to each command
        /// </summary>
        /// <param name="dataArray">Data received from Board</param>
        /// <returns></returns>
        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            // The length is captured here; the checks below rely on it to keep each 4-byte float
            // read inside the array.
            var size = dataArray.Length;
            base.ParseData(dataArray);
            // Five bytes is the shortest accepted reply: one code byte plus one 4-byte float. On a
            // shorter reply the base parse has still run, but no property of this class changes.
            if (size < 5)
            {
                return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }

            // The first byte is stored as the echoed code even when it matches none of the cases
            // below. Such a reply updates no temperature and still returns NoError.
            rCodePID = (char)dataArray[0];
            // The byte is compared with ASCII digit characters, so the board must send the code as
            // text '0' to '6', not as the raw values 0 to 6.
            if (dataArray[0] == '0')
            {
                // An all-PID reply needs 25 bytes: the code byte followed by six consecutive
                // 4-byte floats, with PID1 at offsets 1-4 through PID6 at offsets 21-24.
                if (size < 25)
                {
                    return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
                }

                rTempPID1 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
                rTempPID2 = Conversions.BytesToFloat(dataArray[5], dataArray[6], dataArray[7], dataArray[8]);
                rTempPID3 = Conversions.BytesToFloat(dataArray[9], dataArray[10], dataArray[11], dataArray[12]);
                rTempPID4 = Conversions.BytesToFloat(dataArray[13], dataArray[14], dataArray[15], dataArray[16]);
                rTempPID5 = Conversions.BytesToFloat(dataArray[17], dataArray[18], dataArray[19], dataArray[20]);
                rTempPID6 = Conversions.BytesToFloat(dataArray[21], dataArray[22], dataArray[23], dataArray[24]);
            }
            else if (dataArray[0] == '1')
            {
                // A single-PID reply always carries its float at offsets 1-4, which the five-byte
                // check above guarantees. Only the matching property is overwritten: code '5', for
                // example, updates rTempPID5 and leaves PID1-4 and PID6 unchanged.
                rTempPID1 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
            }
            else if (dataArray[0] == '2')
            {
                rTempPID2 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
            }
            else if (dataArray[0] == '3')
            {
                rTempPID3 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
            }
            else if (dataArray[0] == '4')
            {
                rTempPID4 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
            }
            else if (dataArray[0] == '5')
            {
                rTempPID5 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
            }
            else if (dataArray[0] == '6')
            {
                rTempPID6 = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
            }

            return ErrorCodesBoardDriverIndex.NoError;
        }

        /// <summary>
        /// To string of the packet built
        /// Override this Method to show parameters
        /// </summary>
        /// <returns></returns>
        public override string BuiltDataToString()
        {
            return $"{nameof(sCodePID)}={sCodePID}";
        }

        /// <summary>
        /// To string of the packet received
        /// Override this Method to show parameters
        /// </summary>
        /// <returns></returns>
        public override string ParsedDataToString()
        {
            // The logged fields are chosen from the last echoed code, so values the last reply did
            // not refresh are not reported.
            if(rCodePID == '0')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID1)}={rTempPID1}{LogDataSeparator}"
                        + $"{nameof(rTempPID2)}={rTempPID2}{LogDataSeparator}"
                        + $"{nameof(rTempPID3)}={rTempPID3}{LogDataSeparator}"
                        + $"{nameof(rTempPID4)}={rTempPID4}{LogDataSeparator}"
                        + $"{nameof(rTempPID5)}={rTempPID5}{LogDataSeparator}"
                        + $"{nameof(rTempPID6)}={rTempPID6}{LogDataSeparator}";
            }
            else if(rCodePID == '1')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID1)}={rTempPID1}";
            }
            else if (rCodePID == '2')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID2)}={rTempPID2}";
            }
            else if (rCodePID == '3')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID3)}={rTempPID3}";
            }
            else if (rCodePID == '4')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID4)}={rTempPID4}";
            }
            else if (rCodePID == '5')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID5)}={rTempPID5}";
            }
            else if (rCodePID == '6')
            {
                return $"{nameof(rCodePID)}={rCodePID}{LogDataSeparator}"
                        + $"{nameof(rTempPID6)}={rTempPID6}";
            }
            // A code outside '0' to '6' logs only the code itself, which matches ParseData storing
            // no temperature for such a code.
            return $"{nameof(rCodePID)}={rCodePID}";
        }

        #endregion
    }
}
