/*
 * Converts numbers to and from byte lists with the most significant byte first, and between
 * floats, text and hex strings using culture-fixed formatting with a dot decimal separator. The
 * methods share no state and each stands alone. The float byte methods reverse BitConverter's
 * host-order bytes, so they give big-endian order only on little-endian hosts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Utility
{
	public static class Conversions
	{
		/// <summary>
		/// Most significant byte first: 0x1234 gives [0x12, 0x34], which BytesToUshort turns back
		/// into 0x1234.
		/// </summary>
		public static List<byte> UshortToBytes(this ushort u16)
		{
			return new List<byte>
			{
				(byte)(u16 >> 8 & 255),
				(byte)(u16 & 255)
			};
		}

		public static List<byte> UintToBytes(uint u32)
		{
			return new List<byte>
			{
				(byte)(u32 >> 24 & 255),
				(byte)(u32 >> 16 & 255),
				(byte)(u32 >> 8 & 255),
				(byte)(u32 & 255)
			};
		}

		public static List<byte> IntToBytes(int i32)
		{
			// The cast keeps the two's-complement bits, so -1 becomes FF FF FF FF.
			return UintToBytes((uint)i32);
		}

		public static List<byte> FloatToBytes(this float f32)
		{
			byte[] array = BitConverter.GetBytes(f32);
			Array.Reverse(array);
			return array.ToList();
		}


		public static ushort BytesToUshort(byte b1, byte b2)
		{
			return (ushort)(b1 << 8 | b2);
		}

		public static uint BytesToUint(byte b1, byte b2, byte b3, byte b4)
		{
			return (uint)((b1 << 24) | (b2 << 16) | (b3 << 8) | b4);
		}

		public static float BytesToFloat(byte b1, byte b2, byte b3, byte b4)
		{
			return BytesToFloat(new byte[] { b1, b2, b3, b4 });
		}

		public static float BytesToFloat(byte[] b32)
		{
			Array.Reverse(b32);
			return BitConverter.ToSingle(b32);
		}

		/// <summary>
		/// Expects four bytes, most significant first, as FloatToBytes produces.
		/// </summary>
		public static float BytesToFloat(List<byte> list)
		{
			byte[] array = list.ToArray();
			Array.Reverse(array);
			return BitConverter.ToSingle(array);
		}

		public static string ByteArrayToHexString(byte[] ba)
		{
			StringBuilder stringBuilder = new StringBuilder(1 + ba.Length * 3);
			foreach (byte b in ba)
			{
				// Each byte is followed by a space, and the trailing one is dropped once any byte
				// was written, so {0x0A, 0xFF} gives "0A FF" and an empty array gives "".
				stringBuilder.AppendFormat("{0:X2} ", b);
			}
			if (stringBuilder.Length > 2)
			{
				stringBuilder.Remove(stringBuilder.Length - 1, 1);
			}
			return stringBuilder.ToString();
		}

		public static bool TryParseStrToFloat(string str, out float f32)
		{
			IFormatProvider provider = new CultureInfo("en-US", false).NumberFormat;
			// Commas become dots, so "1,5" parses as 1.5; thousands separators, exponents and
			// surrounding whitespace are rejected.
			return float.TryParse(str.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, provider, out f32);
		}

		public static bool TryParseStrToUshort(string str, out ushort u16)
		{
			IFormatProvider provider = new CultureInfo("en-US", false).NumberFormat;
			return ushort.TryParse(str, NumberStyles.Integer, provider, out u16);
		}

		public static string FloatToStr(float f32, string format)
		{
			NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
			// Forces a dot separator whatever the current culture is.
			numberFormatInfo.NumberDecimalSeparator = ".";
			return f32.ToString(format, numberFormatInfo);
		}


		public static string ByteArrayToString(byte[] ba, int size)
		{
			StringBuilder stringBuilder = new StringBuilder(size + 1);
			// Clamps size to the array length; each byte becomes the char with the same code, from
			// 0 to 255.
			if (size > ba.Length)
			{
				size = ba.Length;
			}
			for (int i = 0; i < size; i++)
			{
				stringBuilder.Append((char)ba[i]);
			}
			return stringBuilder.ToString();
		}


		public static bool CompareFloats(this float a, float b)
		{
			// Equal within an absolute tolerance of 0.0001.
			return Math.Abs(a - b) <= 1E-4f;
		}

		public static uint ContinuousValueToDiscreteValue(float continuousValue, float step)
		{
			float steps = continuousValue / step;
			float remainder = continuousValue % step;
			// Traced with step 1: 0.7 gives 0, 2.2 gives 1 and 2.7 gives 2.
			if (steps < 1f)
			{
				return 0u;
			}
			if (remainder < step / 2f)
			{
				return (uint)(steps - 1f);
			}
			return (uint)steps;
		}
	}
}
