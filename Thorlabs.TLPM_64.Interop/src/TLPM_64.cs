/*
 * Partial TLPM members provide native interop helpers and shared numeric codes. NativeMethods
 * exposes kernel32 library loading and unloading. PInvokePM100D.TestForError passes non-negative
 * status codes back unchanged and sends negative ones to ThrowError. ThrowError asks errorMessage
 * for the text of the code and raises it as an ExternalException. TLPMConstants groups the named
 * codes used as call arguments.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;


namespace Thorlabs.TLPM_64.Interop
{
    public partial class TLPM: IDisposable
    {
        #region PInvoke Methods
        static class NativeMethods
        {
            /// <summary>
            /// SetLastError = true lets Marshal.GetLastWin32Error report why a load failed when
            /// this returns IntPtr.Zero.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);
        }

        partial class PInvokePM100D
        {
            /// <summary>
            /// Only negative values count as errors, so 0 or a positive status such as 5 is
            /// returned as is, while -1 throws.
            /// </summary>
            public static int TestForError(HandleRef handle, int status)
            {
                if (status < 0)
                {
                    ThrowError(handle, status);
                }
                return status;
            }
            /// <summary>
            /// The int return type is never used, because every path ends in a throw.
            /// </summary>
            public static int ThrowError(HandleRef handle, int code)
            {
                // The capacity of 256 is preallocated so errorMessage has a buffer to fill with
                // the text for code.
                StringBuilder message = new StringBuilder(256);
                errorMessage(handle, code, message);
                // ExternalException keeps the numeric code in ErrorCode, so callers can tell
                // errors apart by code and not by message text.
                throw new ExternalException(message.ToString(), code);

            }
        }
        #endregion
    }

    public class TLPMConstants
    {
        public const short RegSre = 0x1;
        public const short RegEse = 0x3;
        public const short RegMeasEnab = 0x10;
        public const short RegMeasPtr = 0x11;
        public const short RegMeasNtr = 0x12;
        public const short RegOperEnab = 0x6;
        public const short RegOperPtr = 0x7;
        public const short RegOperNtr = 0x8;
        public const short RegQuesEnab = 0xB;
        public const short RegQuesPtr = 0xC;
        public const short RegQuesNtr = 0xD;
        public const short RegAuxEnab = 0x15;
        public const short RegAuxPtr = 0x16;
        public const short RegAuxNtr = 0x17;
        public const short RegStb = 0;
        public const short RegEsb = 0x2;
        public const short RegMeasCond = 0xE;
        public const short RegMeasEvent = 0xF;
        public const short RegOperCond = 0x4;
        public const short RegOperEvent = 0x5;
        public const short RegQuesCond = 0x9;
        public const short RegQuesEvent = 0xA;
        public const short RegAuxCond = 0x13;
        public const short RegAuxEvent = 0x14;
        public const short LineFreq50 = 50;
        public const short LineFreq60 = 60;
        /// <summary>
        /// These four values pick whether a query returns the set, minimum, maximum or default
        /// value.
        /// </summary>
        public const short AttrSetVal = 0;
        public const short AttrMinVal = 1;
        public const short AttrMaxVal = 2;
        public const short AttrDfltVal = 3;
        public const short SensorTypePdSingle = 1;
        public const short SensorTypeThermo = 2;
        public const short SensorTypePyro = 3;
        public const short SensorType4q = 4;
        /// <summary>
        /// Unlike most codes here, which are short, the frequency modes, indices, switch positions
        /// and on/off flags are ushort.
        /// </summary>
        public const ushort FreqModeCw = 0;
        public const ushort FreqModePeak = 1;
        public const short PowerUnitWatt = 0;
        public const short PowerUnitDbm = 1;
        public const ushort Index1 = 0x1;
        public const ushort Index2 = 0x2;
        public const ushort Index3 = 0x3;
        public const ushort Index4 = 0x4;
        public const ushort Index5 = 0x5;
        public const ushort SensorSwitchPos1 = 0x1;
        public const ushort SensorSwitchPos2 = 0x2;
        public const ushort ViOn = 0x1;
        public const ushort ViOff = 0x0;
    }
}
