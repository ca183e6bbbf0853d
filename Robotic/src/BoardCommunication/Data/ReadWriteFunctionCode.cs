namespace Robotic.BoardCommunication.Data
{
    /// <summary>
    /// Function codes of the board protocol (byte 1 of a frame): the ASCII letter of the BData_x frame
    /// that sends it. Read and write commands of different boards may share a letter.
    /// </summary>
    public enum ReadWriteFunctionCode : byte
    {
        ReadBarcodes = 0x43,                            // 'C'
        WriteDefaultParametersValue = 0x44,             // 'D'
        ReadAxisDriverStatus = 0x45,                    // 'E'
        WriteActivationCycles = 0x45,                   // 'E'
        WriteTCTempOffset = 0x46,                       // 'F'
        WriteCycleStep = 0x47,                          // 'G'
        WriteCycleLoop = 0x49,                          // 'I'
        WriteHardHiZ = 0x49,                            // 'I'
        WriteMove = 0x4B,                               // 'K'
        WritePIDParameters = 0x4B,                      // 'K'
        WriteLedState = 0x62,                           // 'b'
        WriteActivationBarcode = 0x63,                  // 'c'
        ReadCycleStates = 0x65,                         // 'e'
        ReadCycleStep = 0x67,                           // 'g'
        WriteGoto = 0x67,                               // 'g'
        WriteFanPWM = 0x68,                             // 'h'
        ReadPIDParameters = 0x6B,                       // 'k'
        ReadMeasuringPulseLedCurrentMonitoring = 0x6C,  // 'l'
    }
}
