/*
 * Declares the native entry points of PM100D_64.dll that the TLPM wrapper uses to drive the meter:
 * discovery, settings, measurements, digital I/O, raw command traffic and error text. The class is
 * private and nested inside the partial TLPM, so only TLPM's own members can reach these methods.
 * Control starts with init, which hands back a raw IntPtr. Every other function receives that
 * handle wrapped in a HandleRef, and close ends the session. Each function returns an int status,
 * which errorMessage can turn into readable text through a StringBuilder the caller sizes.
 */
namespace Thorlabs.TLPM_64.Interop
{
  using System;
  using System.Runtime.InteropServices;
  using System.Text;
  
  public partial class TLPM : System.IDisposable
  {
    private partial class PInvokePM100D
      {
        /// <summary>
        /// Opens a session on the resource named by Resource_Name and writes the new handle to
        /// Instrument_Handle as a plain IntPtr. It is the only function here that produces a handle
        /// rather than taking one. The string is marshaled as a null-terminated ANSI copy, which is
        /// the DllImport default. ID_Query and Reset_Device are passed as 16-bit unsigned values
        /// whose meaning the native library defines. No SafeHandle owns the IntPtr, so the caller
        /// must keep it and later pass it to close. On 64-bit Windows there is a single calling
        /// convention, so StdCall has no effect there.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_init", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int init(string Resource_Name, ushort ID_Query, ushort Reset_Device, out System.IntPtr Instrument_Handle);
        
        /// <summary>
        /// Writes a 32-bit unsigned count to Resource_Count. Like every call after init, the handle
        /// is passed as a HandleRef. This keeps the managed object that wraps the IntPtr reachable
        /// until the native call returns, so its finalizer cannot release the handle in the middle
        /// of a call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_findRsrc", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int findRsrc(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Resource_Count);
        
        /// <summary>
        /// Fills Resource_Name with the entry chosen by Index. The StringBuilder is marshaled as a
        /// writable character buffer sized from its Capacity, and no length goes to the native
        /// side. The caller must therefore allocate enough capacity before the call, for example
        /// new StringBuilder(256). After the call returns, the builder holds the text up to the
        /// first null character.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getRsrcName", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getRsrcName(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Index, System.Text.StringBuilder Resource_Name);
        
        /// <summary>
        /// Returns three strings for one Index, each in its own caller-allocated buffer that
        /// follows the capacity rule of getRsrcName. Device_Available comes back as a 16-bit
        /// unsigned value. The uint Index has the same type as the count from findRsrc, so that
        /// count can drive the loop variable without a cast.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getRsrcInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getRsrcInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Index, System.Text.StringBuilder Model_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Manufacturer, out ushort Device_Available);
        
        /// <summary>
        /// Both Register_ID and Value are signed 16-bit integers. A bit pattern above 32767 must be
        /// passed as its two's-complement negative; for example, 0xFFFF is sent as
        /// unchecked((short)0xFFFF), which is -1.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_writeRegister", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int writeRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Register_ID, short Value);
        
        /// <summary>
        /// The register comes back as a signed short, so the top bit shows up as a sign. A register
        /// holding 0x8000 arrives as -32768, and unchecked((ushort)value) recovers 32768.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_readRegister", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int readRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Register_ID, out short Value);
        
        /// <summary>
        /// Takes only the handle. Unlike writeRegister, it names no register and carries no value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_presetRegister", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int presetRegister(System.Runtime.InteropServices.HandleRef Instrument_Handle);
        
        /// <summary>
        /// Passes the date and time as six separate shorts in the order year, month, day, hour,
        /// minute, second. All six share one type, so swapping two arguments still compiles and
        /// goes unnoticed. From a DateTime d, each field is cast individually, for example
        /// (short)d.Hour; a time of 14:05:09 gives Hour 14, Minute 5 and Second 9.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setTime", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Year, short Month, short Day, short Hour, short Minute, short Second);
        
        /// <summary>
        /// Writes the six fields back through out parameters, in the same order as setTime. A
        /// TimeSpan can be built from the last three as new TimeSpan(Hour, Minute, Second).
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getTime", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Year, out short Month, out short Day, out short Hour, out short Minute, out short Second);
        
        /// <summary>
        /// The frequency is sent as a double.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setLineFrequency", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setLineFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Line_Frequency);
        
