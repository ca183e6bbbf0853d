/*
 * Sends function 0x61 with two bytes: the DoorStatus value cast to a byte, then sDelay.
 */
using CommonDataEnumTypes;
using CommonException.Data;
using Robotic.Com232;
using System.Collections.Generic;

namespace Robotic.BoardCommunication.Data
{
    public class BData_a_WriteUnlockDoor : BoardData, IBData_a_WriteUnlockDoor
    {
        public DoorStatus sDoorState { get; set; }
        public byte sDelay { get; set; }

        public BData_a_WriteUnlockDoor()
        {
            BoardDataId = "BData_a_WriteUnlockDoor";
            FunctionCode = 0x61;

            sDoorState = (DoorStatus)0;
            // This is the delay sent when the caller leaves it unset. Like the door state, it goes
            // out as one raw byte, so its range is 0 to 255.
            sDelay = 10;
        }

        public override byte[] BuildData()
        {
            return new List<byte> { (byte)sDoorState, sDelay }.ToArray();
        }

        public override string BuiltDataToString()
            => $"{nameof(sDoorState)}={sDoorState}{LogDataSeparator}{nameof(sDelay)}={sDelay}";
    }
}
