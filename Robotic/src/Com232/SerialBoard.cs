/*
 * Drives a request/answer protocol with a board over an RS-232 port: SendCmd frames a function
 * code and data as '#', code, length, data and a CRC16, SendCmdFull writes the frame with retries,
 * and ManageRead collects the reply byte by byte, checks its start byte, length, CRC and function
 * code, and stores its data. DoSendReceive chains these with up to three attempts and a port
 * reopen before the last one, and DoExchange wraps it all for an IBoardData object under a mutex,
 * opening the port first. State shared between the steps lives in fields: the last frame sent, the
 * receive buffer and the Answer* properties, with AnswerWaiting set by sending and cleared by
 * reading. Start and Stop open and close the port, and Stop clears the _continue flag that ends
 * any running read or retry loop.
 */
using System.IO.Ports;
using System.Diagnostics;
using Castle.Core.Internal;
using CommonException.Data;

namespace Robotic.Com232
{
    public class SerialBoard : ISerialBoard
    {
        /// <summary>
        /// Largest frame the receive buffer holds: 5 framing bytes ('#', function code, length, two
        /// CRC bytes) plus at most 255 data bytes, since the length is a single byte.
        /// </summary>
        protected const int MessageMaxLen = 260;
        /// <summary>
        /// Milliseconds used as both the read and the write timeout of the port; ManageRead relies
        /// on ReadByte throwing after this delay to detect a missing or cut-off answer.
        /// </summary>
        protected const int TimeOutWaitAnswer = 1000;
        /// <summary>
        /// Number of counted send/read attempts DoSendReceive makes before giving up.
        /// </summary>
        protected const int NbMaxTriesWrongAnswer = 3;
        /// <summary>
        /// Number of Open or Write tries before the last exception is passed on.
        /// </summary>
        protected const int NbMaxTriesComAccess = 3;
        /// <summary>
        /// Milliseconds waited before each reopen try in Start and after each failed Write in
        /// SendCmdFull.
        /// </summary>
        protected const int DelayRetryComAccess = 3000;
        /// <summary>
        /// Serializes the port configuration in Start with changes of the port name.
        /// </summary>
        private readonly object _lockStartClose = new object();

        /// <summary>
        /// True from a successful Start until Stop; while false, ManageRead and DoSendReceive leave
        /// their loops.
        /// </summary>
        private bool _continue;

        /// <summary>
        /// Held by DoExchange for the whole open, send, read and parse sequence, so exchanges from
        /// different threads do not interleave on the port.
        /// </summary>
        private readonly Mutex _mutexExchange;

        /// <summary>
        /// Copy of the last frame written; ManageRead compares its byte 1, the function code, with
        /// the reply's.
        /// </summary>
        private byte[] _lastMsgSent;
        /// <summary>
        /// Receive buffer reused for every answer; _recLen counts the bytes stored in it and is
        /// reset to 0 by ClearAnswerAndReceiveBuffer.
        /// </summary>
        private readonly byte[] _recByte = new byte[MessageMaxLen];
        private int _recLen;
        /// <summary>
        /// Last valid answer frame and, below, its data bytes alone; replaced only when an answer
        /// passes every check.
        /// </summary>
        private byte[] _lastMsgReceived;
        private byte[] _lastDataReceived;
        /// <summary>
        /// True after the port has been opened and until Stop; Start uses it to tell a first open,
        /// which fails at once, from a reopen after the port was closed without Stop, which is
        /// delayed and retried.
        /// </summary>
        private bool SerialBoardOpen;
        private string _serialPortName;
        /// <summary>
        /// Port abstraction; defaults to the SerialPort wrapper and can be replaced through
        /// SerialPortCom before Start.
        /// </summary>
        private ISerialPortCom _serialPortCom = new SerialPortCom();
        public ISerialPortCom SerialPortCom { get=>_serialPortCom; set=>_serialPortCom=value; }
        public string BoardName { get; set; }

        public string GetSerialPortName()
        {
            return _serialPortName;
        }

        public void SetSerialPortName(string value)
        {
            // Taking the lock keeps the name from changing while Start is configuring the port;
            // GetSerialPortName reads without it.
            lock (_lockStartClose)
            {
                _serialPortName = value;
            }
        }