        /// <summary>
        /// The getter writes a 16-bit integer, while setLineFrequency passes a double. A caller
        /// comparing the two must convert first, for example (double)lineFrequency == 50.0.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getLineFrequency", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getLineFrequency(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Line_Frequency);
        
        /// <summary>
        /// A read-only value with no matching setter in this class. The double is written into the
        /// caller's variable through the out parameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getBatteryVoltage", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getBatteryVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage);
        
        /// <summary>
        /// Brightness and contrast are passed as doubles. Unlike most double getters further down,
        /// their readers take no Attribute selector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setDispBrightness", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setDispBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Brightness);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDispBrightness", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDispBrightness(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Brightness);
        
        /// <summary>
        /// Same double-in, double-out shape as the brightness pair.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setDispContrast", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setDispContrast(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Contrast);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDispContrast", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDispContrast(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Contrast);
        
        /// <summary>
        /// On/off-style settings in this file are passed as ushort, not bool. A C# bool cannot be
        /// passed in their place, so callers must convert explicitly to the numeric values the
        /// native library defines.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setInputFilterState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setInputFilterState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Photodiode_Input_Filter_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getInputFilterState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getInputFilterState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Photodiode_Input_Filter_State);
        
        /// <summary>
        /// Accelerator state and accelerator mode are separate ushort settings, each with its own
        /// setter and getter. Changing one call's argument leaves the other setting untouched in
        /// the signature.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setAccelState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setAccelState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Thermopile_Accelerator_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getAccelState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getAccelState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setAccelMode", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setAccelMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Thermopile_Accelerator_Mode);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getAccelMode", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getAccelMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Thermopile_Accelerator_Mode);
        
        /// <summary>
        /// The tau value is set as a single double, with no selector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setAccelTau", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setAccelTau(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Thermopile_Accelerator_Tau);
        
        /// <summary>
        /// getAccelTau takes a short Attribute that setAccelTau lacks. The same extra selector
        /// appears on most double getters below: average time, attenuation, beam diameter,
        /// wavelength, the three responsivities, the range and reference values, peak threshold and
        /// the NTC parameters. Reading one of these settings back therefore needs a chosen
        /// Attribute as well as the handle. The accepted Attribute values are defined by the native
        /// library.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getAccelTau", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getAccelTau(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Thermopile_Accelerator_Tau);
        
        /// <summary>
        /// The adapter type is a bare short code. No enum is declared in this class, so any named
        /// constants for it must come from elsewhere.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setInputAdapterType", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setInputAdapterType(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Custom_Sensor_Type);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getInputAdapterType", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getInputAdapterType(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Custom_Sensor_Type);
        
        /// <summary>
        /// The average time is a double, while the average count at setAvgCnt is a short. The two
        /// are independent calls with different types.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setAvgTime", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setAvgTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Average_Time);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getAvgTime", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getAvgTime(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Average_Time);
        
        /// <summary>
        /// The count is a signed 16-bit value, so the largest count it can carry is 32767. A larger
        /// int must be range-checked before the cast, or it wraps: for example,
        /// unchecked((short)40000) becomes -25536.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setAvgCnt", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setAvgCnt(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Average_Count);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getAvgCnt", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getAvgCnt(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Average_Count);
        
        /// <summary>
        /// Attenuation follows the double setter and Attribute-selected getter pattern described at
        /// getAccelTau.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setAttenuation", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setAttenuation(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Attenuation);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getAttenuation", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getAttenuation(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Attenuation);
        
        /// <summary>
        /// Dark adjustment is driven by start and cancel calls that take only the handle, plus a
        /// state reader that writes an out short. A caller that starts the adjustment and needs to
        /// know its outcome must query getDarkAdjustState afterwards. The call itself returns only
        /// the status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_startDarkAdjust", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int startDarkAdjust(System.Runtime.InteropServices.HandleRef Instrument_Handle);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_cancelDarkAdjust", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int cancelDarkAdjust(System.Runtime.InteropServices.HandleRef Instrument_Handle);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDarkAdjustState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDarkAdjustState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short State);
        
        /// <summary>
        /// The offset is read as a double. It has no setter and no Attribute selector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDarkOffset", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDarkOffset(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Dark_Offset);
        
        /// <summary>
        /// Beam diameter follows the same double setter and Attribute-selected getter pattern.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setBeamDia", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setBeamDia(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Beam_Diameter);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getBeamDia", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getBeamDia(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Beam_Diameter);
        
