using System.Collections.Generic;

namespace Utility
{
	public class Crc
	{
		/// <summary>
		/// CRC-16 with start value 0xFFFF and reflected polynomial 0xA001, processed LSB first; an
		/// empty list returns 0xFFFF.
		/// </summary>
		public static ushort Crc16(List<byte> buffer)
		{
			int num = buffer.Count;
			ushort num2 = ushort.MaxValue;
			for (int i = 0; i < num; i++)
			{
				num2 = (ushort)(num2 ^ buffer[i]);
				for (int j = 0; j < 8; j++)
				{
					ushort num3 = (ushort)(num2 & 1);
					num2 = (ushort)(num2 >> 1);
					if (num3 != 0)
					{
						num2 = (ushort)(num2 ^ 0xA001);
					}
				}
			}
			return num2;
		}

		public static ushort Crc16(byte[] buffer, int bufferLen)
		{
			int num = buffer.Length;
			// Only the first bufferLen bytes count, capped at the array length.
			if (bufferLen < num)
			{
				num = bufferLen;
			}
			ushort num2 = ushort.MaxValue;
			for (int i = 0; i < num; i++)
			{
				num2 = (ushort)(num2 ^ buffer[i]);
				for (int j = 0; j < 8; j++)
				{
					ushort num3 = (ushort)(num2 & 1);
					num2 = (ushort)(num2 >> 1);
					if (num3 != 0)
					{
						num2 = (ushort)(num2 ^ 0xA001);
					}
				}
			}
			return num2;
		}
	}
}
