/*
 * Wraps a power-meter driver session so that callers use one class whether the meter is driven
 * through TLPM_64.dll or through PM100D_64.dll. The string constructor first tries the TLPM
 * driver. If that throws, it falls back to PM100D and sets isTLPMdriver to false, and every later
 * call reads that flag to pick the library and handle. findRsrc counts devices from both libraries
 * and stores the two counts, which getRsrcName and getRsrcInfo then need in order to map one
 * combined index onto the right library. Settings methods either dispatch by the flag or throw
 * when only the TLPM route supports them.
 */
using Thorlabs.TLPM_64.Interop;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Thorlabs.TLPM_64.Interop
{
    public partial class TLPM : IDisposable
    {
        /// <summary>
        /// File names of the two native libraries this wrapper can route calls through; the TLPM
        /// one is tried first.
        /// </summary>
        internal const string dllTLPM = @"TLPM_64.dll";
        internal const string dllPM100D = @"PM100D_64.dll";
        /// <summary>
        /// Compared against isPM100DDriverSupported after ValidatePM100DDriverSupport has run; only
        /// the not-supported value is tested directly here.
        /// </summary>
        private const int PM100DDriverSupported = 1;
        private const int PM100DDriverNotSupported = 2;
        /// <summary>
        /// Session handle for TLPM_64.dll calls; it is used by every method while isTLPMdriver is
        /// true.
        /// </summary>
        private HandleRef _handle;
        /// <summary>
        /// Session handle for PM100D_64.dll calls. It wraps IntPtr.Zero with a null wrapper when
        /// PM100D support is off, IntPtr.Zero wrapped by this object when TLPM owns the session,
        /// and the PM100D init handle after a fallback.
        /// </summary>
        private HandleRef _handlePM100D;
        /// <summary>
        /// Device counts from the last findRsrc call, split by library. getRsrcName and getRsrcInfo
        /// choose their branch from these, so findRsrc must run before them.
        /// </summary>
        private uint tlPMDevsCount;
        private uint pm100DDevsCount;

        //template for destructor
        ~TLPM()
        {
            // The finalizer passes false, unlike an explicit dispose call.
            Dispose(false);
        }

        /// <summary>
        /// Starts true and is cleared only once a constructor has stored an instrument handle, so
        /// an object whose construction failed early still reads as disposed.
        /// </summary>
        private bool _disposed = true;
        /// <summary>
        /// Routing flag read by every dispatching method: true sends calls to PInvokeTLPM with
        /// _handle, false sends them to PInvokePM100D with _handlePM100D. Only the string
        /// constructor's fallback path sets it to false.
        /// </summary>
        private bool isTLPMdriver = true;

        // CONSTRUCTOR
        public TLPM(IntPtr Instrument_Handle)
        {
            // Wraps a handle the caller already opened, with no init call. In both branches the
            // handle is treated as a TLPM session, because isTLPMdriver keeps its default of true.
            ValidatePM100DDriverSupport();
            if (isPM100DDriverSupported == PM100DDriverNotSupported)
            {
                _handle = new HandleRef(this, Instrument_Handle);
                _disposed = false;

                _handlePM100D = new HandleRef(null, System.IntPtr.Zero);
            }
            else
            {
                _handle = new HandleRef(this, Instrument_Handle);
                _disposed = false;

                //PM100D interface is available in PM100D_64.dll for compatibility
                HandleRef pm100DInstance1;
                // A default HandleRef carries IntPtr.Zero, so _handlePM100D becomes a zero handle
                // wrapped by this object rather than a live PM100D session.
                pm100DInstance1 = new HandleRef();
                _handlePM100D = new HandleRef(this, pm100DInstance1.Handle);
            }
        }
        /// <summary>
        /// Opens a session by resource name. ID_Query and Reset_Device are passed as 1 or 0 through
        /// Convert.ToUInt16.
        /// </summary>
        public TLPM(string Resource_Name, bool ID_Query, bool Reset_Device)
        {
            IntPtr instrumentHndl;
            int viStatus = 0;
            ValidatePM100DDriverSupport();
            if (isPM100DDriverSupported == PM100DDriverNotSupported)
            {
                //interop.tlpm will be used
                isTLPMdriver = true;
                // When PM100D support is off there is no fallback, so a failing status check here
                // ends construction.
                viStatus = PInvokeTLPM.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out instrumentHndl);
                // The handle is stored before the status check, so _handle holds whatever init
                // returned even when the check fails.
                _handle = new HandleRef(this, instrumentHndl);
                TestForError(viStatus);
                _disposed = false;

                _handlePM100D = new HandleRef(null, System.IntPtr.Zero);
            }
            else
            {
                //trying to find power meter as an tlpm device to be sure that PM100D interface will be used
                HandleRef pm100DInstance1;
                pm100DInstance1 = new HandleRef();
                // Any exception in this block, whether from the native TLPM init or from
                // TestForError, sends control to the catch, which retries the same resource
                // through PM100D_64.dll.
                try
                {
                    isTLPMdriver = true;
                    viStatus = PInvokeTLPM.init(Resource_Name, Convert.ToUInt16(ID_Query), Convert.ToUInt16(Reset_Device), out instrumentHndl);
                    _handle = new HandleRef(this, instrumentHndl);
                    TestForError(viStatus);
                    _disposed = false;

                    //PM100D interface is available in PM100D_64.dll for compatibility
                    _handlePM100D = new HandleRef(this, pm100DInstance1.Handle);
                }
                catch
                {
                    //power meter is not avaiable in TLPM_64.dll. PM100D_64.dll will be used.
                    isTLPMdriver = false;
                    // The PM100D init always passes 0 for the ID query, whatever the caller's
                    // ID_Query was; Reset_Device is still honoured.
                    viStatus = PInvokePM100D.init(Resource_Name, Convert.ToUInt16(false), Convert.ToUInt16(Reset_Device), out instrumentHndl);
                    _handlePM100D = new HandleRef(this, instrumentHndl);
                    // _disposed is cleared before the status check, so a failed PM100D init leaves
                    // an object marked not disposed whose _handlePM100D holds the returned handle.
                    _disposed = false;
                    TestForError(viStatus);
                }
            }
        }

        // GETTER/SETTER
        // Get Handle of the current Instrument
        public System.IntPtr Handle
        {
            // Returns only the TLPM handle. After a PM100D fallback this is not the handle that
            // calls go through.
            get { return _handle.Handle; }
        }

        /// <summary>
        /// Sums device counts from both libraries into Resource_Count and records each library's
        /// share for later index mapping. Example: TLPM reports 2 and PM100D reports 1, so
        /// Resource_Count is 3, tlPMDevsCount is 2 and pm100DDevsCount is 1.
        /// </summary>
        public int findRsrc(out uint Resource_Count)
        {
            // The counts are reset first so that a stale split from an earlier search cannot
            // survive if a native call leaves them unset.
            Resource_Count = 0;
            tlPMDevsCount = 0;
            pm100DDevsCount = 0;

            uint tlPMDevCount;
            // The TLPM search always runs against _handle, whichever library the session was
            // opened with.
            int tlpmViStatus = PInvokeTLPM.findRsrc(_handle, out tlPMDevCount);
            tlPMDevsCount = tlPMDevCount;
            Resource_Count += tlPMDevCount;

            if (GetPM100DriverSupport())
            {
                uint pm100DDevCount;
                // This overwrites the TLPM status, so when PM100D support is on, the status that
                // may be returned is PM100D's.
                tlpmViStatus = PInvokePM100D.findRsrc(_handlePM100D, out pm100DDevCount);
                pm100DDevsCount = pm100DDevCount;
                Resource_Count += pm100DDevCount;
            }
            // If any device was found the method reports success, even if one of the two searches
            // returned an error. Only when the total is 0 is the last search status passed back.
            if (Resource_Count > 0)
                return 0;
            return tlpmViStatus;
        }
        /// <summary>
        /// Maps a combined index from findRsrc onto one library. If both stored counts are 0, no
        /// branch runs, Resource_Name is left as it was, and 0 is returned.
        /// </summary>
        public int getRsrcName(uint Index, StringBuilder Resource_Name)
        {
            int viStatus = 0;
            // Only TLPM devices were found, so Index goes unchanged to TLPM.
            if ((tlPMDevsCount > 0) && (pm100DDevsCount == 0))
            {
                PInvokeTLPM.getRsrcName(_handle, Index, Resource_Name);
                PInvokeTLPM.TestForError(_handle, viStatus);
            }
            else if ((tlPMDevsCount == 0) && (pm100DDevsCount > 0))
            {
                if (GetPM100DriverSupport())
                {
                    PInvokePM100D.getRsrcName(_handlePM100D, Index, Resource_Name);
                    string name = Resource_Name.ToString();
                    if (!string.IsNullOrEmpty(name) && name.Contains("ASRL"))
                    {
                        //replacing returned value with string "no_device" do prevent double device initialization
                        //function init returns error about existing device
                        Resource_Name.Remove(0, name.Length);
                        Resource_Name.Append("no_device");
                    }

                    PInvokePM100D.TestForError(_handlePM100D, viStatus);
                }
            }
            else if ((tlPMDevsCount > 0) && (pm100DDevsCount > 0))
            {
                // TLPM devices come first in the combined numbering. Indexes below tlPMDevsCount
                // stay with TLPM, and the rest are shifted down. Example: counts 2 and 1, index 2
                // becomes PM100D index 0.
                if (Index < tlPMDevsCount)
                {
                    PInvokeTLPM.getRsrcName(_handle, Index, Resource_Name);
                    PInvokeTLPM.TestForError(_handle, viStatus);
                }
                else if (GetPM100DriverSupport())
                {
                    // Index is unsigned, but this branch only runs when Index is at least
                    // tlPMDevsCount, so the subtraction cannot wrap.
                    Index = Index - tlPMDevsCount;
                    PInvokePM100D.getRsrcName(_handlePM100D, Index, Resource_Name);
                    string name = Resource_Name.ToString();
                    if (!string.IsNullOrEmpty(name) && name.Contains("ASRL"))
                    {
                        //replacing returned value with string "no_device" do prevent double device initialization
                        //function init returns error about existing device
                        Resource_Name.Remove(0, name.Length);
                        Resource_Name.Append("no_device");
                    }
                    PInvokePM100D.TestForError(_handlePM100D, viStatus);
                }
            }
            // viStatus is never assigned from the native calls, so this method returns 0 on every
            // path that does not throw.
            return viStatus;
        }
        /// <summary>
        /// Uses the same index split as getRsrcName, for model, serial number, manufacturer and
        /// availability. The caller supplies the StringBuilder buffers that the native call fills.
        /// </summary>
        public int getRsrcInfo(uint Index, StringBuilder Model_Name, StringBuilder Serial_Number, StringBuilder Manufacturer, out bool Device_Available)
        {
            ushort tempDeviceAvailable;
            int viStatus = 0;
            // Stays false when no branch runs, for example when findRsrc has not been called or
            // found nothing.
            Device_Available = false;
            if ((tlPMDevsCount > 0) && (pm100DDevsCount == 0))
            {
                PInvokeTLPM.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out tempDeviceAvailable);
                // The native flag is a ushort; Convert.ToBoolean maps 0 to false and any other
                // value to true.
                Device_Available = Convert.ToBoolean(tempDeviceAvailable);
                PInvokeTLPM.TestForError(_handle, viStatus);
            }
            else if ((tlPMDevsCount == 0) && (pm100DDevsCount > 0))
            {
                if (GetPM100DriverSupport())
                {
                    PInvokePM100D.getRsrcInfo(_handlePM100D, Index, Model_Name, Serial_Number, Manufacturer, out tempDeviceAvailable);
                    Device_Available = Convert.ToBoolean(tempDeviceAvailable);
                    PInvokePM100D.TestForError(_handlePM100D, viStatus);
                }
            }
            else if ((tlPMDevsCount > 0) && (pm100DDevsCount > 0))
            {
                if (Index < tlPMDevsCount)
                {
                    PInvokeTLPM.getRsrcInfo(_handle, Index, Model_Name, Serial_Number, Manufacturer, out tempDeviceAvailable);
                    Device_Available = Convert.ToBoolean(tempDeviceAvailable);
                    PInvokeTLPM.TestForError(_handle, viStatus);
                }
                else if (GetPM100DriverSupport())
                {
                    // Shifted the same way as in getRsrcName: with counts 3 and 2, index 4 becomes
                    // PM100D index 1.
                    Index = Index - tlPMDevsCount;
                    PInvokePM100D.getRsrcInfo(_handlePM100D, Index, Model_Name, Serial_Number, Manufacturer, out tempDeviceAvailable);
                    Device_Available = Convert.ToBoolean(tempDeviceAvailable);
                    PInvokePM100D.TestForError(_handlePM100D, viStatus);
                }
            }

            // As in getRsrcName, the returned status stays 0, because the native status values are
            // not captured.
            return viStatus;
        }
        public int writeRegister(short Register_ID, short Value)
        {
            // The dispatch pattern used by most methods below: isTLPMdriver picks both the
            // P/Invoke class and the matching handle, then TestForError receives the native status
            // before it is returned to the caller.
            int viStatus = isTLPMdriver ? PInvokeTLPM.writeRegister(_handle, Register_ID, Value) : PInvokePM100D.writeRegister(_handlePM100D, Register_ID, Value);
            TestForError(viStatus);
            return viStatus;
        }
        public int readRegister(short Register_ID, out short Value)
        {
            // Value comes straight from whichever library served the call. This wrapper does no
            // range check or conversion.
            int viStatus = isTLPMdriver ? PInvokeTLPM.readRegister(_handle, Register_ID, out Value) : PInvokePM100D.readRegister(_handlePM100D, Register_ID, out Value);
            TestForError(viStatus);
            return viStatus;
        }
        public int presetRegister()
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.presetRegister(_handle) : PInvokePM100D.presetRegister(_handlePM100D);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// All six date and time parts are passed to the native call as given, with no validation
        /// on the managed side.
        /// </summary>
        public int setTime(short Year, short Month, short Day, short Hour, short Minute, short Second)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setTime(_handle, Year, Month, Day, Hour, Minute, Second) : PInvokePM100D.setTime(_handlePM100D, Year, Month, Day, Hour, Minute, Second);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The out values are filled by the chosen native call before the status is checked.
        /// </summary>
        public int getTime(out short Year, out short Month, out short Day, out short Hour, out short Minute, out short Second)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getTime(_handle, out Year, out Month, out Day, out Hour, out Minute, out Second) : PInvokePM100D.getTime(_handlePM100D, out Year, out Month, out Day, out Hour, out Minute, out Second);
            TestForError(viStatus);
            return viStatus;
        }
        public int setLineFrequency(short Line_Frequency)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setLineFrequency(_handle, Line_Frequency) : PInvokePM100D.setLineFrequency(_handlePM100D, Line_Frequency);
            TestForError(viStatus);
            return viStatus;
        }
        public int getLineFrequency(out short Line_Frequency)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getLineFrequency(_handle, out Line_Frequency) : PInvokePM100D.getLineFrequency(_handlePM100D, out Line_Frequency);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Returns the native battery reading as is, through the same routing as the other
        /// settings.
        /// </summary>
        public int getBatteryVoltage(out double Voltage)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getBatteryVoltage(_handle, out Voltage) : PInvokePM100D.getBatteryVoltage(_handlePM100D, out Voltage);
            TestForError(viStatus);
            return viStatus;
        }
        public int setDispBrightness(double Brightness)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setDispBrightness(_handle, Brightness) : PInvokePM100D.setDispBrightness(_handlePM100D, Brightness);
            TestForError(viStatus);
            return viStatus;
        }
        public int getDispBrightness(out double Brightness)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getDispBrightness(_handle, out Brightness) : PInvokePM100D.getDispBrightness(_handlePM100D, out Brightness);
            TestForError(viStatus);
            return viStatus;
        }
        public int setDispContrast(double Contrast)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setDispContrast(_handle, Contrast) : PInvokePM100D.setDispContrast(_handlePM100D, Contrast);
            TestForError(viStatus);
            return viStatus;
        }
        public int getDispContrast(out double Contrast)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getDispContrast(_handle, out Contrast) : PInvokePM100D.getDispContrast(_handlePM100D, out Contrast);
            TestForError(viStatus);
            return viStatus;
        }
        public int setIPAddress(string IP_Address)
        {
            // The network methods from here down to setNetSearchMask work only on a TLPM session.
            // After a PM100D fallback they throw System.Exception before any native call, so the
            // device sees no traffic.
            if (!isTLPMdriver)
            {
                throw new System.Exception("setIPAddress is not supported by PM100D_64.dll");
            }
            // Only _handle is used here, because these calls exist only in PInvokeTLPM.
            int viStatus = PInvokeTLPM.setIPAddress(_handle, IP_Address);
            TestForError(viStatus);
            return viStatus;
        }
        public int getIPAddress(StringBuilder IP_Address)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getIPAddress is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getIPAddress(_handle, IP_Address);
            TestForError(viStatus);
            return viStatus;
        }
        public int setIPMask(string IP_Mask)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setIPMask is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setIPMask(_handle, IP_Mask);
            TestForError(viStatus);
            return viStatus;
        }
        public int getIPMask(StringBuilder IP_Mask)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getIPMask is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getIPMask(_handle, IP_Mask);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The caller supplies the StringBuilder that the native call writes the address text into.
        /// </summary>
        public int getMACAddress(StringBuilder MAC_Address)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getMACAddress is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getMACAddress(_handle, MAC_Address);
            TestForError(viStatus);
            return viStatus;
        }
        public int setDHCP(string DHCP)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDHCP is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setDHCP(_handle, DHCP);
            TestForError(viStatus);
            return viStatus;
        }
        public int getDHCP(StringBuilder DHCP)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDHCP is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getDHCP(_handle, DHCP);
            TestForError(viStatus);
            return viStatus;
        }
        public int setHostname(string Hostname)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setHostname is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setHostname(_handle, Hostname);
            TestForError(viStatus);
            return viStatus;
        }
        public int getHostname(StringBuilder Hostname)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getHostname is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getHostname(_handle, Hostname);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Ports are passed as unsigned values with no managed range check; the web, SCPI and DFU
        /// port pairs below all follow this shape.
        /// </summary>
        public int setWebPort(uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setWebPort is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setWebPort(_handle, Port);
            TestForError(viStatus);
            return viStatus;
        }
        public int getWebPort(out uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getWebPort is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getWebPort(_handle, out Port);
            TestForError(viStatus);
            return viStatus;
        }
        public int setSCPIPort(uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setSCPIPort is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setSCPIPort(_handle, Port);
            TestForError(viStatus);
            return viStatus;
        }
        public int getSCPIPort(out uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getSCPIPort is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getSCPIPort(_handle, out Port);
            TestForError(viStatus);
            return viStatus;
        }
        public int setDFUPort(uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setDFUPort is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setDFUPort(_handle, Port);
            TestForError(viStatus);
            return viStatus;
        }
        public int getDFUPort(out uint Port)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getDFUPort is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getDFUPort(_handle, out Port);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Both password strings go to the native call as given, and the encryption flag is sent as
        /// 1 or 0.
        /// </summary>
        public int setEncryption(string oldPassword, string newPassword, bool encryption)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setEncryption is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setEncryption(_handle, oldPassword, newPassword, Convert.ToUInt16(encryption));
            TestForError(viStatus);
            return viStatus;
        }
        public int getEncryption(StringBuilder password, out bool encryption)
        {
            // Initialised so the local has a value before the out call. On the PM100D route the
            // method throws before password or encryption are touched.
            ushort tempEncryption = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getEncryption is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getEncryption(_handle, password, out tempEncryption);
            // The native ushort is turned into the out bool before the status check, with any
            // non-zero value read as enabled.
            encryption = Convert.ToBoolean(tempEncryption);
            TestForError(viStatus);
            return viStatus;
        }
        public int setLANPropagation(bool enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setLANPropagation is not supported by PM100D_64.dll");
            }
            // The bool becomes 1 or 0 for the native call. The other network on/off setters below
            // convert the same way.
            int viStatus = PInvokeTLPM.setLANPropagation(_handle, Convert.ToUInt16(enable));
            TestForError(viStatus);
            return viStatus;
        }
        public int getLANPropagation(out bool enable)
        {
            ushort tempEnable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getLANPropagation is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getLANPropagation(_handle, out tempEnable);
            enable = Convert.ToBoolean(tempEnable);
            TestForError(viStatus);
            return viStatus;
        }
        public int setEnableNetSearch(bool enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setEnableNetSearch is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setEnableNetSearch(_handle, Convert.ToUInt16(enable));
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Reads the net-search flag as a ushort and converts it the same way getLANPropagation
        /// does.
        /// </summary>
        public int getEnableNetSearch(out bool enable)
        {
            ushort tempEnable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("disableNetSearch is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getEnableNetSearch(_handle, out tempEnable);
            enable = Convert.ToBoolean(tempEnable);
            TestForError(viStatus);
            return viStatus;
        }
        public int setLookForInfoOnSearch(bool enable)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setLookForInfoOnSearch is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setLookForInfoOnSearch(_handle, Convert.ToUInt16(enable));
            TestForError(viStatus);
            return viStatus;
        }
        public int getLookForInfoOnSearch(out bool enable)
        {
            ushort tempEnable = 0;
            if (!isTLPMdriver)
            {
                throw new System.Exception("getLookForInfoOnSearch is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getLookForInfoOnSearch(_handle, out tempEnable);
            enable = Convert.ToBoolean(tempEnable);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The mask string is handed to the native call without parsing or validation here.
        /// </summary>
        public int setNetSearchMask(string NetMask)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setNetSearchMask is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setNetSearchMask(_handle, NetMask);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Sensor settings from here on are available on both routes again, except the
        /// zero-position group and getCurrentRanges, which throw on the PM100D route.
        /// </summary>
        public int setInputFilterState(bool Photodiode_Input_Filter_State)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setInputFilterState(_handle, Convert.ToUInt16(Photodiode_Input_Filter_State)) : PInvokePM100D.setInputFilterState(_handlePM100D, Convert.ToUInt16(Photodiode_Input_Filter_State));
            TestForError(viStatus);
            return viStatus;
        }
        public int getInputFilterState(out bool Photodiode_Input_Filter_State)
        {
            ushort tempInputFilter;
            // Both libraries return the filter state as a ushort, which is then turned into a
            // bool.
            int viStatus = isTLPMdriver ? PInvokeTLPM.getInputFilterState(_handle, out tempInputFilter) : PInvokePM100D.getInputFilterState(_handlePM100D, out tempInputFilter);
            Photodiode_Input_Filter_State = Convert.ToBoolean(tempInputFilter);
            TestForError(viStatus);
            return viStatus;
        }
        public int setAccelState(bool Thermopile_Accelerator_State)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setAccelState(_handle, Convert.ToUInt16(Thermopile_Accelerator_State)) : PInvokePM100D.setAccelState(_handlePM100D, Convert.ToUInt16(Thermopile_Accelerator_State));
            TestForError(viStatus);
            return viStatus;
        }
        public int getAccelState(out bool Thermopile_Accelerator_State)
        {
            ushort tempAccelState;
            int viStatus = isTLPMdriver ? PInvokeTLPM.getAccelState(_handle, out tempAccelState) : PInvokePM100D.getAccelState(_handlePM100D, out tempAccelState);
            Thermopile_Accelerator_State = Convert.ToBoolean(tempAccelState);
            TestForError(viStatus);
            return viStatus;
        }
        public int setAccelMode(bool Thermopile_Accelerator_Mode)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setAccelMode(_handle, Convert.ToUInt16(Thermopile_Accelerator_Mode)) : PInvokePM100D.setAccelMode(_handlePM100D, Convert.ToUInt16(Thermopile_Accelerator_Mode));
            TestForError(viStatus);
            return viStatus;
        }
        public int getAccelMode(out bool Thermopile_Accelerator_Mode)
        {
            ushort tempAccelMode;
            int viStatus = isTLPMdriver ? PInvokeTLPM.getAccelMode(_handle, out tempAccelMode) : PInvokePM100D.getAccelMode(_handlePM100D, out tempAccelMode);
            Thermopile_Accelerator_Mode = Convert.ToBoolean(tempAccelMode);
            TestForError(viStatus);
            return viStatus;
        }
        public int setAccelTau(double Thermopile_Accelerator_Tau)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setAccelTau(_handle, Thermopile_Accelerator_Tau) : PInvokePM100D.setAccelTau(_handlePM100D, Thermopile_Accelerator_Tau);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Attribute is passed through unchanged to choose which stored value is read back. This
        /// wrapper does not interpret it, and the other get methods that take an Attribute
        /// parameter do the same.
        /// </summary>
        public int getAccelTau(short Attribute, out double Thermopile_Accelerator_Tau)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getAccelTau(_handle, Attribute, out Thermopile_Accelerator_Tau) : PInvokePM100D.getAccelTau(_handlePM100D, Attribute, out Thermopile_Accelerator_Tau);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The sensor type code is passed through as a short; no mapping happens in managed code.
        /// </summary>
        public int setInputAdapterType(short Custom_Sensor_Type)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setInputAdapterType(_handle, Custom_Sensor_Type) : PInvokePM100D.setInputAdapterType(_handlePM100D, Custom_Sensor_Type);
            TestForError(viStatus);
            return viStatus;
        }
        public int getInputAdapterType(out short Custom_Sensor_Type)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getInputAdapterType(_handle, out Custom_Sensor_Type) : PInvokePM100D.getInputAdapterType(_handlePM100D, out Custom_Sensor_Type);
            TestForError(viStatus);
            return viStatus;
        }
        public int setAvgTime(double Average_Time)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setAvgTime(_handle, Average_Time) : PInvokePM100D.setAvgTime(_handlePM100D, Average_Time);
            TestForError(viStatus);
            return viStatus;
        }
        public int getAvgTime(short Attribute, out double Average_Time)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getAvgTime(_handle, Attribute, out Average_Time) : PInvokePM100D.getAvgTime(_handlePM100D, Attribute, out Average_Time);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The count is a short, so values above 32767 cannot be expressed through this wrapper.
        /// </summary>
        public int setAvgCnt(short Average_Count)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setAvgCnt(_handle, Average_Count) : PInvokePM100D.setAvgCnt(_handlePM100D, Average_Count);
            TestForError(viStatus);
            return viStatus;
        }
        public int getAvgCnt(out short Average_Count)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getAvgCnt(_handle, out Average_Count) : PInvokePM100D.getAvgCnt(_handlePM100D, out Average_Count);
            TestForError(viStatus);
            return viStatus;
        }
        public int setAttenuation(double Attenuation)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setAttenuation(_handle, Attenuation) : PInvokePM100D.setAttenuation(_handlePM100D, Attenuation);
            TestForError(viStatus);
            return viStatus;
        }
        public int getAttenuation(short Attribute, out double Attenuation)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getAttenuation(_handle, Attribute, out Attenuation) : PInvokePM100D.getAttenuation(_handlePM100D, Attribute, out Attenuation);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Starts the dark adjustment on the device. Its progress is read back through
        /// getDarkAdjustState, and cancelDarkAdjust stops it.
        /// </summary>
        public int startDarkAdjust()
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.startDarkAdjust(_handle) : PInvokePM100D.startDarkAdjust(_handlePM100D);
            TestForError(viStatus);
            return viStatus;
        }
        public int cancelDarkAdjust()
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.cancelDarkAdjust(_handle) : PInvokePM100D.cancelDarkAdjust(_handlePM100D);
            TestForError(viStatus);
            return viStatus;
        }
        public int getDarkAdjustState(out short State)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getDarkAdjustState(_handle, out State) : PInvokePM100D.getDarkAdjustState(_handlePM100D, out State);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// Reads the offset that dark adjustment produced, through the same routing as the other
        /// getters.
        /// </summary>
        public int getDarkOffset(out double Dark_Offset)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getDarkOffset(_handle, out Dark_Offset) : PInvokePM100D.getDarkOffset(_handlePM100D, out Dark_Offset);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The zero-position methods take an explicit channel and exist only on the TLPM route. On
        /// a PM100D session each one throws before any native call.
        /// </summary>
        public int startZeroPos(UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("startZeroPos is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.startZeroPos(_handle, Channel);
            TestForError(viStatus);
            return viStatus;
        }
        public int cancelZeroPos(UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("cancelZeroPos is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.cancelZeroPos(_handle, Channel);
            TestForError(viStatus);
            return viStatus;
        }
        public int setZeroPos(double Zero_X, double Zero_Y, UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("setZeroPos is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.setZeroPos(_handle, Zero_X, Zero_Y, Channel);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The X and Y zero coordinates are both filled by one native call for the given channel.
        /// </summary>
        public int getZeroPos(out double Zero_X, out double Zero_Y, UInt16 Channel)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getZeroPos is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getZeroPos(_handle, out Zero_X, out Zero_Y, Channel);
            TestForError(viStatus);
            return viStatus;
        }
        public int setBeamDia(double Beam_Diameter)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setBeamDia(_handle, Beam_Diameter) : PInvokePM100D.setBeamDia(_handlePM100D, Beam_Diameter);
            TestForError(viStatus);
            return viStatus;
        }
        public int getBeamDia(short Attribute, out double Beam_Diameter)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getBeamDia(_handle, Attribute, out Beam_Diameter) : PInvokePM100D.getBeamDia(_handlePM100D, Attribute, out Beam_Diameter);
            TestForError(viStatus);
            return viStatus;
        }
        public int setWavelength(double Wavelength)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setWavelength(_handle, Wavelength) : PInvokePM100D.setWavelength(_handlePM100D, Wavelength);
            TestForError(viStatus);
            return viStatus;
        }
        public int getWavelength(short Attribute, out double Wavelength)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getWavelength(_handle, Attribute, out Wavelength) : PInvokePM100D.getWavelength(_handlePM100D, Attribute, out Wavelength);
            TestForError(viStatus);
            return viStatus;
        }
        public int setPhotodiodeResponsivity(double Response)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setPhotodiodeResponsivity(_handle, Response) : PInvokePM100D.setPhotodiodeResponsivity(_handlePM100D, Response);
            TestForError(viStatus);
            return viStatus;
        }
        public int getPhotodiodeResponsivity(short Attribute, out double Responsivity)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getPhotodiodeResponsivity(_handle, Attribute, out Responsivity) : PInvokePM100D.getPhotodiodeResponsivity(_handlePM100D, Attribute, out Responsivity);
            TestForError(viStatus);
            return viStatus;
        }
        public int setThermopileResponsivity(double Response)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setThermopileResponsivity(_handle, Response) : PInvokePM100D.setThermopileResponsivity(_handlePM100D, Response);
            TestForError(viStatus);
            return viStatus;
        }
        public int getThermopileResponsivity(short Attribute, out double Responsivity)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getThermopileResponsivity(_handle, Attribute, out Responsivity) : PInvokePM100D.getThermopileResponsivity(_handlePM100D, Attribute, out Responsivity);
            TestForError(viStatus);
            return viStatus;
        }
        public int setPyrosensorResponsivity(double Response)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setPyrosensorResponsivity(_handle, Response) : PInvokePM100D.setPyrosensorResponsivity(_handlePM100D, Response);
            TestForError(viStatus);
            return viStatus;
        }
        public int getPyrosensorResponsivity(short Attribute, out double Responsivity)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getPyrosensorResponsivity(_handle, Attribute, out Responsivity) : PInvokePM100D.getPyrosensorResponsivity(_handlePM100D, Attribute, out Responsivity);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The mode is sent as 1 or 0. getCurrentAutorange reads it back as a ushort and converts
        /// it to bool.
        /// </summary>
        public int setCurrentAutoRange(bool Current_Autorange_Mode)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setCurrentAutoRange(_handle, Convert.ToUInt16(Current_Autorange_Mode)) : PInvokePM100D.setCurrentAutoRange(_handlePM100D, Convert.ToUInt16(Current_Autorange_Mode));
            TestForError(viStatus);
            return viStatus;
        }
        public int getCurrentAutorange(out bool Current_Autorange_Mode)
        {
            ushort tempAutoRange;
            int viStatus = isTLPMdriver ? PInvokeTLPM.getCurrentAutorange(_handle, out tempAutoRange) : PInvokePM100D.getCurrentAutorange(_handlePM100D, out tempAutoRange);
            Current_Autorange_Mode = Convert.ToBoolean(tempAutoRange);
            TestForError(viStatus);
            return viStatus;
        }
        public int setCurrentRange(double Current_to_Measure)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.setCurrentRange(_handle, Current_to_Measure) : PInvokePM100D.setCurrentRange(_handlePM100D, Current_to_Measure);
            TestForError(viStatus);
            return viStatus;
        }
        public int getCurrentRange(short Attribute, out double Current_Value)
        {
            int viStatus = isTLPMdriver ? PInvokeTLPM.getCurrentRange(_handle, Attribute, out Current_Value) : PInvokePM100D.getCurrentRange(_handlePM100D, Attribute, out Current_Value);
            TestForError(viStatus);
            return viStatus;
        }
        /// <summary>
        /// The caller owns and sizes Current_Values; the native call fills it and reports how many
        /// entries it used through Range_Count. This method is only available on the TLPM route.
        /// </summary>
        public int getCurrentRanges(double[] Current_Values, out ushort Range_Count)
        {
            if (!isTLPMdriver)
            {
                throw new System.Exception("getCurrentRanges is not supported by PM100D_64.dll");
            }
            int viStatus = PInvokeTLPM.getCurrentRanges(_handle, Current_Values, out Range_Count);
            TestForError(viStatus);
            return viStatus;
        }
    }

}