        /// <summary>
        /// The wavelength is passed as a double. Its getter takes an Attribute selector like the
        /// other double readers.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setWavelength", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Wavelength);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getWavelength", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getWavelength(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Wavelength);
        
        /// <summary>
        /// Responsivity has three separate setter/getter pairs, for photodiode, thermopile and
        /// pyroelectric sensors, rather than one call with a sensor-kind argument. The caller has
        /// to pick the pair explicitly. Each setter takes its value as Response, and each getter
        /// returns it as Responsivity, selected by Attribute.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPhotodiodeResponsivity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPhotodiodeResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Response);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPhotodiodeResponsivity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPhotodiodeResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Responsivity);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setThermopileResponsivity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setThermopileResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Response);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getThermopileResponsivity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getThermopileResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Responsivity);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPyrosensorResponsivity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPyrosensorResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Response);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPyrosensorResponsivity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPyrosensorResponsivity(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Responsivity);
        
        /// <summary>
        /// EntryPoint names are matched against the DLL's exports exactly as written, with case
        /// significant. This setter is spelled "AutoRange", while its getter below is spelled
        /// "Autorange". Editing either string to make them match would break the lookup unless the
        /// export is spelled that way.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setCurrentAutoRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setCurrentAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Current_Autorange_Mode);
        
        /// <summary>
        /// The entry point is spelled "getCurrentAutorange", with a lowercase r, unlike its setter.
        /// The mode comes back as a ushort.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getCurrentAutorange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getCurrentAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Current_Autorange_Mode);
        
        /// <summary>
        /// The range is set by passing a double, Current_to_Measure, rather than a range index. The
        /// getter reads back a double selected by Attribute.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setCurrentRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setCurrentRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Current_to_Measure);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getCurrentRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getCurrentRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Current_Value);
        
        /// <summary>
        /// Current, energy, power and voltage each have a reference-value pair and a separate
        /// reference-state pair. Setting the reference value and setting the reference state are
        /// two independent calls, and neither signature carries the other.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setCurrentRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setCurrentRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Current_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getCurrentRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getCurrentRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Current_Reference_Value);
        
        /// <summary>
        /// The reference state is a ushort, like the other state settings in this file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setCurrentRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setCurrentRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Current_Reference_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getCurrentRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getCurrentRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Current_Reference_State);
        
        /// <summary>
        /// The energy range and energy reference follow the same shape as the current calls: double
        /// setters, Attribute-selected double getters, and a ushort state pair.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setEnergyRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setEnergyRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Energy_to_Measure);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getEnergyRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getEnergyRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Energy_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setEnergyRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setEnergyRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Energy_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getEnergyRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getEnergyRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Energy_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setEnergyRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setEnergyRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Energy_Reference_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getEnergyRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getEnergyRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Energy_Reference_State);
        
        /// <summary>
        /// Both bounds come back from one call, lower first and then upper. They share the type
        /// double, so swapping the two out arguments compiles and silently swaps the values. There
        /// is no setter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getFreqRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getFreqRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Lower_Frequency, out double Upper_Frequency);
        
        /// <summary>
        /// The setter's entry point is spelled "AutoRange", while the getter below uses
        /// "Autorange". Each must match its export exactly.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPowerAutoRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPowerAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Power_Autorange_Mode);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPowerAutorange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPowerAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Power_Autorange_Mode);
        
        /// <summary>
        /// The power range is set by passing a double, the power to measure. It is read back
        /// through an Attribute-selected getter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPowerRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPowerRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Power_to_Measure);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPowerRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPowerRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Power_Value);
        
        /// <summary>
        /// The power reference value and its state are set through separate calls, like the
        /// current, energy and voltage pairs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPowerRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPowerRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Power_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPowerRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPowerRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Power_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPowerRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPowerRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Power_Reference_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPowerRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPowerRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Power_Reference_State);
        
        /// <summary>
        /// The unit is a bare short code with no enum declared here. None of the double power
        /// setters or getters carries a unit argument of its own.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPowerUnit", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Power_Unit);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPowerUnit", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPowerUnit(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Power_Unit);
        