        /// <summary>
        /// Set by SendCmdFull when a frame is about to be written and cleared by ManageRead once
        /// the answer is complete or has failed; while set, SendCmdFull refuses new commands.
        /// </summary>
        protected bool AnswerWaiting { get; private set; }

        protected bool AnswerOk { get; private set; }

        protected ErrorCodesBoardDriverIndex AnswerErrorCode { get; private set; }

        protected string AnswerErrorMessage { get; private set; } = "";

        protected byte[] LastMsgReceived
        {
            get
            {
                // Returns a copy, so callers cannot alter the stored frame.
                var tab = new byte[_lastMsgReceived.Length];
                _lastMsgReceived.CopyTo(tab, 0);
                return tab;
            }
        }

        protected byte[] LastDataReceived
        {
            get
            {
                var tab = new byte[_lastDataReceived.Length];
                _lastDataReceived.CopyTo(tab, 0);
                return tab;
            }
        }

        public bool IsOpen => _serialPortCom.IsOpen;

        /// <summary>
        /// Raised by Start after Open succeeded on a first open (after construction or after Stop),
        /// not on the reopen done by DoSendReceive.
        /// </summary>
        public event Action? NotifySerialBoardOpen;

        public SerialBoard()
        {
            _lastMsgSent = Array.Empty<byte>();
            _lastMsgReceived = Array.Empty<byte>();
            _lastDataReceived = Array.Empty<byte>();
            _continue = false;
            SetSerialPortName("");
            _mutexExchange = new Mutex();
            _recLen = 0;
            AnswerWaiting = false;
            AnswerOk = false;
            AnswerErrorCode = ErrorCodesBoardDriverIndex.NoError;
            AnswerErrorMessage = "";
        }

        ~SerialBoard()
        {
            // Closes the port through Stop if it is still open when the object is collected.
            if (_serialPortCom.IsOpen) Stop(out var _);
        }

        private string BuildBeginningMessage()
        {
            // Prefix of every log and error message, e.g. Serial communication "Main" (COM3) : .
            return $"Serial communication \"{BoardName}\" ({GetSerialPortName()}) : ";
        }

        private string BuildErrorMessage(ErrorCodesBoardDriverIndex indexCode, string additionalMessage = "")
        {
            // Produces "prefix Err index 0x<code value in hex> - <text>", with " - additional"
            // appended when given; codes without a case here, such as NoError, get an empty text
            // after the dash.
            var retMsg = "";
            switch (indexCode)
            {
                case ErrorCodesBoardDriverIndex.OpenFail: retMsg = "Error opening serial port"; break;
                case ErrorCodesBoardDriverIndex.CloseFail: retMsg = "Error closing serial port"; break;
                case ErrorCodesBoardDriverIndex.FirmwareBoardReportsErrorCommand: retMsg = "The board signals an error in the message received"; break;
                case ErrorCodesBoardDriverIndex.WrongFirstAnswerByte: retMsg = "The answer message do not begin with character #"; break;
                case ErrorCodesBoardDriverIndex.FirmwareBoardReportsWrongFunctionCode: retMsg = "The board reports that the function code is unmanaged"; break;
                case ErrorCodesBoardDriverIndex.WrongFunctionCodeAnswer: retMsg = "The function code received is not the expected one"; break;
                case ErrorCodesBoardDriverIndex.WrongCrcAnswer: retMsg = "Wrong CRC"; break;
                case ErrorCodesBoardDriverIndex.TimeoutWaitAnswerEnd: retMsg = "Time out waiting the end of answer. Message is incomplete"; break;
                case ErrorCodesBoardDriverIndex.TimeoutWaitAnswer: retMsg = "Time out. No answer"; break;
                case ErrorCodesBoardDriverIndex.PortClosed: retMsg = "Serial port closed"; break;
                case ErrorCodesBoardDriverIndex.AnswerInsufficientDataLength: retMsg = "Insufficient data length in answer"; break;
                case ErrorCodesBoardDriverIndex.SoftwareError: retMsg = "Software error"; break;
                case ErrorCodesBoardDriverIndex.BoardReset: retMsg = "Board was reset"; break;
            }

            retMsg = $"{BuildBeginningMessage()}Err index 0x{indexCode:X} - {retMsg}";
            if (!additionalMessage.IsNullOrEmpty()) retMsg += " - " + additionalMessage;

            return retMsg;
        }

