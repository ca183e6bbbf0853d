/*
 * Wraps a Thorlabs TLPM power meter. Connect finds the first resource, opens it, and fixes the
 * range and unit. ReadPower and SetWaveLength connect on demand whenever _tlpm is null. If they
 * throw, they dispose the device, so the next call reconnects from scratch. _tlpm doubles as the
 * connection flag (null means disconnected), and _serialNumber is filled during the resource
 * search.
 */
namespace Robotic.Optical.PowerMeter;

using System;
using System.Text;
using System.Diagnostics;
using Thorlabs.TLPM_64.Interop;
using System.Runtime.InteropServices;

public class PowerMeter : IPowerMeter, IDisposable
{

    /// <summary>
    /// Non-null exactly while a session is open; Dispose resets it, and every public method checks
    /// it through IsConnected.
    /// </summary>
    private TLPM _tlpm = null;
    private string _serialNumber = "";

    public bool IsConnected()
    {
        return _tlpm != null;
    }

    private string SearchPowerMeter()
    {
        // A default HandleRef carries IntPtr.Zero, so this TLPM is a temporary instance used only
        // to enumerate resources; the using block disposes it before Connect opens the real
        // session.
        HandleRef h = new HandleRef();
        using (TLPM device = new TLPM(h.Handle))
        {
            uint count = 0;
            string sRsrcName = "";
            try
            {
                // findRsrc reports in count how many power meters are attached.
                device.findRsrc(out count);
                StringBuilder sInstrumentSN = new StringBuilder(256);

                // The serial of resource 0 is stored here, during the search, and GetSerialNumber
                // later hands it out only once _tlpm is set.
                device.getRsrcInfo(0, null, sInstrumentSN, null, out bool bResourceInUse);
                _serialNumber = sInstrumentSN.ToString();

                // Only index 0 is used, so with several meters attached the first one enumerated
                // wins.
                if (count > 0)
                {
                    StringBuilder buffer1 = new StringBuilder(1024);
                    device.getRsrcName(0, buffer1);
                    sRsrcName = buffer1.ToString();
                }

            }
            catch (Exception ex)
            {
                throw new CommonException.ManagedException(CommonException.Data.ErrorCodes.PowerMeterError, $"Power Meter error: {ex.Message}");
            }

            // The count check sits outside the try, so this message is not caught and wrapped a
            // second time by the catch above.
            if (count == 0)
            {
                throw new CommonException.ManagedException(CommonException.Data.ErrorCodes.PowerMeterError, $"Power Meter error: {"No power meter device could be found."}");
            }

            return sRsrcName;

        }
    }

    /// <summary>
    /// Calling Connect again while connected does nothing.
    /// </summary>
    public void Connect()
    {
        if (IsConnected())
        {
            return;
        }

        try
        {

            var search = SearchPowerMeter();
            _tlpm = new TLPM(search, true, true);

            // Auto-range is switched off before a fixed range is applied; any nonzero status
            // throws and is handled by the catch below.
            int tlpmError = _tlpm.setPowerAutoRange(false);
            if (tlpmError != 0)
            {
                throw new Exception($"Connect setPowerAutoRange error:{tlpmError}");
            }

            tlpmError = _tlpm.setPowerRange(0.2);
            if (tlpmError != 0)
            {
                throw new Exception($"Connect setPowerRange error:{tlpmError}");
            }

            tlpmError = _tlpm.setPowerUnit(0);
            if (tlpmError != 0)
            {
                throw new Exception($"Connect setPowerUnit error:{tlpmError}");
            }
        }
        catch
        {
            // A half-configured session is torn down so IsConnected stays false. The bare throw
            // rethrows the original exception unchanged, so Connect's own errors are plain
            // Exceptions, not ManagedExceptions.
            if (_tlpm != null)
            {
                Dispose();
            }

            throw;
        }
    }

    public void Disconnect()
    {
        Dispose();
    }

    /// <summary>
    /// Appends to the caller's builder rather than replacing its content; when disconnected it
    /// returns false and leaves the builder untouched.
    /// </summary>
    public bool GetSerialNumber(StringBuilder serialNumber)
    {
        if (IsConnected())
        {
            serialNumber.Append(_serialNumber);
            return true;
        }

        return false;
    }

    public double ReadPower()
    {
        if (!IsConnected())
        {
            Connect();
        }

        // Connect runs outside this try, so its exceptions propagate as thrown; only measurement
        // errors get the dispose-and-wrap handling below.
        try
        {

            Trace.TraceInformation($"ReadPower Start ReadPower()");
            double measuredPower;
            int tlpmError = _tlpm.measPower(out measuredPower);
            Trace.TraceInformation($"ReadPower End ReadPower()");

            if (tlpmError != 0)
            {
                throw new Exception($"ReadPower measPower error:{tlpmError}");
            }

            // Conversion watt -> milliwatt
            measuredPower = measuredPower * 1000.0;

            // Round result
            measuredPower = Math.Round(measuredPower, 1);

            // Example: a reading of 0.01234 W becomes 12.34 mW, then Math.Round to one decimal
            // gives 12.3.
            return measuredPower;
        }
        catch (Exception ex)
        {
            Dispose();
            throw new CommonException.ManagedException(CommonException.Data.ErrorCodes.PowerMeterError, $"Power Meter error: {ex.Message}");
        }
    }

    public void SetWaveLength(double waveLength)
    {
        if (!IsConnected())
        {
            Connect();
        }

        try
        {
            // Only a thrown exception reaches the catch; the returned status of setWavelength is
            // not inspected.
            _tlpm.setWavelength(waveLength);
        }
        catch (Exception ex)
        {
            Dispose();
            throw new CommonException.ManagedException(CommonException.Data.ErrorCodes.PowerMeterError, $"Power Meter error: {ex.Message}");
        }
    }

    /// <summary>
    /// Safe to call repeatedly: a second call finds _tlpm null and does nothing; Disconnect is the
    /// same operation.
    /// </summary>
    public void Dispose()
    {
        if (_tlpm != null)
        {
            _tlpm.Dispose();
            _tlpm = null;
        }
    }

}
