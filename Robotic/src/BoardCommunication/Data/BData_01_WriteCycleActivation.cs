/*
 * Holds the request fields for board function 1 and turns them into the outgoing payload and a log
 * line. Only the send side is overridden here, so the class defines no answer fields of its own.
 */
using System.Collections.Generic;

using Robotic.Com232;
using CommonException.Data;
using CommonDataEnumTypes;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Function 1 frame, 7 bytes: thermo, iterations, IDSC, IDEC, IDSL, IDEL, activation (1 or 0).
    /// </summary>
    public class BData_01_WriteCycleActivation : BoardData, IBData_01_WriteCycleActivation
    {
        #region Properties

        public ThermoID sNumThermo { get; set; }
        public byte sNumIter { get; set; }
        public byte sIDSC { get; set; }
        public byte sIDEC { get; set; }
        public byte sIDSL { get; set; }
        public byte sIDEL { get; set; }
        public bool sActivation { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// With nothing set, the frame is the TC1 byte followed by six zero bytes, so activation
        /// defaults to off.
        /// </summary>
        public BData_01_WriteCycleActivation()
        {
            BoardDataId = nameof(BData_01_WriteCycleActivation);
            FunctionCode = 1;
            sActivation = false;
            sNumIter = 0;
            sIDSC = 0;
            sIDEC = 0;
            sIDSL = 0;
            sIDEL = 0;
            sNumThermo = ThermoID.TC1;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// For example, TC1 with sNumIter 3, IDs 1, 2, 3, 4 and sActivation true gives the TC1 byte
        /// followed by 3, 1, 2, 3, 4, 1.
        /// </summary>
        public override byte[] BuildData()
        {
            // Byte order is fixed by the board protocol; reordering these fields changes the
            // frame.
            var data = new List<byte> { (byte)sNumThermo, sNumIter, sIDSC, sIDEC, sIDSL, sIDEL, (sActivation ? (byte) 1   : (byte) 0) };
          
            return data.ToArray();
        }

        public override string BuiltDataToString()
        {
            // Values appear in frame order, joined by LogDataSeparator. The enum prints its name,
            // and the bool prints True or False rather than the 1 or 0 that is sent.
            string dataString = $"{nameof(sNumThermo)}={sNumThermo}{LogDataSeparator}{nameof(sNumIter)}={sNumIter}{LogDataSeparator}{nameof(sIDSC)}={sIDSC}{LogDataSeparator}{nameof(sIDEC)}={sIDEC}{LogDataSeparator}{nameof(sIDSL)}={sIDSL}{LogDataSeparator}{nameof(sIDEL)}={sIDEL}{LogDataSeparator}{nameof(sActivation)}={sActivation}";

            return dataString;
        }
        #endregion
    }
}   
