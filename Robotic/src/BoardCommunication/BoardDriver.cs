/*
 * Drives one electronic board over a serial link and reflashes its firmware through an external
 * programmer command-line tool. ExecuteBoardCommand sends a command object through the serial
 * board under a lock, and a failed exchange becomes a ManagedException coded from the board's base
 * code. Setting BoardName loads the board's parameters (firmware file, download baud rate and
 * serial port), so it must come before commands or a download. DownloadFirmware takes the same
 * lock, closes the port, gets the board into its bootloader, then runs erase, download,
 * control-byte write and start as separate tool calls, stopping at the first failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

using CommonData.Managers.EnvironmentHelpers;
using Robotic.Com232;
using CommonException;
using CommonException.Data;
using CommonDataEnumTypes;
using Robotic.BoardCommunication.Data;
using Utility;

using Parameters.Interface;

namespace Robotic.BoardCommunication
{
    public class BoardDriver: IBoardDriver
    {
        #region Constants
        /// <summary>
        /// Fixed install path of the programmer tool; DownloadFirmware throws before touching the
        /// board when no file exists here.
        /// </summary>
        private const string FirmwareProgrammerTool = @"C:\Program Files\STMicroelectronics\STM32Cube\STM32CubeProgrammer\bin\STM32_Programmer_CLI.exe";
        /// <summary>
        /// Used both as the download target and as the start address for the go step.
        /// </summary>
        private const string FIRMWARE_DESTINATION_ADDRESS = "0x08020000";
        private const string CONTROL_BYTES_ADDRESS = "0x0807FFFC";
        /// <summary>
        /// Inclusive sector range for the erase step, which must run before the download because
        /// the download step skips erasing.
        /// </summary>
        private const int FIRST_SECTOR_CODE = 4;
        private const int LAST_SECTOR_CODE = 5;
        /// <summary>
        /// Tool process timeouts in milliseconds: the download gets 50 s, while connect, erase,
        /// control bytes and go get 5 s each.
        /// </summary>
        private const int TIME_OUT_FIRMWARE_DOWNLOAD = 50000;
        private const int TIME_OUT_FIRMWARE_GO = 5000;
        private const int TIME_OUT_STD_CMD = 5000;
        /// <summary>
        /// Passed in this order, one value each, to the control-byte write step.
        /// </summary>
        private readonly string[] CONTROL_BYTES_VALUE = new string[] { "0x12", "0x34", "0x56", "0x78" };
        #endregion

        #region Fields
        private int _portNumber;
        private string _boardName;
        private string _expectedVersion;
        private string _firmwareFile;
        private int _downloadBR;
        private CommonDataEnumTypes.ElectronicBoardID _boardID;

        private ISerialBoard _serialBoard;
        private IParametersManager _parametersManager;

        /// <summary>
        /// Serializes serial exchanges with each other and with a firmware download. The lock is
        /// reentrant for the same thread, so the download can send the start-bootloader command
        /// while holding it.
        /// </summary>
        private readonly object _mutexSerialCom;
        /// <summary>
        /// When true, commands and downloads return at once without touching the board, and the
        /// firmware version reads as "Disabled".
        /// </summary>
        private bool _isDisabled;
        #endregion

        #region IBoardDriver interface
        public CommonDataEnumTypes.ElectronicBoardID BoardID { get => _boardID; set => _boardID = value; }
        /// <summary>
        /// Setting the name also names the serial board and reloads the parameters, because every
        /// board-specific parameter key is built from this name.
        /// </summary>
        public string BoardName 
        { 
            get => _boardName; 
            set 
            { 
                _boardName = value; 
                _serialBoard.BoardName = _boardName;
                LoadParameters();
            }
        }
        public ISerialBoard SerialBoard { get => _serialBoard; set => _serialBoard = value; }
        /// <summary>
        /// Base code that BuildErrorCode ORs with an error index; the factory sets it per board.
        /// </summary>
        public ErrorCodes ErrorCodeBase { get; set; }

        public string ExpectedFirmwareVersion { get => _expectedVersion; }

        public bool IsDisabled { 
            get => _isDisabled; 
            set => _isDisabled = value; 
        

        }

        /// <summary>
        /// Raised before a download takes the lock and closes the serial port.
        /// </summary>
        public event Action NotifyDownloadFirmware;
        /// <summary>
        /// Raised after the start-bootloader command has been sent and a 100 ms pause has passed.
        /// </summary>
        public event Action NotifyBoardUcReset;
        #endregion

        #region LoadParameters
        /// <summary>
        /// Reads the expected version, firmware file and port number for this board, plus the
        /// shared download baud rate. For example, board "Robot" reads
        /// "ElectronicBoard.Robot.SerialPortNumber", and a value of 3 becomes port "COM3". With no
        /// parameters loaded, or a corrupted set, it does nothing and earlier values stay in place.
        /// </summary>
        private void LoadParameters()
        {
            try
            {
                if(_parametersManager.ParametersCount != 0 && !_parametersManager.AreLoadedParametersCorrupted())
                {
                    _expectedVersion = _parametersManager.GetParameter("ElectronicBoard." + BoardName + ".ExpectedFirmwareVersion").GetValue().GetString();
                    _firmwareFile = _parametersManager.GetParameter("ElectronicBoard." + BoardName + ".FirmwareFile").GetValue().GetString();
                    _downloadBR = _parametersManager.GetParameter("ElectronicBoard.DownloadBaudRate").GetValue().GetInt32();
                    _portNumber = _parametersManager.GetParameter("ElectronicBoard." + BoardName + ".SerialPortNumber").GetValue().GetInt32();
                    _serialBoard.SetSerialPortName("COM" + _portNumber);
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading is traced with its message and rethrown as
                // ErrorLoadingParameter.
                Trace.TraceError("Impossible to read board driver parameter : " + ex.Message);
                throw new ManagedException(ErrorCodes.ErrorLoadingParameter, "Impossible to load a parameter");
            }
        }
        #endregion

        #region Services
        /// <summary>
        /// Runs when the serial board reports an open port and sends a clear-reset command; any
        /// exception from it is swallowed here.
        /// </summary>
        private void OnCommOpenOK()
        {
            BData_x_WriteClearReset DClear = new BData_x_WriteClearReset();

            try
            {
                ExecuteBoardCommand(DClear);
            }
            catch { /* Ignore error here*/ }
        }

        /// <summary>
        /// Closes the port only when it is open; the stop message is discarded.
        /// </summary>
        public void StopCom()
        {
            string catchMsg;
            if (_serialBoard.IsOpen) _serialBoard.Stop(out catchMsg);
        }

        public bool IsPortComAvailable()
        {
            return _serialBoard.IsPortComAvailable();
        }

        /// <summary>
        /// Sends the start-bootloader command through the normal path, so a failed exchange throws.
        /// It then waits 100 ms before notifying listeners of the reset.
        /// </summary>
        private void StartBootloader()
        {
            Trace.TraceInformation("StartBootloader - Start");

            BData_z_WriteStartBootloader BData = new BData_z_WriteStartBootloader();
            ExecuteBoardCommand(BData);

            Task.Delay(100).Wait();
            NotifyBoardUcReset?.Invoke();
            Trace.TraceInformation("StartBootloader - End");
        }
        #endregion

        #region Constructor
        public BoardDriver(IParametersManager parametersManager)
        {
            _parametersManager = parametersManager;
            _mutexSerialCom = new object();

            // The serial board is created here rather than injected, and its open notification
            // triggers the clear-reset command.
            _serialBoard = new SerialBoard();
            _serialBoard.NotifySerialBoardOpen += OnCommOpenOK;

            IsDisabled = false;
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Closes the serial port when the driver is finalized.
        /// </summary>
        ~BoardDriver()
        { 
            StopCom();
        }
        #endregion


        #region Commands generation
        #region Private
        /// <summary>
        /// Combines the board base with the index by bitwise OR, so the same index maps to a
        /// different code on each board.
        /// </summary>
        private ErrorCodes BuildErrorCode(ErrorCodesBoardDriverIndex indexCode)
        {
            return ErrorCodeBase | (ErrorCodes)indexCode;
        }
        #endregion

        #region Public
        /// <summary>
        /// Returns silently when disabled. The exchange fills answer fields on the command object,
        /// which is why callers such as GetFirmwareVersion read them afterwards. Any result other
        /// than NoError throws with the exchange's message.
        /// </summary>
        public void ExecuteBoardCommand(IBoardData BData)
        {
            if (IsDisabled)
            {
                return;
            }

            ErrorCodesBoardDriverIndex retCodeExchange = ErrorCodesBoardDriverIndex.NoError;
            string retMsg = "";

            lock (_mutexSerialCom)
            {
                retCodeExchange = _serialBoard.DoExchange(BData, out retMsg);
                if(retCodeExchange != ErrorCodesBoardDriverIndex.NoError)
                {
                    throw new ManagedException(BuildErrorCode(retCodeExchange), retMsg);
                }
            }
        }

        public bool ExecuteBoardCommand_Robot()
        {
            throw new NotImplementedException("ExecuteBoardCommand_Robot : function should only be used for simulation setting");
        }
        public bool ExecuteBoardCommand_LoadingPressure()
        {
            throw new NotImplementedException("ExecuteBoardCommand_LoadingPressure : function should only be used for simulation setting");
        }
        public bool ExecuteBoardCommand_Thermocycler1()
        {
            throw new NotImplementedException("ExecuteBoardCommand_Thermocycler1 : function should only be used for simulation setting");
        }

        public bool ExecuteBoardCommand_Thermocycler2()
        {
            throw new NotImplementedException("ExecuteBoardCommand_Thermocycler2 : function should only be used for simulation setting");
        }

        public bool ExecuteBoardCommand_IMF()
        {
            throw new NotImplementedException("ExecuteBoardCommand_IMF : function should only be used for simulation setting");
        }

        /// <summary>
        /// Failures are swallowed unless throwException is true, in which case the original
        /// exception propagates. When a failure is swallowed, the return value is whatever rVersion
        /// holds after the failed attempt.
        /// </summary>
        public string GetFirmwareVersion(bool throwException = false)
        {
            if (IsDisabled)
            {
                return "Disabled";
            }

            BData_V_ReadVersion DVers = new BData_V_ReadVersion();

            try
            {
                ExecuteBoardCommand(DVers);
            }
            catch
            {
                if (throwException) throw;
            }

            return DVers.rVersion;
        }
        #endregion
        #endregion

        #region ST Programmer Commands generation
        /// <summary>
        /// Success requires a zero exit code and no "Error" in stdout. Output is read while the
        /// tool runs, and a tool still running at the timeout is killed and reported as failed.
        /// </summary>
        private bool ExecuteBootLoaderCmd(string STM32ProgrammerArguments, int timeOut)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FirmwareProgrammerTool);
            startInfo.Arguments = STM32ProgrammerArguments;

            Process p = new Process();
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;

            p.StartInfo = startInfo;
            p.Start();
            // Reading starts before the wait so that a full output pipe cannot stall the tool
            // until the timeout.
            Task<string> outputTask = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(timeOut))
            {
                try { p.Kill(); } catch (Exception) { }
                return false;
            }

            // The process has exited at this point, so this only waits for the remaining output to
            // be read.
            string output = outputTask.Result;
            Console.WriteLine(output);

            if (output.Contains("Error") || p.ExitCode != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// First tool call of a download and the only one made without noinit=1. With
        /// exceptionOnError false, a failure returns false so the caller can send the
        /// start-bootloader command and retry.
        /// </summary>
        private bool ExecuteBootLoaderCmdConnect(bool exceptionOnError)
        {
            Trace.TraceInformation("ExecuteBootLoaderCmdConnect, Board: " + BoardName + ", Try to connect to Bootloader...");

            // The port name comes from the serial board, set by LoadParameters, and the baud rate
            // is the shared download rate.
            string progToolArgs = $" -c port={SerialBoard.GetSerialPortName()} br={_downloadBR} p=NONE";

            // Each step writes its own log in the firmware folder, named after the board, for
            // example Robot_Connect.log.
            progToolArgs += " -log " + Path.Combine(EnvironmentManager.QX700InstrumentControllerFirmwareFolder.FullName, BoardName + "_Connect.log");

            if (!ExecuteBootLoaderCmd(progToolArgs, TIME_OUT_STD_CMD))
            {
                if (exceptionOnError) throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "Firmware downloading error - Connection to Bootloader impossible");
                else return false;
            }
            return true;
        }

        private void ExecuteBootLoaderCmdFirmwareSectorErase()
        {
            Trace.TraceInformation($"{nameof(ExecuteBootLoaderCmdFirmwareSectorErase)}, Board: {BoardName}, First sector to erase: {FIRST_SECTOR_CODE}, Last sector to erase: {LAST_SECTOR_CODE}");

            string progToolArgs = $" -c port={SerialBoard.GetSerialPortName()} br={_downloadBR} p=NONE noinit=1";
            progToolArgs += $" -e [{FIRST_SECTOR_CODE} {LAST_SECTOR_CODE}]";

            progToolArgs += " -log " + Path.Combine(EnvironmentManager.QX700InstrumentControllerFirmwareFolder.FullName, BoardName + "_SectorErase.log");
            if (!ExecuteBootLoaderCmd(progToolArgs, TIME_OUT_STD_CMD))
            {
                throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "Firmware downloading error - Flash memory erasing fault");
            }
        }

        private void ExecuteBootLoaderCmdFirmwareDownload(string firmFileName)
        {
            Trace.TraceInformation($"{nameof(ExecuteBootLoaderCmdFirmwareDownload)}, Board: {BoardName}, Firmware file: {firmFileName}, Destination address in flash: {FIRMWARE_DESTINATION_ADDRESS}");

            string progToolArgs = $" -c port={SerialBoard.GetSerialPortName()} br={_downloadBR} p=NONE noinit=1";
            // --skipErase relies on the sector erase having run just before this step.
            progToolArgs += " -q --skipErase -d \"" + firmFileName + "\" " + FIRMWARE_DESTINATION_ADDRESS;
            progToolArgs += " -v";

            progToolArgs += " -log " + Path.Combine(EnvironmentManager.QX700InstrumentControllerFirmwareFolder.FullName, BoardName + "_Download.log");
            if (!ExecuteBootLoaderCmd(progToolArgs, TIME_OUT_FIRMWARE_DOWNLOAD))
            {
                throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "Firmware downloading error - Firmware programming fault");
            }
        }

        private void ExecuteBootLoaderCmdControlBytesProgram()
        {
            Trace.TraceInformation($"{nameof(ExecuteBootLoaderCmdControlBytesProgram)}, Board: {BoardName}, Control bytes address: {CONTROL_BYTES_ADDRESS}, Control bytes values: {CONTROL_BYTES_VALUE[0]} {CONTROL_BYTES_VALUE[1]} {CONTROL_BYTES_VALUE[2]} {CONTROL_BYTES_VALUE[3]}");

            string progToolArgs = $" -c port={SerialBoard.GetSerialPortName()} br={_downloadBR} p=NONE noinit=1";
            // Writes the four control-byte values starting at CONTROL_BYTES_ADDRESS.
            progToolArgs += $" -q -w8 {CONTROL_BYTES_ADDRESS} " + CONTROL_BYTES_VALUE[0] + " " + CONTROL_BYTES_VALUE[1] + " " + CONTROL_BYTES_VALUE[2] + " " + CONTROL_BYTES_VALUE[3];

            progToolArgs += " -log " + Path.Combine(EnvironmentManager.QX700InstrumentControllerFirmwareFolder.FullName, BoardName + "_ControlBytesProg.log");

            if (!ExecuteBootLoaderCmd(progToolArgs, TIME_OUT_STD_CMD))
            {
                throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "Firmware downloading error - Control bytes programming fault");
            }
        }

        private void ExecuteBootLoaderCmdFirmwareGo()
        {
            Trace.TraceInformation($"{nameof(ExecuteBootLoaderCmdFirmwareGo)}, Board: {BoardName}, Address start firmware in flash: {FIRMWARE_DESTINATION_ADDRESS}");

            string progToolArgs = $" -c port={SerialBoard.GetSerialPortName()} br={_downloadBR} p=NONE noinit=1";
            // Starts execution at the same address the firmware was written to.
            progToolArgs += " -g " + FIRMWARE_DESTINATION_ADDRESS;

            progToolArgs += " -log " + Path.Combine(EnvironmentManager.QX700InstrumentControllerFirmwareFolder.FullName, BoardName + "_Go.log");
            if (!ExecuteBootLoaderCmd(progToolArgs, TIME_OUT_FIRMWARE_GO))
            {
                throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "Firmware downloading error - Firmware execution launching fault");
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when disabled. The tool and the firmware file are both checked before the
        /// event is raised or the port is closed, so a missing file throws with the connection
        /// untouched.
        /// </summary>
        public void DownloadFirmware()
        {
            if (IsDisabled)
            {            
                return;
            }

            Trace.TraceInformation($"{nameof(DownloadFirmware)}, Board: {BoardName}, Expected Version: {_expectedVersion}, Firmware File: {_firmwareFile}, Baud Rate: {_downloadBR}");

            string firmwareFilePath = Path.Combine(CommonData.Managers.EnvironmentHelpers.EnvironmentManager.QX700InstrumentControllerFirmwareFolder.FullName, _firmwareFile);
            if (!System.IO.File.Exists(FirmwareProgrammerTool))
            {
                throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "STM32 Programming tool (STM32CubeProgrammer) not detected!");
            }

            if (!System.IO.File.Exists(firmwareFilePath))
            {
                throw new ManagedException(BuildErrorCode(ErrorCodesBoardDriverIndex.FirmwareDownloadingError), "Firmware file to download does not exist: " + firmwareFilePath);
            }

            NotifyDownloadFirmware?.Invoke();

            lock (_mutexSerialCom)
            {
                // The tool opens the same serial port, so the driver's own connection is closed
                // first.
                StopCom();

                // A failed first connect is taken to mean the application firmware is running. The
                // board is told to start its bootloader, the port is closed again, and the second
                // connect throws on failure.
                if (!ExecuteBootLoaderCmdConnect(false))
                {
                    Trace.TraceInformation("ExecuteBootLoaderCmdConnect, Board: " + BoardName + ", Error while connecting to bootloader! Application may be run...");

                    StartBootloader();

                    StopCom();
                    ExecuteBootLoaderCmdConnect(true);
                }

                // These steps run in this fixed order and each throws on failure, which skips the
                // rest; the lock is released as the exception leaves.
                ExecuteBootLoaderCmdFirmwareSectorErase();
                ExecuteBootLoaderCmdFirmwareDownload(firmwareFilePath);
                ExecuteBootLoaderCmdControlBytesProgram();
                ExecuteBootLoaderCmdFirmwareGo();

                // Holds off other commands for 2 s after the start step before releasing the lock.
                Task.Delay(2000).Wait();
            }
        }
    }
}
