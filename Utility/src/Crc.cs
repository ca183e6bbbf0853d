/*
 * Computes a 16-bit CRC that starts at 0xFFFF, shifts right one bit per round with the reflected
 * polynomial 0xA001 and applies no final XOR, which are the CRC-16/MODBUS parameters. Both
 * overloads run the same loop, and an empty input returns 0xFFFF.
 */
using System.Collections.Generic;

namespace Utility
{
	public class Crc
	{
		public static ushort Crc16(List<byte> buffer)
		{
			int length = buffer.Count;
			ushort crc = ushort.MaxValue;
			for (int i = 0; i < length; i++)
			{
				crc = (ushort)(crc ^ buffer[i]);
				for (int j = 0; j < 8; j++)
				{
					ushort lowBit = (ushort)(crc & 1);
					crc = (ushort)(crc >> 1);
					if (lowBit != 0)
					{
						crc = (ushort)(crc ^ 0xA001);
					}
				}
			}
			return crc;
		}

		public static ushort Crc16(byte[] buffer, int bufferLen)
		{
			int length = buffer.Length;
			// Only the first bufferLen bytes are used, capped at the array length.
			if (bufferLen < length)
			{
				length = bufferLen;
			}
			ushort crc = ushort.MaxValue;
			for (int i = 0; i < length; i++)
			{
				crc = (ushort)(crc ^ buffer[i]);
				for (int j = 0; j < 8; j++)
				{
					ushort lowBit = (ushort)(crc & 1);
					crc = (ushort)(crc >> 1);
					if (lowBit != 0)
					{
						crc = (ushort)(crc ^ 0xA001);
					}
				}
			}
			return crc;
		}
	}
}
