/*
 * Write command with function code 5 that describes one cycle step for a thermocycler; it defaults
 * to TC1 with every numeric field at zero.
 */
using System.Collections.Generic;

using Robotic.Com232;
using CommonException.Data;
using CommonDataEnumTypes;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_05_WriteCycleStep : BoardData, IBData_05_WriteCycleStep
    {
        #region Properties

        public ThermoID sNumThermo { get; set; }
        public byte sStepId { get; set; }
        public ushort sDuration { get; set; }
        public ushort sPressureSetPoint { get; set; }
        public float sSlope { get; set; }
        #endregion


        #region Constructors

        public BData_05_WriteCycleStep()
        {
            BoardDataId = nameof(BData_05_WriteCycleStep);
            FunctionCode = 5;
            sSlope = 0.0f;
            sPressureSetPoint = 0;
            sDuration = 0;
            sStepId = 0;
            sNumThermo = ThermoID.TC1;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// The order here defines the frame: thermocycler ID as a byte, then step ID, duration and
        /// pressure set point, then slope through FloatToBytes. The ushort fields use the same
        /// conversion helper as the other commands.
        /// </summary>
        public override byte[] BuildData()
        {
            var data = new List<byte> { (byte)sNumThermo, sStepId};

            data.AddRange(sDuration.UshortToBytes());

            data.AddRange(sPressureSetPoint.UshortToBytes());

            data.AddRange(sSlope.FloatToBytes());

            return data.ToArray();
        }

        public override string BuiltDataToString()
        {            
            string dataString = $"{nameof(sNumThermo)}={sNumThermo}{LogDataSeparator}{nameof(sStepId)}={sStepId}{LogDataSeparator}{nameof(sDuration)}={sDuration}" +
                $"{LogDataSeparator}{nameof(sPressureSetPoint)}={sPressureSetPoint}{LogDataSeparator}{nameof(sSlope)}={sSlope}";

            return dataString;
        }
        #endregion
    }
}
