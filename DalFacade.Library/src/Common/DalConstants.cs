/*
 * Converts values to and from the strings stored in the database. Dates use the "O" round-trip
 * pattern, and chamber scanning flags are flattened to "key:value," pairs. Each writer has a
 * matching reader: ToDBDateTime pairs with FromDBDateTime, and ConvertDictionaryToString pairs
 * with ConvertStringToDictionary when the values are ChipFlags names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DalFacade.Library.Common
{
	public static class DalConstants
	{
		/// <summary>
		/// Formats local time, not UTC, and gives a fresh value on every read.
		/// </summary>
		public static string CurrentDateTime => DateTime.Now.ToString(UniversalSortableDateLongTimePattern);

		public static DateTime? FromDBDateTime(this string dalDateTime)
		{
			if (!String.IsNullOrEmpty(dalDateTime))
			{
				return DateTime.Parse(dalDateTime);
			}
			// A null or empty column gives null instead of a DateTime.Parse exception.
			return null;            
		}

		public static string? ToDBDateTime(this DateTime? dateTime)
		{
			if (dateTime.HasValue)
				return ToDBDateTime(dateTime.Value);
            return null;
        }

		public static string ToDBDateTime(this DateTime dateTime)
		{
			return dateTime.ToString(UniversalSortableDateLongTimePattern);
		}

		public static string ConvertDictionaryToString<K, V>(this IDictionary<K, V> dict)
		{
			if (dict == null)
				return null;

			StringBuilder sb = new StringBuilder();
			foreach (var kvp in dict)
			{
				// Every pair ends with the delimiter, so {k1:v1, k2:v2} becomes "k1:v1,k2:v2,"
				// with a trailing comma.
				sb.Append(string.Format("{0}" + DelimiterElementInDatabase + "{1}" + DelimiterStringInDatabase, kvp.Key, kvp.Value));
			}

			return sb.ToString();
		}

		public static Dictionary<string, CommonDataEnumTypes.ChipFlags>? ConvertStringToDictionary(this string text)
		{
			if (text == null)
			{
				return null;
			}

			// RemoveEmptyEntries drops the empty piece after the trailing comma. split[1] must be
			// a ChipFlags name, and duplicate keys make ToDictionary throw.
			return text.Split(new string[] { DelimiterStringInDatabase }, StringSplitOptions.RemoveEmptyEntries).Select(part => part.Split(DelimiterElementInDatabase)).ToDictionary(split => split[0], split => (CommonDataEnumTypes.ChipFlags)Enum.Parse(typeof(CommonDataEnumTypes.ChipFlags), split[1]));
		}

		/// <summary>
		/// "O" keeps fractional seconds and the time kind, so DateTime.Parse reads the stored value
		/// back.
		/// </summary>
		private static string UniversalSortableDateLongTimePattern = "O";
		private static string DelimiterStringInDatabase = ",";
		private static string DelimiterElementInDatabase = ":";
	}
}