        /// <summary>
        ///     Ouverture du port
        /// </summary>
        public ErrorCodesBoardDriverIndex Start(out string retMsgErr)
        {
            var retCode = ErrorCodesBoardDriverIndex.NoError;
            var lastExceptionMessage = string.Empty; 
            var bOpenTried = false;
            // Read before the lock: true when the port has not been opened since construction or
            // the last Stop, which decides whether NotifySerialBoardOpen is raised.
            var bFirstStart = !SerialBoardOpen;

            retMsgErr = "";
            lock (_lockStartClose)
            {
                // An already open port is left as it is: the method returns NoError with an empty
                // message, logs nothing and raises no event.
                if (!_serialPortCom.IsOpen)
                {
                    try
                    {
                        // Every setting is assigned before Open; the two timeouts make ReadByte
                        // and Write throw after TimeOutWaitAnswer ms.
                        _serialPortCom.PortName = GetSerialPortName();
                        _serialPortCom.BaudRate = 115200;
                        _serialPortCom.Parity = Parity.None;
                        _serialPortCom.DataBits = 8;
                        _serialPortCom.StopBits = StopBits.One;
                        _serialPortCom.Handshake = Handshake.None;
                        _serialPortCom.ReadTimeout = TimeOutWaitAnswer;
                        _serialPortCom.WriteTimeout = TimeOutWaitAnswer;

                        Trace.TraceInformation($"{BuildBeginningMessage()}Opening {GetSerialPortName()}");

                        // On a first open any exception leaves the loop at once; on a reopen each
                        // try is preceded by a 3000 ms delay and failures are retried until the
                        // third, e.g. tries at about 3 s, 6 s and 9 s before the exception
                        // escapes.
                        var nbTry = 0;
                        do
                        {
                            try
                            {
                                if (SerialBoardOpen) Task.Delay(DelayRetryComAccess).Wait();
                                nbTry++;
                                _serialPortCom.Open();
                                bOpenTried = true;
                                // Reaching here with SerialBoardOpen set means the port was closed
                                // without Stop, as DoSendReceive does; this is logged as a warning
                                // with the last open error, if any.
                                if (SerialBoardOpen)
                                {
                                    var warningMessage = $"{BuildBeginningMessage()}{nameof(Start)}. COM Opening OK but should have already been opened! nbTry={nbTry}";
                                    if (nbTry > 1) lastExceptionMessage = "Last exception message : " + lastExceptionMessage;
                                    Trace.TraceWarning(warningMessage, lastExceptionMessage);
                                }
                            }
                            catch (Exception ex)
                            {
                                if ((nbTry < NbMaxTriesComAccess) && (SerialBoardOpen))
                                    lastExceptionMessage = ex.Message;
                                else
                                    throw ex;
                            }
                        } while (!bOpenTried);
                        // Enables the read and retry loops; if the open check below fails, Stop
                        // clears it again.
                        _continue = true;
                        if (_serialPortCom.IsOpen)
                        {
                            retCode = ErrorCodesBoardDriverIndex.NoError;
                            SerialBoardOpen = true;
                        }
                        else
                        {
                            // Open returned but the port still reports closed: it is shut down
                            // with Stop and OpenFail returned.
                            retCode = ErrorCodesBoardDriverIndex.OpenFail;
                            retMsgErr = BuildErrorMessage(retCode);
                            Stop(out string _);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including the one rethrown by the retry loop, ends as
                        // OpenFail with its message; Stop clears the flags, so the next Start is
                        // treated as a first open.
                        retCode = ErrorCodesBoardDriverIndex.OpenFail;
                        retMsgErr = BuildErrorMessage(retCode, $"Exception : {ex.Message}");
                        Trace.TraceError($"{BuildBeginningMessage()}Exception while opening Serial port. {ex.Message}");
                        Stop(out string _);
                    }

                    var message = $"{BuildBeginningMessage()}Opening . ResultCode={retCode}. {(retCode == ErrorCodesBoardDriverIndex.NoError ? "OK" : "Error")}";
                    Trace.TraceInformation(message);
                    Console.WriteLine(message);
                }
            }
            // Outside the lock; raised only when Open returned without an exception and this was a
            // first open.
            if (bOpenTried && bFirstStart) NotifySerialBoardOpen?.Invoke();

            return retCode; 
        }

        public ErrorCodesBoardDriverIndex Start(string serialPortName, out string retMsgErr)
        {
            // The name is set under the lock, then the port is opened as in the overload above.
            SetSerialPortName(serialPortName);
            return Start(out retMsgErr);
        }

        public bool IsPortComAvailable()
        {
            // True when the system's list of port names contains the configured name as an exact
            // string match.
            return SerialPort.GetPortNames().Contains(GetSerialPortName());
        }

        /// <summary>
        ///     Fermeture du port
        /// </summary>
        public ErrorCodesBoardDriverIndex Stop(out string retMsgErr)
        {
            var retCode = ErrorCodesBoardDriverIndex.NoError;

            retMsgErr = "";
            try
            {
                // Answer state is cleared and pending input discarded while the port is still
                // open, since the discard runs only on an open port.
                ClearAnswerAndReceiveBuffer();
                SerialBoardOpen = false;
                // Clearing _continue makes a running ManageRead or DoSendReceive loop stop after
                // its current step.
                _continue = false;
                _serialPortCom.Close();
            }
            catch (Exception ex)
            {
                // A failing Close is reported as CloseFail; the flags above are already cleared.
                retCode = ErrorCodesBoardDriverIndex.CloseFail;
                retMsgErr = BuildErrorMessage(retCode, $"Exception : {ex.Message}");
            }

            return retCode;
        }

        /// <summary>
        ///     Initialisation des variables après un envoi
        /// </summary>
        private void ClearAnswerAndReceiveBuffer()
        {
            try
            {
                // Resets the reception state so the next answer is stored from index 0, and drops
                // unread input so stale bytes are not taken as the start of the next reply; all
                // exceptions are swallowed because it is also called from error paths.
                _recLen = 0;
                AnswerWaiting = false;
                AnswerOk = false;
                AnswerErrorCode = ErrorCodesBoardDriverIndex.NoError;
                AnswerErrorMessage = "";

                if (_serialPortCom.IsOpen && (_serialPortCom.BytesToRead != 0))
                {
                    var sMessage = $"Bytes to read = {_serialPortCom.BytesToRead}";
                    Trace.TraceWarning($"{BuildBeginningMessage()}Discarding read buffer while its not empty!", sMessage );
                    _serialPortCom.DiscardInBuffer();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        ///     Envoi d'une commande sur le port
        /// </summary>
        public ErrorCodesBoardDriverIndex SendCmdFull(byte[] fullMsgToSend, out string retMsgErr)
        {
            var retCode = ErrorCodesBoardDriverIndex.NoError;
            var lastExceptionMessage = string.Empty; 

            retMsgErr = "";
            // The answer to a previous command has not been read with ManageRead yet; the new
            // frame is refused with SoftwareError and nothing is written.
            if (AnswerWaiting)
            {
                retCode = ErrorCodesBoardDriverIndex.SoftwareError;
                retMsgErr = BuildErrorMessage(retCode, "Already being processed. Command not sent");
                Trace.TraceError($"{BuildBeginningMessage()}Function {nameof(SendCmdFull)}. {retMsgErr}");
            }
            else
            {
                try
                {
                    // Vérifie si le port série est ouvert
                    if (_serialPortCom.IsOpen)
                    {
                        // State is cleared and AnswerWaiting set before writing, so a ManageRead
                        // started after this call collects the reply to this frame.
                        ClearAnswerAndReceiveBuffer();
                        AnswerWaiting = true;
                        // The frame is kept so ManageRead can check that the reply carries the
                        // same function code.
                        Array.Resize(ref _lastMsgSent, fullMsgToSend.Length);
                        Array.Copy(fullMsgToSend, _lastMsgSent, fullMsgToSend.Length);

                        // Write is tried up to NbMaxTriesComAccess times with a
                        // DelayRetryComAccess pause after each failure; the third failure is
                        // rethrown to the outer catch.
                        var nbTry = 0;
                        var bDone = false;
                        do
                        {
                            try
                            {
                                nbTry++;
                                _serialPortCom.Write(fullMsgToSend, 0, fullMsgToSend.Length);
                                bDone = true;
                                // A success after a retry logs a warning naming byte 1, the
                                // function code, and the last write error.
                                if (nbTry > 1)
                                    Trace.TraceWarning($"{BuildBeginningMessage()}{nameof(SendCmdFull)} Function \"0x{fullMsgToSend[1]:X}\". COM Write OK but not on the first try! nbTry={nbTry}",
                                        "Last exception message : " +lastExceptionMessage);
                            }
                            catch (Exception ex)
                            {
                                if ((nbTry < NbMaxTriesComAccess))
                                {
                                    lastExceptionMessage = ex.Message;
                                    Task.Delay(DelayRetryComAccess).Wait();
                                }
                                else
                                    throw ex;
                            }
                        } while (!bDone);
                    }
                    else
                    {
                        // With the port closed nothing is written and AnswerWaiting stays false.
                        retCode = ErrorCodesBoardDriverIndex.PortClosed;
                        retMsgErr = BuildErrorMessage(retCode);
                        Trace.TraceError($"{BuildBeginningMessage()}Function SendCmdFull on Serial port. Serial port not initialized");
                    }
                }
                catch (Exception ex)
                {
                    // After a failed write the state is cleared, so AnswerWaiting is false again
                    // and a new command can be sent.
                    ClearAnswerAndReceiveBuffer();

                    retCode = ErrorCodesBoardDriverIndex.SoftwareError;
                    retMsgErr = BuildErrorMessage(retCode, $"Exception : {ex.Message}");
                    Trace.TraceError($"{BuildBeginningMessage()}Exception function SendCmdFull on Serial port", ex.Message);
                }
            }

            return retCode;
        }

        /// <summary>
        ///     Envoi d'une commande sur le port
        /// </summary>
        public ErrorCodesBoardDriverIndex SendCmd(byte functionCode, byte[] dataToSend, out string retMsgErr)
        {
            var retCode = ErrorCodesBoardDriverIndex.NoError;

            retMsgErr = "";
            try
            {
                ushort valCrc = 0;
                // Five framing bytes plus the data, e.g. function 0x10 with two data bytes gives 7
                // bytes: 0x23, 0x10, 0x02, d0, d1, CRC high, CRC low.
                var longueurMsg = 5 + dataToSend.Length;
                var fullMsgToSend = new byte[longueurMsg];

                retMsgErr = "";
                // Construction du message complet
                fullMsgToSend[0] = 0x23; // #
                fullMsgToSend[1] = functionCode; // Code fonction
                // The cast keeps only the low 8 bits of the data length, so the length field
                // covers 0 to 255.
                fullMsgToSend[2] = (byte)dataToSend.Length; // Longueur des donnees
                if (dataToSend.Length != 0) Array.Copy(dataToSend, 0, fullMsgToSend, 3, dataToSend.Length);

                // Calcul Crc
                valCrc = Utility.Crc.Crc16(fullMsgToSend, fullMsgToSend.Length - 2);
                // The CRC16 covers every byte before the two CRC bytes and is stored high byte
                // first, the same order ManageRead checks on replies.
                fullMsgToSend[fullMsgToSend.Length - 2] = (byte)(valCrc >> 8);
                fullMsgToSend[fullMsgToSend.Length - 1] = (byte)(valCrc & 0xFF);

                // SendCmdFull adds the pending-answer check and the write retries; its code and
                // message are returned as they are.
                retCode = SendCmdFull(fullMsgToSend, out retMsgErr);
            }
            catch (Exception ex)
            {
                retCode = ErrorCodesBoardDriverIndex.SoftwareError;
                retMsgErr = BuildErrorMessage(retCode, $"Exception : {ex.Message}");
                Trace.TraceError($"{BuildBeginningMessage()}Exception function SendCmd on Serial port", ex.Message);
            }

            return retCode;
        }

        /// <summary>
        ///     Lecture sur le port
        /// </summary>
        public ErrorCodesBoardDriverIndex ManageRead(out string retMsgErr)
        {
            // Expects to follow a successful SendCmd or SendCmdFull that set AnswerWaiting; it
            // blocks, reading one byte at a time until the answer is complete, rejected or timed
            // out, or _continue is cleared, then returns AnswerErrorCode and AnswerErrorMessage.
            retMsgErr = "";

            try
            {
                do
                {
                    byte recData = 0;
                    //  On se met en attente du time out
                    try
                    {
                        // ReadByte throws once ReadTimeout (1000 ms) passes with no byte; the
                        // timeout applies to each byte, not to the whole answer.
                        recData = (byte)_serialPortCom.ReadByte();
                    }
                    catch (Exception)
                    {
                        // A timeout after some bytes means a cut-off answer, e.g. 3 of 7 bytes
                        // gives TimeoutWaitAnswerEnd with "Only 3 character(s) received"; with no
                        // byte at all it is TimeoutWaitAnswer.
                        if (_recLen > 0)
                        {
                            AnswerErrorCode = ErrorCodesBoardDriverIndex.TimeoutWaitAnswerEnd;
                            AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode, $"Only {_recLen} character(s) received");
                        }
                        else
                        {
                            AnswerErrorCode = ErrorCodesBoardDriverIndex.TimeoutWaitAnswer;
                            AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode);
                        }
                        AnswerOk = false;
                        AnswerWaiting = false;
                    }

                    // After a timeout AnswerWaiting is false, so the 0 placeholder is not stored
                    // and the loop ends.
                    if (AnswerWaiting)
                    {
                        // The first byte is checked again on every pass: '$' ends the answer at
                        // once as a board-reported error, anything other than '#' as a wrong start
                        // byte; only after that is completeness tested.
                        _recByte[_recLen] = recData;
                        // The answer counts as complete once at least 5 bytes and 5 plus the
                        // length byte (index 2) have arrived, e.g. length 2 needs 7; so _recLen
                        // never exceeds 5 + 255 = 260, the buffer size.
                        _recLen++;
                        // Traitement du premier octet: doit être # ou $
                        if (_recByte[0] == (byte)'$')    // $: Board error flag activ
                        {
                            AnswerOk = false;
                            AnswerErrorCode = ErrorCodesBoardDriverIndex.FirmwareBoardReportsErrorCommand;
                            AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode);
                            AnswerWaiting = false;
                        }
                        else if (_recByte[0] != '#') // #: Board answer
                        {
                            AnswerOk = false;
                            AnswerErrorCode = ErrorCodesBoardDriverIndex.WrongFirstAnswerByte;
                            AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode, $"First received byte : 0x{_recByte[0]:X}");
                            AnswerWaiting = false;
                        }
                        else if((_recLen >= 5) && (_recLen >= (5 + _recByte[2])))
                        {
                            //ready to treat message
                            var crc = Utility.Crc.Crc16(_recByte, _recLen-2);
                            // The CRC is recomputed over all but the last two bytes and compared
                            // high byte first with what was received.
                            var lsb = (byte)(crc & 0xFF);
                            var msb = (byte)(crc >> 8);
                            if (msb != _recByte[_recLen - 2] || lsb != _recByte[_recLen - 1])
                            {
                                AnswerOk = false;
                                AnswerErrorCode = ErrorCodesBoardDriverIndex.WrongCrcAnswer;
                                AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode);
                                AnswerWaiting = false;
                            }
                            else
                            {
                                // Matching function code: the whole frame and its data bytes (from
                                // index 3, length from byte 2) are copied out, and the answer is
                                // OK.
                                if (_recByte[1] == _lastMsgSent[1])
                                {
                                    Array.Resize(ref _lastMsgReceived, _recLen);
                                    Array.Copy(_recByte, _lastMsgReceived, _recLen);
                                    Array.Resize(ref _lastDataReceived, _recByte[2]);
                                    Array.Copy(_recByte, 3, _lastDataReceived, 0, _recByte[2]);
                                    AnswerOk = true;
                                    AnswerErrorCode = ErrorCodesBoardDriverIndex.NoError;
                                    AnswerErrorMessage = "";
                                    AnswerWaiting = false;
                                }
                                else
                                {
                                    AnswerOk = false;
                                    // Another function code: 'x' is read as a board reset, the
                                    // sent code with bit 0x80 set (e.g. 0x90 for 0x10) as an
                                    // unmanaged function, and anything else as a mismatched reply.
                                    if (_recByte[1] == 'x') // Board reset
                                    {
                                        AnswerErrorCode = ErrorCodesBoardDriverIndex.BoardReset;
                                        AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode, $"Expected function code 0x{_lastMsgSent[1]:X}, Received function code 0x{_recByte[1]:X}");
                                    }
                                    else if (_recByte[1] == (_lastMsgSent[1] | (byte)0x80)) //  Error flag is active
                                    {
                                        AnswerErrorCode = ErrorCodesBoardDriverIndex.FirmwareBoardReportsWrongFunctionCode;
                                        AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode, $"Function code 0x{_lastMsgSent[1]:X} is not managed");
                                    }
                                    else
                                    {
                                        AnswerErrorCode = ErrorCodesBoardDriverIndex.WrongFunctionCodeAnswer;
                                        AnswerErrorMessage = BuildErrorMessage(AnswerErrorCode, $"Expected function code 0x{_lastMsgSent[1]:X}, Received function code 0x{_recByte[1]:X}");
                                    }
                                    AnswerWaiting = false;
                                }
                            }
                        }
                    }
                } while (AnswerWaiting && _continue);