        /// <summary>
        /// The entry point is spelled "setVoltageAutoRange", while its getter is
        /// "getVoltageAutorange". Both spellings are kept exactly as they are.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setVoltageAutoRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setVoltageAutoRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Voltage_Autorange_Mode);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getVoltageAutorange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getVoltageAutorange(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Voltage_Autorange_Mode);
        
        /// <summary>
        /// Voltage range, reference value and reference state repeat the current and power
        /// patterns, with double values and ushort states.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setVoltageRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Voltage_to_Measure);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getVoltageRange", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getVoltageRange(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Voltage_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setVoltageRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setVoltageRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Voltage_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getVoltageRef", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getVoltageRef(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Voltage_Reference_Value);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setVoltageRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setVoltageRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Voltage_Reference_State);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getVoltageRefState", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getVoltageRefState(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort Voltage_Reference_State);
        
        /// <summary>
        /// The peak threshold is a double. Its getter takes an Attribute selector.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setPeakThreshold", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setPeakThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, double Peak_Detector_Threshold);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getPeakThreshold", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getPeakThreshold(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double Peak_Detector_Threshold);
        
        /// <summary>
        /// R0 and beta are set together in one call and read back together in the same order. Both
        /// are doubles, so passing them in reversed order compiles without error.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setExtNtcParameter", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setExtNtcParameter(System.Runtime.InteropServices.HandleRef Instrument_Handle, double R0_Coefficient, double Beta_Coefficient);
        
        /// <summary>
        /// Adds an Attribute selector ahead of the two out doubles. The order of the outputs is R0
        /// first, then beta.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getExtNtcParameter", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getExtNtcParameter(System.Runtime.InteropServices.HandleRef Instrument_Handle, short Attribute, out double R0_Coefficient, out double Beta_Coefficient);
        
        /// <summary>
        /// Each meas* function takes only the handle and writes a single double. None takes a unit,
        /// range or averaging argument, so nothing in the call itself controls those; they come
        /// from whatever was set earlier on the same handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measCurrent", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measCurrent(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Current);
        
        /// <summary>
        /// The voltage reading uses the same single out-double shape as measCurrent.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measVoltage", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measVoltage(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage);
        
        /// <summary>
        /// Power and energy have separate readers, as do their density forms at measPowerDens and
        /// measEnergyDens.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measPower", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measPower(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Power);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measEnergy", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measEnergy(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Energy);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measPowerDens", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measPowerDens(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Power_Density);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measEnergyDens", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measEnergyDens(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Energy_Density);
        
        /// <summary>
        /// The frequency reading is a single double. getFreqRange, by contrast, returns the lower
        /// and upper bounds as a pair.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measFreq", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measFreq(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Frequency);
        
        /// <summary>
        /// The two auxiliary analog inputs are read by two separate functions, AD0 and AD1, rather
        /// than by one function with a channel argument.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measAuxAD0", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measAuxAD0(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measAuxAD1", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measAuxAD1(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Voltage);
        
        /// <summary>
        /// Humidity and temperature each have their own reader returning one double.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measEmmHumidity", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measEmmHumidity(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Humidity);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measEmmTemperature", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measEmmTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Temperature);
        
        /// <summary>
        /// The external NTC has a temperature reader and a resistance reader. The only NTC
        /// parameters settable in this class are the R0 and beta values of setExtNtcParameter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measExtNtcTemperature", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measExtNtcTemperature(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Temperature);
        
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_measExtNtcResistance", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int measExtNtcResistance(System.Runtime.InteropServices.HandleRef Instrument_Handle, out double Resistance);
        
        /// <summary>
        /// The four digital lines are passed as four separate ushort arguments, IO_0 to IO_3,
        /// rather than as one mask. Argument order is line order, so a misordered call still
        /// compiles but addresses the wrong lines.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setDigIoDirection", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setDigIoDirection(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);
        
        /// <summary>
        /// Reads the four directions back into four out parameters, in the same IO_0 to IO_3 order
        /// as the setter.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDigIoDirection", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDigIoDirection(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);
        
        /// <summary>
        /// Output levels use the same four-argument layout as setDigIoDirection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setDigIoOutput", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setDigIoOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort IO_0, ushort IO_1, ushort IO_2, ushort IO_3);
        
        /// <summary>
        /// Reads back the four output values in IO_0 to IO_3 order.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDigIoOutput", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDigIoOutput(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);
        
