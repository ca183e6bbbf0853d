/*
 * Reads one thermo's cycle state through board function 2: BuildData sends only the thermo byte,
 * ParseData copies the board's answer into the r properties, and the two ToString methods give log
 * lines. The r properties keep their constructor defaults of zero, false and TC1 until a parse of
 * at least twelve bytes succeeds, so callers should check ParseData's return code before using
 * them.
 */
using System.Collections.Generic;

using Robotic.Com232;
using CommonException.Data;
using CommonDataEnumTypes;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Function 2: sends the thermo ID and receives a 12-byte cycle state.
    /// </summary>
    public class BData_02_ReadCycleState : BoardData, IBData_02_ReadCycleState
    {
        #region Properties
        public ThermoID sNumThermo { get; set; }
        /// <summary>
        /// Read back from answer byte 0 and never compared with sNumThermo.
        /// </summary>
        public ThermoID rNumThermo { get; set; }
        public byte rNumIter { get; set; }
        public byte rIDSC { get; set; }
        public byte rIDEC { get; set; }
        public byte rIDSL { get; set; }
        public byte rIDEL { get; set; }
        public bool rActivation { get; set; }    //Enable=1    
        public bool rEndCycle { get; set; }        //false = Cycling in progress ; true = Cycling terminated
        public byte rPosCycle { get; set; }
        public byte rNbIterDone { get; set; }
        public byte rNbIterTot { get; set; }
        /// <summary>
        /// rError comes from byte 10 and rIdErr from byte 11; rIdErr is copied as a raw byte
        /// whether or not rError is set.
        /// </summary>
        public bool rError { get; set; }
        public byte rIdErr { get; set; }
        #endregion

        #region Constructors
        public BData_02_ReadCycleState()
        {
            BoardDataId = nameof(BData_02_ReadCycleState);
            FunctionCode = 2;
            rEndCycle = false;
            rActivation = false;
            rNumIter = 0;
            rIDSC = 0;
            rIDEC = 0;
            rIDSL = 0;
            rIDEL = 0;

            rPosCycle = 0;
            rNbIterDone = 0;
            rNbIterTot = 0;

            rNumThermo = ThermoID.TC1;
            sNumThermo = ThermoID.TC1;
            rError = false;
            rIdErr = 0;
        }
        #endregion


        #region Public Methods

        public override byte[] BuildData()
        {
            var data = new List<byte> { (byte)sNumThermo };

            return data.ToArray();
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex retCode = ErrorCodesBoardDriverIndex.NoError;

            // The base parse runs before the length check, so it also runs on a short answer.
            base.ParseData(dataArray);

            // Needs at least 12 bytes, indexes 0 to 11; a shorter answer leaves all r fields
            // unchanged and reports a shape error.
            if (dataArray.Length > 11)
            {
                // The byte is cast without a range check, so a value outside ThermoID's named
                // members still yields an enum value.
                this.rNumThermo = (ThermoID)dataArray[0];

                // Boolean fields are true only for the YES value; any other byte reads as false.
                this.rEndCycle = (dataArray[1] == (byte)CommonDataEnumTypes.BoardDataRet.YES);
                this.rPosCycle = dataArray[2];
                this.rNbIterDone = dataArray[3];
                // For example, bytes 3 and 4 holding 2 and 5 read as two of five iterations done.
                this.rNbIterTot = dataArray[4];

                // rNumIter is never parsed, so it always stays 0, though ParsedDataToString logs
                // it.
                this.rIDSC = dataArray[5];
                this.rIDEC = dataArray[6];
                this.rIDSL = dataArray[7];
                this.rIDEL = dataArray[8];

                this.rActivation = (dataArray[9] == (byte)CommonDataEnumTypes.BoardDataRet.YES);
                this.rError = (dataArray[10] == (byte)CommonDataEnumTypes.BoardDataRet.YES);
                this.rIdErr = dataArray[11];
            }
            else
            {
                /*bad shape!!*/
                retCode = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            // Only the first twelve bytes are used; a longer answer is accepted and its extra
            // bytes are ignored.
            return retCode;
        }

        public override string BuiltDataToString()
        {            
            // Unlike the other log builders shown, this one ends with a trailing LogDataSeparator.
            string dataString = $"{nameof(sNumThermo)}={sNumThermo}{LogDataSeparator}";

            return dataString;
        }

        public override string ParsedDataToString()
        {            
            // Every r property is logged, so after a short answer the line shows the constructor
            // defaults.
            string dataString = $"{nameof(rNumThermo)}={rNumThermo}{LogDataSeparator}" +
                $"{nameof(rNumIter)}={rNumIter}{LogDataSeparator}{nameof(rIDSC)}={rIDSC}{LogDataSeparator}{nameof(rIDEC)}={rIDEC}" +
                $"{LogDataSeparator}{nameof(rIDSL)}={rIDSL}{LogDataSeparator}{nameof(rIDEL)}={rIDEL}{LogDataSeparator}{nameof(rActivation)}={rActivation}" + 
                $"{LogDataSeparator}{nameof(rEndCycle)}={rEndCycle}{LogDataSeparator}{nameof(rPosCycle)}={rPosCycle}{LogDataSeparator}" +
                $"{nameof(rNbIterDone)}={rNbIterDone}{LogDataSeparator}{nameof(rNbIterTot)}={rNbIterTot}{LogDataSeparator}{nameof(rError)}={rError}{LogDataSeparator}{nameof(rIdErr)}={rIdErr}";

            return dataString;
        }
        #endregion
    }
}