                // Once Stop has cleared _continue, the answer is reported as not OK with a
                // "Software end" message, even when the loop had already ended for another reason.
                if (!_continue)
                {
                    AnswerOk = false;
                    AnswerErrorMessage = $"{BuildBeginningMessage()}Software end";
                    AnswerWaiting = false;
                }
            }
            catch (Exception ex)
            {
                // An unexpected exception ends the wait with SoftwareError.
                AnswerOk = false;
                AnswerErrorCode = ErrorCodesBoardDriverIndex.SoftwareError;
                Trace.TraceError($"{BuildBeginningMessage()}Function ManageRead on Serial port", ex.Message);
                AnswerWaiting = false;
            }

            // The caller gets the outcome held in the Answer* properties through these two values.
            retMsgErr = AnswerErrorMessage;
            return AnswerErrorCode;
        }

        public ErrorCodesBoardDriverIndex DoSendReceive(byte functionCode, byte[] dataToSend, out byte[] dataReceived, out string retMsgErr)
        {
            var retCode = ErrorCodesBoardDriverIndex.NoError;
            dataReceived = Array.Empty<byte>();
            retMsgErr = "";
            var nTryDoSend = 0;
            var lastErrorCode = ErrorCodesBoardDriverIndex.NoError;

            try
            {
                if (IsOpen)
                {
                    do
                    {
                        // Before the third attempt (two already counted) the port is closed
                        // directly, leaving SerialBoardOpen set, so Start takes its delayed reopen
                        // path; if that fails, Start calls Stop, which clears _continue and ends
                        // the loop.
                        if (nTryDoSend >= 2)
                        {
                            Trace.TraceWarning($"{BuildBeginningMessage()}{nameof(DoSendReceive)} Function \"0x{functionCode:X}\". No Answer after 2 attempts, Reset serial COM port...");
                            _serialPortCom.Close();
                            retCode = Start(out retMsgErr);
                        }
                        else
                        retCode = ErrorCodesBoardDriverIndex.NoError;

                        if (retCode == ErrorCodesBoardDriverIndex.NoError)
                        {
                            // Only attempts that reach SendCmd are counted.
                            nTryDoSend++;
                            retCode = SendCmd(functionCode, dataToSend, out retMsgErr);
                            if (retCode == ErrorCodesBoardDriverIndex.NoError)
                                if (_continue)
                                {
                                    // ManageRead runs only when the frame was written and Stop has
                                    // not been called; its data is copied out on success, and a
                                    // failure's code is kept for the warning below.
                                    retCode = ManageRead(out retMsgErr);
                                    if (retCode == ErrorCodesBoardDriverIndex.NoError)
                                        dataReceived = LastDataReceived;
                                    else
                                    {
                                        lastErrorCode = retCode;
                                        Trace.TraceError($"{retMsgErr} - Function \"0x{functionCode:X}\"");
                                    }
                                }
                        }
                    } while ((retCode != ErrorCodesBoardDriverIndex.NoError) && ((nTryDoSend < NbMaxTriesWrongAnswer) && (_continue)));
                    // At most NbMaxTriesWrongAnswer counted sends, e.g. timeouts on the first two
                    // then a good reply gives NoError with nbTry=3 and this warning naming the
                    // last error.
                    if ((retCode == ErrorCodesBoardDriverIndex.NoError) && (nTryDoSend > 1))
                        Trace.TraceWarning($"{BuildBeginningMessage()}{nameof(DoSendReceive)} Function \"0x{functionCode:X}\". Answer OK but not on the first try! lastErrorCode={lastErrorCode} nbTry={nTryDoSend}");
                }
                else
                {
                    // The port must already be open; unlike DoExchange, this method does not open
                    // it.
                    Trace.TraceError($"{BuildBeginningMessage()}DoSendReceive serial port closed.");
                    retCode = ErrorCodesBoardDriverIndex.PortClosed;
                    retMsgErr = BuildErrorMessage(retCode);
                }

            }
            catch (Exception ex)
            {
                Trace.TraceError($"{BuildBeginningMessage()}DoSendReceive Software Error. {ex.Message}");
                retCode = ErrorCodesBoardDriverIndex.SoftwareError;
                retMsgErr = BuildErrorMessage(retCode, $"Exception : {ex.Message}");
            }

            return retCode;
        }

        public ErrorCodesBoardDriverIndex DoExchange(IBoardData BoardData, out string retMsgErr)
        {
            var retCode = ErrorCodesBoardDriverIndex.NoError;
            retMsgErr = "";
            var dataReceived = Array.Empty<byte>();

            // Result fields are reset first; when Start fails they keep these values and only the
            // return code and retMsgErr carry the error.
            BoardData.AnswerOk = false;
            BoardData.ErrCode = ErrorCodesBoardDriverIndex.NoError;
            BoardData.ErrMsg = "";
            // Waits up to 31000 ms for an exchange running on another thread; the same thread can
            // enter again because a Mutex is owned by the thread holding it.
            if (_mutexExchange.WaitOne(31000))
                try
                {
                    // Start does nothing when the port is already open, so each exchange opens it
                    // only when needed.
                    retCode = Start(out retMsgErr);
                    if (retCode == ErrorCodesBoardDriverIndex.NoError)
                    {
                        try
                        {
                            // BuildData runs twice per exchange, once for this log line and once
                            // for the send.
                            Trace.TraceInformation($"{BuildBeginningMessage()}Send function \"0x{BoardData.FunctionCode:X}\" - {BoardData.BoardDataId}", BoardData.BuiltDataToString(), Utility.Conversions.ByteArrayToHexString(BoardData.BuildData()));
                            retCode = DoSendReceive(BoardData.FunctionCode, BoardData.BuildData(), out dataReceived, out retMsgErr);
                            if (retCode == ErrorCodesBoardDriverIndex.NoError)
                            {
                                // ParseData runs only on a confirmed answer; a code it returns
                                // replaces NoError and gets a standard message.
                                if (AnswerOk)
                                {
                                    // Parsing des données recues
                                    retCode = BoardData.ParseData(dataReceived);
                                    Trace.TraceInformation($"{BuildBeginningMessage()}Received function \"0x{BoardData.FunctionCode:X}\" - {BoardData.BoardDataId}", BoardData.ParsedDataToString(), Utility.Conversions.ByteArrayToHexString(LastDataReceived));
                                    if (retCode != ErrorCodesBoardDriverIndex.NoError)
                                        retMsgErr = BuildErrorMessage(retCode);
                                }
                            }

                            // The outcome is copied to BoardData whether the exchange succeeded or
                            // failed.
                            BoardData.AnswerOk = AnswerOk;
                            BoardData.ErrCode = retCode;
                            BoardData.ErrMsg = retMsgErr;
                        }
                        catch (Exception ex)
                        {
                            retCode = ErrorCodesBoardDriverIndex.SoftwareError;
                            retMsgErr = BuildErrorMessage(retCode, $"Exception : {ex.Message}");
                            Trace.TraceError(retMsgErr);
                            BoardData.AnswerOk = false;
                            BoardData.ErrCode = retCode;
                            BoardData.ErrMsg = retMsgErr;
                            // Pending answer state is cleared so the next exchange can send again.
                            ClearAnswerAndReceiveBuffer();
                        }
                    }
                }
                finally
                {
                    // Released in finally, on the thread that acquired it as a Mutex requires, on
                    // every path out of the block.
                    _mutexExchange.ReleaseMutex();
                }
            else
            {
                // On mutex timeout nothing is sent; the error is stored in BoardData and the
                // answer state is cleared.
                retCode = ErrorCodesBoardDriverIndex.SoftwareError;
                retMsgErr = BuildErrorMessage(retCode, "Previous message exchange too long. Mutex timeout");
                Trace.TraceError(retMsgErr);
                BoardData.AnswerOk = false;
                BoardData.ErrCode = retCode;
                BoardData.ErrMsg = retMsgErr;
                ClearAnswerAndReceiveBuffer();
            }

            return retCode;
        }
    }

}
