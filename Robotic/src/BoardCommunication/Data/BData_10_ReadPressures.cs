/*
 * Decodes the board's answer to function 0x10, which holds one status byte of eight flags, three
 * pressure readings as floats, and a pump timeout flag. Per-channel values live in two-entry lists
 * at index 0 and index 1, which the log labels TC1 and TC2. ParseData overwrites the properties in
 * place only when the payload is long enough, so after a short answer the caller still sees the
 * previous values.
 */
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;
using Utility;

namespace Robotic.BoardCommunication.Data
{
    public class BData_10_ReadPressures : BoardData, IBData_10_ReadPressures
    {
        public List<bool> rThermoError { get; set; }
        public List<bool> rThermoRegulActiv { get; set; }
        public bool rTankRegulActiv { get; set; }
        public List<bool> rThermoRegulated { get; set; }
        public bool rTankRegulated { get; set; }
        public float rPressureTank { get; set; }
        public List<float> rPressureThermo { get; set; }
        public bool rPumpOperationTimeout { get; set; }

        public BData_10_ReadPressures()
        {
            BoardDataId = "BData_10_ReadPressures";
            FunctionCode = 0x10;

            // Every list is pre-filled with two entries because ParseData assigns by index, and a
            // List indexer throws on an index not below Count.
            rThermoError = new List<bool>();
            rThermoError.AddRange(new List<bool>() { false, false });
            rThermoRegulActiv = new List<bool>();
            rThermoRegulActiv.AddRange(new List<bool>() { false, false });
            rTankRegulActiv = false;
            rThermoRegulated = new List<bool>();
            rThermoRegulated.AddRange(new List<bool>() { false, false });
            rTankRegulated = false;
            rPressureTank = 0;
            rPressureThermo = new List<float>();
            rPressureThermo.AddRange(new List<float>() { 0, 0 });
            rPumpOperationTimeout = false;
        }

        public override ErrorCodesBoardDriverIndex ParseData(byte[] dataArray)
        {
            ErrorCodesBoardDriverIndex _ret = ErrorCodesBoardDriverIndex.NoError;
            base.ParseData(dataArray);
            // 14 bytes are needed: status byte at 0, tank pressure in 1 to 4, channel 0 pressure
            // in 5 to 8, channel 1 pressure in 9 to 12, and the timeout flag at 13.
            if (dataArray.Length >= 14)
            {
                // The status bits, from high to low, are: error for channel 1, then channel 0;
                // regulation active for channel 1, channel 0 and the tank; regulated for channel
                // 1, channel 0 and the tank. For example, 0x4B sets rThermoError[0],
                // rTankRegulActiv, rThermoRegulated[0] and rTankRegulated and clears the rest.
                rThermoError[1] = ((dataArray[0] & 0x80) != 0);
                rThermoError[0] = ((dataArray[0] & 0x40) != 0);
                rThermoRegulActiv[1] = ((dataArray[0] & 0x20) != 0);
                rThermoRegulActiv[0] = ((dataArray[0] & 0x10) != 0);
                rTankRegulActiv = ((dataArray[0] & 0x08) != 0);
                rThermoRegulated[1] = ((dataArray[0] & 0x04) != 0);
                rThermoRegulated[0] = ((dataArray[0] & 0x02) != 0);
                rTankRegulated = ((dataArray[0] & 0x01) != 0);
                // Each pressure takes four consecutive bytes, handed to Conversions.BytesToFloat
                // in payload order.
                rPressureTank = Conversions.BytesToFloat(dataArray[1], dataArray[2], dataArray[3], dataArray[4]);
                rPressureThermo[0] = Conversions.BytesToFloat(dataArray[5], dataArray[6], dataArray[7], dataArray[8]);
                rPressureThermo[1] = Conversions.BytesToFloat(dataArray[9], dataArray[10], dataArray[11], dataArray[12]);
                // Any nonzero byte counts as a timeout, unlike the exact test for 1 in
                // BData_0A_ReadRegulThermo.
                rPumpOperationTimeout = (dataArray[13] != 0);
            }
            else _ret = ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength;
            return _ret;
        }

        public override string ParsedDataToString()
            => $"{nameof(rThermoError)}TC1={rThermoError[0]}{LogDataSeparator}{nameof(rThermoError)}TC2={rThermoError[1]}{LogDataSeparator}{nameof(rThermoRegulActiv)}TC1={rThermoRegulActiv[0]}{LogDataSeparator}{nameof(rThermoRegulActiv)}TC2={rThermoRegulActiv[1]}{LogDataSeparator}{nameof(rTankRegulActiv)}={rTankRegulActiv}{LogDataSeparator}{nameof(rThermoRegulated)}TC1={rThermoRegulated[0]}{LogDataSeparator}{nameof(rThermoRegulated)}TC2={rThermoRegulated[1]}{LogDataSeparator}{nameof(rTankRegulated)}={rTankRegulated}{LogDataSeparator}{nameof(rPressureTank)}={rPressureTank}{LogDataSeparator}{nameof(rPressureThermo)}TC1={rPressureThermo[0]}{LogDataSeparator}{nameof(rPressureThermo)}TC2={rPressureThermo[1]}{LogDataSeparator}{nameof(rPumpOperationTimeout)}={rPumpOperationTimeout}";
    }
}
