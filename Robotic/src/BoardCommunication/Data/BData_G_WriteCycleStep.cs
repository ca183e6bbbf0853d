/*
 * Builds the request that writes one step of a heating-plate cycle: the plate and step id as
 * single bytes, then the step duration, target temperature and slope, in that order.
 */
using CommonData;
using Robotic.Com232;
using Utility;
namespace Robotic.BoardCommunication.Data
{
    public class BData_G_WriteCycleStep : BoardData, IBData_G_WreiteCycleStep
    {
        public CommonDataEnumTypes.HeatingPlateID sHeatingPlate { get; set; }
        public byte sIdStep { get; set; }
        public ushort sDuration { get; set; }
        public float sTempHP { get; set; }
        public float sSlopeHP { get; set; }

        public BData_G_WriteCycleStep() : base()
        {
            BoardDataId = nameof(BData_G_WriteCycleStep);
            FunctionCode = (byte)ReadWriteFunctionCode.WriteCycleStep;
            sHeatingPlate = 0;
            sIdStep = 0;
            sDuration = 0;
            sTempHP = 0.0f;
            sSlopeHP = 0.0f;
        }

        public override byte[] BuildData()
        {
            // The plate enum goes out as its numeric byte value ahead of sIdStep. The board reads
            // fields by offset, so inserting or reordering fields here shifts every later value.
            List<byte> dataArrayToSend = new List<byte>() { (byte)sHeatingPlate, sIdStep };
            // Duration is a ushort, so it ranges from 0 to 65535; its byte order is whatever
            // Conversions.UshortToBytes produces.
            dataArrayToSend.AddRange(Conversions.UshortToBytes(sDuration));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sTempHP));
            dataArrayToSend.AddRange(Conversions.FloatToBytes(sSlopeHP));
            return dataArrayToSend.ToArray();
        }
        public override string BuiltDataToString()
        {
            return $"{nameof(sHeatingPlate)}={sHeatingPlate}{LogDataSeparator}{nameof(sIdStep)}={sIdStep}{LogDataSeparator}{nameof(sDuration)}={sDuration}{LogDataSeparator}{nameof(sTempHP)}={sTempHP}{LogDataSeparator}{nameof(sSlopeHP)}={sSlopeHP}";
        }
    }
}
