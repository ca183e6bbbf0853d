/*
 * Declares the native entry points of a 64-bit instrument driver library as static extern methods
 * of a private class nested inside the partial TLPM wrapper. Every import uses the StdCall
 * convention and returns an Int32 status. Every import except init takes the instrument handle as
 * a HandleRef, which keeps its owning managed object alive until the native call returns. Scalars
 * come back through out parameters, text through StringBuilder buffers sized by the caller, and
 * blocks of samples through arrays the caller allocates and the driver fills in place. A session
 * starts with init, uses the handle it yields for every other call, and ends with close, while
 * TestForError turns any negative status into an exception whose text it fetches through
 * errorMessage.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Thorlabs.TLPM_64.Interop
{
    /// <summary>
    /// This .NET compliant class is a wrapper class to the TLPM library. 
    /// This class provides complete access to the library via a .NET object oriented API.
    /// </summary>
	public partial class TLPM : IDisposable
	{
        #region P/Invoke Wrapper

        private partial class PInvokeTLPM
        {

            /// <summary>
            /// Opening is the only call that takes no instrument handle. It hands back a fresh
            /// native handle through the out IntPtr, and every later call in this class passes that
            /// handle wrapped in a HandleRef. The ID query and reset flags are 16-bit integers,
            /// where 0 means off and nonzero means on.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_init", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 init(String Resource_Name, UInt16 ID_Query, UInt16 Reset_Device, out IntPtr Instrument_Handle);

            /// <summary>
            /// This must run before getRsrcName or getRsrcInfo. Those calls index into the list
            /// that findRsrc builds, and Resource_Count is the exclusive upper bound for their
            /// Index argument.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_findRsrc", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 findRsrc(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt32 Resource_Count);

            /// <summary>
            /// Resource_Name receives the resource string for entry Index. Index counts from zero
            /// up to the count returned by findRsrc, so findRsrc must run first.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getRsrcName", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getRsrcName(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 Index, StringBuilder Resource_Name);

            /// <summary>
            /// Model_Name, Serial_Number and Manufacturer are output buffers. Each StringBuilder
            /// needs its capacity set before the call, because the marshaller passes a buffer of
            /// exactly that capacity. Device_Available is 0 or nonzero rather than a managed bool.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getRsrcInfo", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getRsrcInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out UInt16 Device_Available);

            /// <summary>
            /// Register_ID and Value are both signed Int16 passed by value. A register value above
            /// 32767 therefore has to be cast, and it reaches the driver as a negative bit pattern.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_writeRegister", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 writeRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Register_ID, Int16 Value);

            /// <summary>
            /// The out Int16 is marshalled as a pointer to a two-byte slot that native code writes
            /// before returning. Check the Int32 status before trusting the value read back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_readRegister", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 readRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Register_ID, out Int16 Value);

            /// <summary>
            /// This takes only the handle. What the preset changes is decided inside the driver,
            /// and the returned Int32 status is the only outcome visible here.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_presetRegister", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 presetRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// The six date and time fields go out as separate Int16 values with no range check on
            /// the managed side. A month of 13 reaches the driver unchanged, and only the returned
            /// status shows whether it was accepted.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setTime", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Year, Int16 Month, Int16 Day, Int16 Hour, Int16 Minute, Int16 Second);

            /// <summary>
            /// Each of the six fields is written through its own pointer, in the same
            /// year-to-second order that setTime takes. The status is the only sign that the driver
            /// filled them, so read them only after checking it.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getTime", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Year, out Int16 Month, out Int16 Day, out Int16 Hour, out Int16 Minute, out Int16 Second);

            /// <summary>
            /// Line_Frequency is an Int16 passed by value. The values the instrument accepts are
            /// decided by the driver and not enforced by this declaration.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setLineFrequency", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setLineFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Line_Frequency);

            /// <summary>
            /// Returns the setting written by setLineFrequency through an out Int16 of the same
            /// width.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getLineFrequency", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getLineFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Line_Frequency);

            /// <summary>
            /// Voltage arrives as an eight-byte Double written through a pointer, and no scaling or
            /// unit conversion is applied on the managed side.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getBatteryVoltage", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getBatteryVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Voltage);

            /// <summary>
            /// Brightness is a Double passed by value. Clamping or rejecting an out-of-range value
            /// is left to the driver, and a rejected value shows up only as the returned status.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDispBrightness", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDispBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Brightness);

            /// <summary>
            /// Reading this right after setDispBrightness shows the value the instrument actually
            /// holds, which can differ if the driver adjusted it.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDispBrightness", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDispBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Brightness);

            /// <summary>
            /// Contrast uses the same Double-by-value shape as the brightness setter, with no check
            /// on the managed side.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDispContrast", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDispContrast(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Contrast);

            /// <summary>
            /// Reads contrast through an out Double, mirroring getDispBrightness.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDispContrast", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDispContrast(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Contrast);

            /// <summary>
            /// IP_Address is copied to native memory as a null-terminated ANSI string for the
            /// length of the call. No parsing or format check happens before the text reaches the
            /// driver.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setIPAddress", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setIPAddress(System.Runtime.InteropServices.HandleRef Instrument_Handle, String IP_Address);

            /// <summary>
            /// IP_Address is an output buffer. Create the StringBuilder with enough capacity first,
            /// because the marshaller hands native code a buffer of that capacity and no more.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getIPAddress", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getIPAddress(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder IP_Address);

            /// <summary>
            /// The mask is marshalled the same way as setIPAddress: an ANSI copy of the managed
            /// string, passed without validation.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setIPMask", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setIPMask(System.Runtime.InteropServices.HandleRef Instrument_Handle, String IP_Mask);

            /// <summary>
            /// This is an output buffer like getIPAddress, so the StringBuilder must be sized
            /// before the call.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getIPMask", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getIPMask(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder IP_Mask);

            /// <summary>
            /// This class has no setter for the MAC address, so it can only be queried. MAC_Address
            /// is a caller-sized output buffer.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getMACAddress", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getMACAddress(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder MAC_Address);

            /// <summary>
            /// DHCP is passed as text rather than as a numeric flag, so the driver interprets the
            /// string's content. The managed side sends it as an ANSI copy.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDHCP", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDHCP(System.Runtime.InteropServices.HandleRef Instrument_Handle, String DHCP);

            /// <summary>
            /// Returns the DHCP setting as text in a caller-sized StringBuilder, matching the
            /// string form its setter takes.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDHCP", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDHCP(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder DHCP);

            /// <summary>
            /// Hostname is copied out as a null-terminated ANSI string for the duration of the
            /// call. A null String reaches native code as a null pointer.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setHostname", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setHostname(System.Runtime.InteropServices.HandleRef Instrument_Handle, String Hostname);

            /// <summary>
            /// Output buffer for the hostname. Its capacity bounds what native code may write, so
            /// size it for the longest name the device can hold.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getHostname", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getHostname(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Hostname);

            /// <summary>
            /// Port is an unsigned 32-bit value, wider than a TCP port's 16 bits. Values above
            /// 65535 can be expressed here, and nothing on the managed side rejects them.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setWebPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setWebPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 Port);

            /// <summary>
            /// Reads the port back through an out UInt32.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getWebPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getWebPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt32 Port);

            /// <summary>
            /// Both passwords are passed as ANSI copies of managed strings in one call, and
            /// Encryption is a 16-bit flag passed by value. The old password goes in the same call
            /// as the new one.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setEncryption", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setEncryption(System.Runtime.InteropServices.HandleRef Instrument_Handle, String Old_Password, String New_Password, UInt16 Encryption);

            /// <summary>
            /// Password is an output buffer and needs preallocated capacity. Encryption returns the
            /// current flag.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getEncryption", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getEncryption(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Password, out UInt16 Encryption);

            /// <summary>
            /// The SCPI port setter has the same UInt32-by-value shape as setWebPort, so the same
            /// 65535 caveat applies.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setSCPIPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setSCPIPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 Port);

            /// <summary>
            /// Reads back the SCPI port through an out UInt32.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getSCPIPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getSCPIPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt32 Port);

            /// <summary>
            /// The DFU port setter follows the same pattern as the other port setters.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDFUPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDFUPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 Port);

            /// <summary>
            /// Reads back the DFU port through an out UInt32.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDFUPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDFUPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt32 Port);

            /// <summary>
            /// Enable is a UInt16 rather than a bool. A managed bool marshals as a four-byte value
            /// by default, so the 16-bit type keeps the argument exactly two bytes wide.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setLANPropagation", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setLANPropagation(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Enable);

            /// <summary>
            /// Returns the propagation flag through an out UInt16, the same width its setter takes.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getLANPropagation", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getLANPropagation(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Enable);

            /// <summary>
            /// Another UInt16 enable flag, passed by value for the same width reason as
            /// setLANPropagation.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setEnableNetSearch", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setEnableNetSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Enable);

            /// <summary>
            /// Reads the flag written by setEnableNetSearch.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getEnableNetSearch", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getEnableNetSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Enable);

            /// <summary>
            /// The parameter is named enable in lower case here. Marshalling ignores names and
            /// depends only on type and position.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setLookForInfoOnSearch", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setLookForInfoOnSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 enable);

            /// <summary>
            /// Reads the value written by setLookForInfoOnSearch through an out UInt16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getLookForInfoOnSearch", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getLookForInfoOnSearch(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 enable);

            /// <summary>
            /// Net_mask goes out as an ANSI string. This class declares no getter for it, so the
            /// value cannot be read back through this wrapper.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setNetSearchMask", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setNetSearchMask(System.Runtime.InteropServices.HandleRef Instrument_Handle, String Net_mask);

            /// <summary>
            /// The filter state is a UInt16 passed by value. The meaning of each value is fixed by
            /// the driver.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setInputFilterState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setInputFilterState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Photodiode_Input_Filter_State);

            /// <summary>
            /// Out UInt16 counterpart of setInputFilterState.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getInputFilterState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getInputFilterState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Photodiode_Input_Filter_State);

            /// <summary>
            /// The accelerator state is a UInt16 flag passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAccelState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAccelState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Thermopile_Accelerator_State);

            /// <summary>
            /// Reads the accelerator state back through an out UInt16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAccelState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAccelState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Thermopile_Accelerator_State);

            /// <summary>
            /// The mode is a separate UInt16 setting from the state that setAccelState writes, and
            /// it has its own entry point.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAccelMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAccelMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Thermopile_Accelerator_Mode);

            /// <summary>
            /// Reads the accelerator mode back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAccelMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAccelMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Thermopile_Accelerator_Mode);

            /// <summary>
            /// Tau is a Double passed by value. Unlike its getter, the setter takes no Attribute
            /// argument.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAccelTau", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAccelTau(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Thermopile_Accelerator_Tau);

            /// <summary>
            /// The extra Int16 Attribute is forwarded unchanged to the driver, which uses it to
            /// choose what to report before writing the Double through the out pointer.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAccelTau", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAccelTau(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Thermopile_Accelerator_Tau);

            /// <summary>
            /// Custom_Sensor_Type is a signed Int16 code. No managed enum limits which values can
            /// be passed.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setInputAdapterType", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setInputAdapterType(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Custom_Sensor_Type);

            /// <summary>
            /// Reads the adapter type code back as an Int16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getInputAdapterType", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getInputAdapterType(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Custom_Sensor_Type);

            /// <summary>
            /// Average_Time is a Double passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAvgTime", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAvgTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Average_Time);

            /// <summary>
            /// As with the other Attribute getters, the Int16 passes through untouched and the
            /// result is written to the out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAvgTime", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAvgTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Average_Time);

            /// <summary>
            /// Average_Count is a signed Int16. A count above 32767 wraps to a negative number when
            /// cast, so larger counts cannot be passed.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAvgCnt", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAvgCnt(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Average_Count);

            /// <summary>
            /// Reads the averaging count back as an Int16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAvgCnt", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAvgCnt(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Average_Count);

            /// <summary>
            /// Attenuation is a Double passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAttenuation", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAttenuation(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Attenuation);

            /// <summary>
            /// Attribute-qualified read of the attenuation into an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAttenuation", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAttenuation(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Attenuation);

            /// <summary>
            /// This takes only the handle. cancelDarkAdjust and getDarkAdjustState act through the
            /// same handle, and getDarkOffset reads the stored offset.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_startDarkAdjust", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 startDarkAdjust(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Takes only the handle, like startDarkAdjust.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_cancelDarkAdjust", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 cancelDarkAdjust(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// State is a signed Int16 written through a pointer. Its codes are not mapped to an
            /// enum on the managed side.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDarkAdjustState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDarkAdjustState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 State);

            /// <summary>
            /// Reads the dark offset as a Double through an out pointer.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDarkOffset", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDarkOffset(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Dark_Offset);

            /// <summary>
            /// Unlike the dark-adjust calls, the zero-position calls take a UInt16 Channel, so each
            /// channel is addressed separately.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_startZeroPos", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 startZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Channel);

            /// <summary>
            /// Takes the same UInt16 Channel argument as startZeroPos.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_cancelZeroPos", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 cancelZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Channel);

            /// <summary>
            /// The arguments run Zero_X, then Zero_Y, then Channel. Both coordinates are Double, so
            /// swapping X and Y still compiles without complaint.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setZeroPos", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Zero_X, Double Zero_Y, UInt16 Channel);

            /// <summary>
            /// Channel is an input passed by value while both coordinates are outputs. Channel
            /// stays last to match the native argument order, even though it is the only input.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getZeroPos", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getZeroPos(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Zero_X, out Double Zero_Y, UInt16 Channel);

            /// <summary>
            /// Beam_Diameter is a Double passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setBeamDia", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setBeamDia(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Beam_Diameter);

            /// <summary>
            /// Attribute-qualified read of the beam diameter into an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getBeamDia", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getBeamDia(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Beam_Diameter);

            /// <summary>
            /// Wavelength is a Double passed by value. No unit conversion happens on the managed
            /// side.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setWavelength", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Wavelength);

            /// <summary>
            /// The Attribute passes through unchanged before the Double is written back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getWavelength", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Wavelength);

            /// <summary>
            /// The photodiode, thermopile and pyrosensor responsivity setters share one shape, a
            /// single Double, and differ only in entry point. Calling the wrong one still compiles.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPhotodiodeResponsivity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPhotodiodeResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Response);

            /// <summary>
            /// The getter's out parameter is named Responsivity while the setter's is Response.
            /// Only type and position matter for marshalling.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPhotodiodeResponsivity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPhotodiodeResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Responsivity);

            /// <summary>
            /// Same single-Double shape as setPhotodiodeResponsivity, bound to the thermopile entry
            /// point.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setThermopileResponsivity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setThermopileResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Response);

            /// <summary>
            /// Attribute-qualified read of the thermopile responsivity.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getThermopileResponsivity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getThermopileResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Responsivity);

            /// <summary>
            /// Same single-Double shape, bound to the pyrosensor entry point.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPyrosensorResponsivity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPyrosensorResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Response);

            /// <summary>
            /// Attribute-qualified read of the pyrosensor responsivity.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPyrosensorResponsivity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPyrosensorResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Responsivity);

            /// <summary>
            /// The EntryPoint spells AutoRange with a capital R, while its getter uses lower case.
            /// Exported names are looked up case-sensitively, so each string must stay exactly as
            /// written.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setCurrentAutoRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setCurrentAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Current_Autorange_Mode);

            /// <summary>
            /// The lowercase r in Autorange belongs to the exported name. Changing it to match the
            /// setter would make the entry point fail to resolve.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getCurrentAutorange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getCurrentAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Current_Autorange_Mode);

            /// <summary>
            /// Current_to_Measure is a Double passed by value, with no range check on the managed
            /// side.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setCurrentRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setCurrentRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Current_to_Measure);

            /// <summary>
            /// Attribute-qualified read returning the current range as a Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getCurrentRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getCurrentRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Current_Value);

            /// <summary>
            /// The caller allocates the Double array and the driver writes range values into it.
            /// Range_Count then tells how many leading entries are valid, so the array must be at
            /// least as long as the largest count the device can report.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getCurrentRanges", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getCurrentRanges(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double[] Voltage_Values, out UInt16 Range_Count);

            /// <summary>
            /// The reference value is a Double passed by value. It is a separate setting from the
            /// on/off state set through setCurrentRefState.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setCurrentRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setCurrentRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Current_Reference_Value);

            /// <summary>
            /// Attribute-qualified read of the current reference value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getCurrentRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getCurrentRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Current_Reference_Value);

            /// <summary>
            /// The reference state is a UInt16 flag, kept apart from the reference value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setCurrentRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setCurrentRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Current_Reference_State);

            /// <summary>
            /// Reads the current reference state back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getCurrentRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getCurrentRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Current_Reference_State);

            /// <summary>
            /// The energy range setter has the same Double-by-value shape as the current range
            /// setter.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setEnergyRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setEnergyRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Energy_to_Measure);

            /// <summary>
            /// Attribute-qualified read of the energy range.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getEnergyRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getEnergyRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Energy_Value);

            /// <summary>
            /// Energy reference value, passed as a Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setEnergyRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setEnergyRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Energy_Reference_Value);

            /// <summary>
            /// Attribute-qualified read of the energy reference value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getEnergyRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getEnergyRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Energy_Reference_Value);

            /// <summary>
            /// Energy reference state as a UInt16 flag.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setEnergyRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setEnergyRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Energy_Reference_State);

            /// <summary>
            /// Reads the energy reference state back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getEnergyRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getEnergyRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Energy_Reference_State);

            /// <summary>
            /// Both frequency bounds come back from one call through two out Doubles, lower first.
            /// This class declares no setter for them.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getFreqRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getFreqRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Lower_Frequency, out Double Upper_Frequency);

            /// <summary>
            /// Frequency_Mode is a UInt16 code passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setFreqMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setFreqMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Frequency_Mode);

            /// <summary>
            /// Reads the frequency mode back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getFreqMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getFreqMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Frequency_Mode);

            /// <summary>
            /// Power autorange setter. Like the current one, its EntryPoint uses a capital R that
            /// must match the export.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerAutoRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Power_Autorange_Mode);

            /// <summary>
            /// The lowercase r again matches the exported getter name and must not be normalised.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerAutorange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Power_Autorange_Mode);

            /// <summary>
            /// Power_to_Measure is a Double passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Power_to_Measure);

            /// <summary>
            /// Attribute-qualified read of the power range.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Power_Value);

            /// <summary>
            /// Power reference value, passed as a Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Power_Reference_Value);

            /// <summary>
            /// Attribute-qualified read of the power reference value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Power_Reference_Value);

            /// <summary>
            /// Power reference state as a UInt16 flag.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Power_Reference_State);

            /// <summary>
            /// Reads the power reference state back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Power_Reference_State);

            /// <summary>
            /// Power_Unit is a signed Int16 code. No enum maps its values here, so any Int16 can be
            /// sent.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerUnit", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Power_Unit);

            /// <summary>
            /// Reads the unit code back as an Int16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerUnit", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Power_Unit);

            /// <summary>
            /// Each StringBuilder is written by native code. The caller must create each one with
            /// enough capacity for the text the driver returns. Index selects which calibration
            /// slot is described.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerCalibrationPointsInformation", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerCalibrationPointsInformation(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Index, StringBuilder Serialnumber, StringBuilder CalibrationDate, out UInt16 Calibration_Points_Count, StringBuilder Author, out UInt16 SensorPosition);

            /// <summary>
            /// Index selects the same calibration slot as in getPowerCalibrationPointsInformation,
            /// and State comes back through an out UInt16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerCalibrationPointsState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerCalibrationPointsState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Index, out UInt16 State);

            /// <summary>
            /// Index and State are both UInt16 values passed in by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerCalibrationPointsState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerCalibrationPointsState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Index, UInt16 State);

            /// <summary>
            /// Wavelengths and Powers are output buffers that the driver fills. Both must hold at
            /// least Point_Counts elements, because Point_Counts tells native code how many entries
            /// to write.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPowerCalibrationPoints", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPowerCalibrationPoints(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Index, UInt16 Point_Counts, Double[] Wavelengths, Double[] Powers);

            /// <summary>
            /// Wavelengths and Powers are read by native code as parallel arrays of Point_Counts
            /// entries each. Passing shorter arrays lets the driver read past their end. Author is
            /// marshalled as an ANSI string, since no CharSet is set on this import.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPowerCalibrationPoints", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPowerCalibrationPoints(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Index, UInt16 Point_Counts, Double[] Wavelengths, Double[] Powers, String Author, UInt16 Sensor_Position);

            /// <summary>
            /// Takes only the handle. Its result is reported only through the Int32 status.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_reinitSensor", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 reinitSensor(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Voltage autorange setter. Its EntryPoint also uses a capital R.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setVoltageAutoRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setVoltageAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Voltage_Autorange_Mode);

            /// <summary>
            /// The lowercase r matches the exported getter name.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getVoltageAutorange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getVoltageAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Voltage_Autorange_Mode);

            /// <summary>
            /// Voltage_to_Measure is a Double passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setVoltageRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Voltage_to_Measure);

            /// <summary>
            /// Attribute-qualified read of the voltage range.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getVoltageRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Voltage_Value);

            /// <summary>
            /// The caller provides the array to be filled. Only the first Range_Count entries hold
            /// data after the call returns.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getVoltageRanges", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getVoltageRanges(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double[] Voltage_Values, out UInt16 Range_Count);

            /// <summary>
            /// Voltage reference value, passed as a Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setVoltageRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setVoltageRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Voltage_Reference_Value);

            /// <summary>
            /// Attribute-qualified read of the voltage reference value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getVoltageRef", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getVoltageRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Voltage_Reference_Value);

            /// <summary>
            /// Voltage reference state as a UInt16 flag.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setVoltageRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setVoltageRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Voltage_Reference_State);

            /// <summary>
            /// Reads the voltage reference state back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getVoltageRefState", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getVoltageRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Voltage_Reference_State);

            /// <summary>
            /// The threshold is a Double passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPeakThreshold", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPeakThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Peak_Detector_Threshold);

            /// <summary>
            /// Attribute-qualified read of the peak threshold.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPeakThreshold", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPeakThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Peak_Detector_Threshold);

            /// <summary>
            /// Takes only the handle. isPeakDetectorRunning can be queried through the same handle
            /// afterwards.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_startPeakDetector", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 startPeakDetector(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Is_Running is a UInt16 rather than a bool, written through a pointer, and a caller
            /// can poll it after startPeakDetector.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_isPeakDetectorRunning", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 isPeakDetectorRunning(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Is_Running);

            /// <summary>
            /// Filter is a signed Int16 here, while most mode flags in this class are UInt16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPeakFilter", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPeakFilter(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Filter);

            /// <summary>
            /// Reads the filter back as an Int16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPeakFilter", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPeakFilter(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Filter);

            /// <summary>
            /// R0 comes before Beta, and both are Double, so swapping them compiles but sends the
            /// wrong values.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setExtNtcParameter", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setExtNtcParameter(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double R0_Coefficient, Double Beta_Coefficient);

            /// <summary>
            /// The Attribute comes first, then two out Doubles in the same R0-then-Beta order as
            /// the setter.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getExtNtcParameter", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getExtNtcParameter(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double R0_Coefficient, out Double Beta_Coefficient);

            /// <summary>
            /// Filter_Position is a UInt16 passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setFilterPosition", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setFilterPosition(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Filter_Position);

            /// <summary>
            /// Reads the filter position back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getFilterPosition", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getFilterPosition(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Filter_Position);

            /// <summary>
            /// The auto-detection setting is a UInt16 passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setFilterAutoMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setFilterAutoMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Filter_Auto_Position_Detection);

            /// <summary>
            /// Reads the auto-detection setting back.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getFilterAutoMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getFilterAutoMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 Filter_Auto_Position_Detection);

            /// <summary>
            /// Returns the minimum and maximum slope in one call. A value meant for
            /// setAnalogOutputSlope can be checked against these first.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAnalogOutputSlopeRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAnalogOutputSlopeRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Min_Slope, out Double Max_Slope);

            /// <summary>
            /// The slope goes out as a Double. Nothing here compares it with the range from
            /// getAnalogOutputSlopeRange.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Slope);

            /// <summary>
            /// Attribute-qualified read of the analog output slope.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Slope);

            /// <summary>
            /// Returns the minimum and maximum output voltage in one call.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAnalogOutputVoltageRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAnalogOutputVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Min_Voltage, out Double Max_Voltage);

            /// <summary>
            /// Attribute-qualified read of the analog output voltage.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAnalogOutputVoltage", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAnalogOutputVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Voltage);

            /// <summary>
            /// Reads a single Double named Voltage through an out pointer. setAnalogOutputHub
            /// writes the same quantity.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getAnalogOutputHub", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getAnalogOutputHub(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Voltage);

            /// <summary>
            /// Setter counterpart of getAnalogOutputHub, taking the Double by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setAnalogOutputHub", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setAnalogOutputHub(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Voltage);

            /// <summary>
            /// Slope range for the position output, returned as a minimum and a maximum.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPositionAnalogOutputSlopeRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPositionAnalogOutputSlopeRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Min_Slope, out Double Max_Slope);

            /// <summary>
            /// The position output slope is a Double with no managed range check.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPositionAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPositionAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Slope);

            /// <summary>
            /// Attribute-qualified read of the position output slope.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPositionAnalogOutputSlope", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPositionAnalogOutputSlope(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double Slope);

            /// <summary>
            /// Voltage range for the position output, returned as a minimum and a maximum.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPositionAnalogOutputVoltageRange", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPositionAnalogOutputVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Min_Voltage, out Double Max_Voltage);

            /// <summary>
            /// The Attribute is passed in, then two out Doubles return the X voltage followed by
            /// the Y voltage.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getPositionAnalogOutputVoltage", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getPositionAnalogOutputVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 Attribute, out Double VoltageX, out Double VoltageY);

            /// <summary>
            /// This class declares only a getter for the pin mode. State comes back as a UInt16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getMeasPinMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getMeasPinMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 State);

            /// <summary>
            /// Power level read through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getMeasPinPowerLevel", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getMeasPinPowerLevel(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Level);

            /// <summary>
            /// Power level setter, taking a Double by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setMeasPinPowerLevel", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setMeasPinPowerLevel(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Level);

            /// <summary>
            /// Energy level read through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getMeasPinEnergyLevel", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getMeasPinEnergyLevel(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Level);

            /// <summary>
            /// Energy level setter, taking a Double by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setMeasPinEnergyLevel", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setMeasPinEnergyLevel(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Level);

            /// <summary>
            /// This class has no getter for this setting. measNegPulseWidth is a separate
            /// measurement call, not a readback.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setNegativePulseWidth", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setNegativePulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Pulse_Duration);

            /// <summary>
            /// Setter only, like setNegativePulseWidth.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPositivePulseWidth", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPositivePulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Pulse_Duration);

            /// <summary>
            /// The duty cycle is a Double with no managed range check. There is no getter for it in
            /// this class.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setNegativeDutyCycle", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setNegativeDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Duty_Cycle);

            /// <summary>
            /// Setter only, with the same shape as setNegativeDutyCycle.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setPositiveDutyCycle", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setPositiveDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, Double Duty_Cycle);

            /// <summary>
            /// A single reading written to an out Double. Use it only after the Int32 status has
            /// passed TestForError.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measCurrent", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measCurrent(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Current);

            /// <summary>
            /// Voltage reading through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measVoltage", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Voltage);

            /// <summary>
            /// Power reading through an out Double, in whatever unit setPowerUnit selected on the
            /// instrument.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measPower", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measPower(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Power);

            /// <summary>
            /// Energy reading through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measEnergy", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measEnergy(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Energy);

            /// <summary>
            /// Power density reading through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measPowerDens", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measPowerDens(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Power_Density);

            /// <summary>
            /// Energy density reading through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measEnergyDens", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measEnergyDens(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Energy_Density);

            /// <summary>
            /// Frequency reading through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measFreq", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measFreq(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Frequency);

            /// <summary>
            /// Reads auxiliary input 0 as a voltage.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measAuxAD0", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measAuxAD0(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Voltage);

            /// <summary>
            /// Same shape as measAuxAD0, for input 1.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measAuxAD1", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measAuxAD1(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Voltage);

            /// <summary>
            /// Head temperature returned as a Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measHeadTemperature", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measHeadTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Temperature);

            /// <summary>
            /// Humidity returned as a Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measEmmHumidity", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measEmmHumidity(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Humidity);

            /// <summary>
            /// Temperature returned as a Double, from a different entry point than
            /// measHeadTemperature.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measEmmTemperature", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measEmmTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Temperature);

            /// <summary>
            /// Temperature from the external NTC, which uses the coefficients set through
            /// setExtNtcParameter.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measExtNtcTemperature", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measExtNtcTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Temperature);

            /// <summary>
            /// The resistance reading comes from the same external NTC input as
            /// measExtNtcTemperature.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measExtNtcResistance", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measExtNtcResistance(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Resistance);

            /// <summary>
            /// Both coordinates come from one call, X then Y, so they belong to the same reading.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_meas4QPositions", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 meas4QPositions(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double xPosition, out Double yPosition);

            /// <summary>
            /// Four voltages are written through four out pointers in order 1 to 4.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_meas4QVoltages", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 meas4QVoltages(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double voltage1, out Double voltage2, out Double voltage3, out Double voltage4);

            /// <summary>
            /// Negative pulse width read through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measNegPulseWidth", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measNegPulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Negative_Pulse_Width);

            /// <summary>
            /// Positive pulse width read through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measPosPulseWidth", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measPosPulseWidth(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Positive_Pulse_Width);

            /// <summary>
            /// Negative duty cycle read through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measNegDutyCycle", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measNegDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Negative_Duty_Cycle);

            /// <summary>
            /// Positive duty cycle read through an out Double.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_measPosDutyCycle", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 measPosDutyCycle(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Double Positive_Duty_Cycle);

            /// <summary>
            /// Takes only the handle and belongs with the conf calls and
            /// getNextFastArrayMeasurement below.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_resetFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 resetFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// One of six configuration calls with identical handle-only signatures. They differ
            /// only in entry point, so picking the wrong one still compiles.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confPowerFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confPowerFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Handle-only configuration, same shape as confPowerFastArrayMeasurement.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confCurrentFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confCurrentFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Handle-only configuration, same shape as the others.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confVoltageFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confVoltageFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Handle-only configuration, same shape as the others.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confPDensityFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confPDensityFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Handle-only configuration, same shape as the others.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confEnergyFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confEnergyFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Handle-only configuration, same shape as the others.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confEDensityFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confEDensityFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// The two arrays are passed as pointers to their first elements, so the driver fills
            /// them in place. Both must be allocated beforehand, large enough for the biggest block
            /// the device can return. After the call, only the first count entries of timestamps
            /// and values are meaningful.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getNextFastArrayMeasurement", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getNextFastArrayMeasurement(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 count, UInt32[] timestamps, Single[] values);

            /// <summary>
            /// MaxSamplerate is returned as a UInt32 through an out pointer.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getFastMaxSamplerate", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getFastMaxSamplerate(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt32 MaxSamplerate);

            /// <summary>
            /// averagingLimit is a UInt32 passed by value. The same value is later passed to
            /// getMeasurementSequence to read the samples.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confPowerMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confPowerMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 averagingLimit);

            /// <summary>
            /// This adds triggerHorizontalPosition. The matching read,
            /// getMeasurementSequenceHWTrigger, takes baseTime instead of averagingLimit.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confPowerMeasurementSequenceHWTrigger", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confPowerMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 averagingLimit, UInt32 triggerHorizontalPosition);

            /// <summary>
            /// Same shape as confPowerMeasurementSequence, bound to the current entry point.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confCurrentMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confCurrentMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 averagingLimit);

            /// <summary>
            /// Same shape as confPowerMeasurementSequenceHWTrigger, for current.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_confCurrentMeasurementSequenceHWTrigger", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 confCurrentMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 averagingLimit, UInt32 triggerHorizontalPosition);

            /// <summary>
            /// AutoTriggerDelay goes in as a UInt32, and TriggerForced comes back as a UInt16 flag
            /// through an out pointer.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_startMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 startMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 AutoTriggerDelay, out UInt16 TriggerForced);

            /// <summary>
            /// Both Single arrays are filled in place by native code, so they must be allocated
            /// before the call. Their length has to cover as many samples as the sequence
            /// configured with the same averagingLimit produces.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getMeasurementSequence", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getMeasurementSequence(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 averagingLimit, Single[] timeStamps, Single[] values);

            /// <summary>
            /// This has the same buffer rule as the software-triggered sequence read: both arrays
            /// are allocated by the caller and written by the driver. baseTime is passed by value
            /// and does not size the arrays on the managed side.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getMeasurementSequenceHWTrigger", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getMeasurementSequenceHWTrigger(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 baseTime, Single[] timeStamps, Single[] values);

            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDigIoDirection", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDigIoDirection(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 IO_0, UInt16 IO_1, UInt16 IO_2, UInt16 IO_3);

            /// <summary>
            /// Four out UInt16 values return the direction of each line, in the same 0-to-3 order.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDigIoDirection", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDigIoDirection(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 IO_0, out UInt16 IO_1, out UInt16 IO_2, out UInt16 IO_3);

            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDigIoOutput", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDigIoOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 IO_0, UInt16 IO_1, UInt16 IO_2, UInt16 IO_3);

            /// <summary>
            /// Reads back the four output values in pin order.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDigIoOutput", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDigIoOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 IO_0, out UInt16 IO_1, out UInt16 IO_2, out UInt16 IO_3);

            /// <summary>
            /// Getter only, returning all four lines through four out UInt16 values.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDigIoPort", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDigIoPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 IO_0, out UInt16 IO_1, out UInt16 IO_2, out UInt16 IO_3);

            /// <summary>
            /// pinNumber is a signed Int16 while pinMode is a UInt16. This addresses one pin,
            /// unlike the four-argument calls.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDigIoPinMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDigIoPinMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 pinNumber, UInt16 pinMode);

            /// <summary>
            /// Returns the mode of the pin chosen by pinNumber through an out UInt16.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDigIoPinMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDigIoPinMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int16 pinNumber, out UInt16 pinMode);

            /// <summary>
            /// The parameters are named IO0 to IO3 without underscores, but they keep the same
            /// four-value, pin-ordered shape as setDigIoOutput.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDigIoPinOutput", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDigIoPinOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 IO0, UInt16 IO1, UInt16 IO2, UInt16 IO3);

            /// <summary>
            /// Reads back the four pin outputs in order.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDigIoPinOutput", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDigIoPinOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 IO0, out UInt16 IO1, out UInt16 IO2, out UInt16 IO3);

            /// <summary>
            /// Reads the four pin inputs in order through out UInt16 values.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDigIoPinInput", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDigIoPinInput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt16 IO0, out UInt16 IO1, out UInt16 IO2, out UInt16 IO3);

            /// <summary>
            /// Error_Message is filled by native code and needs a StringBuilder with capacity
            /// reserved beforehand. The Int32 return value reports whether the query itself
            /// succeeded, separately from the instrument error in Error_Number.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_errorQuery", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 errorQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int32 Error_Number, StringBuilder Error_Message);

            /// <summary>
            /// Takes only the handle. Like every call here, its outcome is visible only through the
            /// returned status.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_reset", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 reset(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// Description is an output buffer whose capacity must be reserved by the caller.
            /// Self_Test_Result carries the instrument's own result code, while the return value is
            /// the driver status.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_selfTest", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 selfTest(System.Runtime.InteropServices.HandleRef Instrument_Handle, out Int16 Self_Test_Result, StringBuilder Description);

            /// <summary>
            /// Both StringBuilders are output buffers. Each needs capacity set before the call.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_revisionQuery", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 revisionQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Instrument_Driver_Revision, StringBuilder Firmware_Revision);

            /// <summary>
            /// All four StringBuilders receive text from the driver, so each must be preallocated
            /// with enough capacity.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_identificationQuery", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 identificationQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Manufacturer_Name, StringBuilder Device_Name, StringBuilder Serial_Number, StringBuilder Firmware_Revision);

            /// <summary>
            /// Message is an output buffer, and its capacity must be set before the call.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getCalibrationMsg", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getCalibrationMsg(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Message);

            /// <summary>
            /// Name is copied out as an ANSI string for the duration of the call.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setDisplayName", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setDisplayName(System.Runtime.InteropServices.HandleRef Instrument_Handle, String Name);

            /// <summary>
            /// Name is an output buffer sized by the caller.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getDisplayName", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getDisplayName(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Name);

            /// <summary>
            /// The three StringBuilders are filled by native code and need preallocated capacity.
            /// Type, subtype and flags come back as raw Int16 codes with no managed enum attached.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getSensorInfo", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getSensorInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Sensor_Name, StringBuilder Sensor_Serial_Number, StringBuilder Sensor_Calibration_Message, out Int16 Sensor_Type, out Int16 Sensor_Subtype, out Int16 Sensor_Flags);

            /// <summary>
            /// Mode is a UInt16 passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_errorQueryMode", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 errorQueryMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt16 Mode);

            /// <summary>
            /// Command is copied to native memory as a null-terminated ANSI string for the duration
            /// of the call only.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_writeRaw", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 writeRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, String Command);

            /// <summary>
            /// Size tells the driver how many bytes it may write into Buffer. The StringBuilder
            /// must already have at least that capacity before the call, because the marshaller
            /// gives native code a buffer the size of the builder's capacity and no larger.
            /// Return_Count reports how many bytes were actually read, which can be fewer than
            /// Size.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_readRaw", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 readRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, StringBuilder Buffer, UInt32 Size, out UInt32 Return_Count);

            /// <summary>
            /// The timeout is a UInt32 passed by value.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_setTimeoutValue", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 setTimeoutValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, UInt32 Value);

            /// <summary>
            /// Reads the timeout back through an out UInt32.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_getTimeoutValue", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 getTimeoutValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, out UInt32 Value);

            /// <summary>
            /// After this returns, the native handle is no longer valid. Any further call that
            /// passes the same HandleRef reaches the driver with a released handle.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_close", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 close(System.Runtime.InteropServices.HandleRef Instrument_Handle);

            /// <summary>
            /// This translates an Int32 status returned by any call in this class into text.
            /// Description must be allocated with enough capacity to hold that text.
            /// </summary>
            [DllImport(@"TLPM_64.dll", EntryPoint = @"TLPM_errorMessage", CallingConvention = CallingConvention.StdCall)]
            public static extern Int32 errorMessage(System.Runtime.InteropServices.HandleRef Instrument_Handle, Int32 Status_Code, StringBuilder Description);

            /// <summary>
            /// Wrapping an extern call as TestForError(handle, call(...)) returns the status
            /// unchanged when it is zero or positive. A negative status raises ExternalException
            /// instead, carrying both the driver's text and the numeric code.
            /// </summary>
            public static int TestForError(HandleRef handle, int status)
            {
                // As PInvokePM100D.TestForError: only negative codes fail, with the driver's text.
                if (status < 0)
                {
                    // The capacity of 256 is the whole buffer errorMessage receives, because the
                    // marshaller passes native code a buffer the size of the builder's capacity.
                    StringBuilder message = new StringBuilder(256);
                    // The Int32 returned by errorMessage is discarded. If the translation fails,
                    // the exception still carries the original status, with whatever text the
                    // builder holds.
                    errorMessage(handle, status, message);
                    // ExternalException(string, int) sets Message and ErrorCode, so a catcher can
                    // recover the driver status from ErrorCode. For example, a call returning a
                    // negative status throws here, while one returning 0 skips straight to the
                    // return below.
                    throw new ExternalException(message.ToString(), status);
                }
                // Positive statuses pass through here just like 0. A caller that needs to tell
                // them apart must inspect the returned value.
                return status;
            }

        }

        #endregion P/Invoke Wrapper
    }
}
