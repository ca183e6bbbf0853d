/*
 * Collects cycle steps read back from the board, one step per exchange. BuildData asks for a plate
 * and step, and ParseData stores the returned duration, temperature and slope into tables kept
 * across calls. Reading a whole cycle means repeating the request for each step id, and the tables
 * keep every step received so far.
 */
using CommonData;
using CommonException.Data;
using Robotic.Com232;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_g_ReadCycleSteps : BoardData, IBData_g_ReadCycleSteps
    {
        public CommonDataEnumTypes.HeatingPlateID sHeatingPlate { get; set; }
        public byte sStep { get; set; }
        public List<ushort[]> rDurations { get; set; }
        public List<float[]> rTemps { get; set; }
        public List<float[]> rSlopes { get; set; }

        public BData_g_ReadCycleSteps() : base()
        {
            BoardDataId = nameof(BData_g_ReadCycleSteps);
            FunctionCode = (byte)ReadWriteFunctionCode.ReadCycleStep;
            sHeatingPlate = 0;
            sStep = 0;
            // There are three tables for each value, one per plate index 0 to 2, and each has 255
            // slots for step ids 0 to 254.
            rDurations = new List<ushort[]>() { new ushort[255], new ushort[255], new ushort[255] };
            rTemps = new List<float[]>() { new float[255], new float[255], new float[255] };
            rSlopes = new List<float[]>() { new float[255], new float[255], new float[255] };
        }

        public override byte[] BuildData()
        {
            return new List<byte>() { (byte)sHeatingPlate, sStep }.ToArray();
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            base.ParseData(dataArray);

            if (dataArray.Length >= 12)
            {
                // The slot is chosen by the plate and step echoed in the answer, not by the
                // request's properties. A plate byte above 2 or a step byte of 255 makes the
                // indexing throw.
                byte sHeatingPlate = dataArray[0];
                byte sIdStep = dataArray[1];
                rDurations[sHeatingPlate][sIdStep] = Conversions.BytesToUshort(dataArray[2], dataArray[3]);
                rTemps[sHeatingPlate][sIdStep] = Conversions.BytesToFloat(dataArray[4], dataArray[5], dataArray[6], dataArray[7]);
                rSlopes[sHeatingPlate][sIdStep] = Conversions.BytesToFloat(dataArray[8], dataArray[9], dataArray[10], dataArray[11]);

                SetTime();
            }
            else
            {
                return ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            }
            return ErrorCodesBoardDriverIndex.NoError;
        }
    }
}
