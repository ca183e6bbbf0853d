/*
 * Checks Utility.Crc.Crc16 against a known frame, through both its list and its array-with-length
 * overloads.
 */
using System.Text;
using Xunit;

namespace Tests.Utility;

public class CrcTests
{
    [Fact]
    public void Crc16_OfKnownFrame_IsModbusCheckValue()
    {
        var frame = Encoding.ASCII.GetBytes("123456789");

        // 0x4B37 is the standard CRC-16/MODBUS check value of "123456789".
        Assert.Equal(0x4B37, global::Utility.Crc.Crc16(frame.ToList()));
        // Only the first bufferLen bytes count.
        Assert.Equal(0x4B37, global::Utility.Crc.Crc16(frame.Concat(new byte[] { 1, 2 }).ToArray(), frame.Length));
    }
}