        /// <summary>
        /// A read-only port query with no setter. It is a separate native function from
        /// getDigIoOutput and returns its own four values.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getDigIoPort", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getDigIoPort(System.Runtime.InteropServices.HandleRef Instrument_Handle, out ushort IO_0, out ushort IO_1, out ushort IO_2, out ushort IO_3);
        
        /// <summary>
        /// Writes an int error number and fills Error_Message. The message buffer follows the same
        /// preallocated-capacity rule as the other StringBuilder outputs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_errorQuery", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int errorQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, out int Error_Number, System.Text.StringBuilder Error_Message);
        
        /// <summary>
        /// Takes only the handle and returns only the status.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_reset", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int reset(System.Runtime.InteropServices.HandleRef Instrument_Handle);
        
        /// <summary>
        /// Writes a short result code and fills Description, which the caller must size before the
        /// call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_selfTest", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int selfTest(System.Runtime.InteropServices.HandleRef Instrument_Handle, out short Self_Test_Result, System.Text.StringBuilder Description);
        
        /// <summary>
        /// Fills two caller-sized buffers, driver revision first and firmware revision second. Both
        /// are StringBuilders, so swapping them compiles.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_revisionQuery", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int revisionQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Instrument_Driver_Revision, System.Text.StringBuilder Firmware_Revision);
        
        /// <summary>
        /// Fills four buffers in the order manufacturer, device name, serial number and firmware
        /// revision. Each buffer needs its own capacity set before the call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_identificationQuery", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int identificationQuery(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Manufacturer_Name, System.Text.StringBuilder Device_Name, System.Text.StringBuilder Serial_Number, System.Text.StringBuilder Firmware_Revision);
        
        /// <summary>
        /// Fills one caller-sized message buffer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getCalibrationMsg", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getCalibrationMsg(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Message);
        
        /// <summary>
        /// Fills three string buffers and three shorts. Sensor_Flags arrives as a signed short, so
        /// a test on its top bit should go through unchecked((ushort)flags) &amp; 0x8000 rather
        /// than comparing the short directly.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getSensorInfo", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getSensorInfo(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Sensor_Name, System.Text.StringBuilder Sensor_Serial_Number, System.Text.StringBuilder Sensor_Calibration_Message, out short Sensor_Type, out short Sensor_Subtype, out short Sensor_Flags);
        
        /// <summary>
        /// The mode is a ushort passed by value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_errorQueryMode", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int errorQueryMode(System.Runtime.InteropServices.HandleRef Instrument_Handle, ushort Mode);
        
        /// <summary>
        /// The command is marshaled as a null-terminated ANSI copy. The marshaler adds only that
        /// null, so any other line terminator has to be in the string itself.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_writeRaw", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int writeRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, string Command);
        
        /// <summary>
        /// Unlike the other buffer calls, this one passes the buffer size explicitly as Size, so
        /// Size must not exceed Buffer.Capacity. For example, with new StringBuilder(1024), pass
        /// 1024. Return_Count reports the count the native side wrote.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_readRaw", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int readRaw(System.Runtime.InteropServices.HandleRef Instrument_Handle, System.Text.StringBuilder Buffer, uint Size, out uint Return_Count);
        
        /// <summary>
        /// The timeout is a 32-bit unsigned value. A negative int must be rejected before the cast,
        /// or it becomes a huge timeout: unchecked((uint)-1) is 4294967295.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_setTimeoutValue", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int setTimeoutValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, uint Value);
        
        /// <summary>
        /// Reads the same 32-bit unsigned value back.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_getTimeoutValue", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int getTimeoutValue(System.Runtime.InteropServices.HandleRef Instrument_Handle, out uint Value);
        
        /// <summary>
        /// Ends the session started by init. The HandleRef keeps its wrapper alive through this
        /// call. After it returns, the IntPtr should not be passed to any other function in this
        /// class.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_close", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int close(System.Runtime.InteropServices.HandleRef Instrument_Handle);
        
        /// <summary>
        /// Translates a Status_Code, such as the int returned by any function here, into text in
        /// Description. It still takes the handle, and Description must be preallocated like the
        /// other StringBuilder outputs.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(@"PM100D_64.dll", EntryPoint="PM100D_errorMessage", CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern  int errorMessage(System.Runtime.InteropServices.HandleRef Instrument_Handle, int Status_Code, System.Text.StringBuilder Description);
      }
  }
}
