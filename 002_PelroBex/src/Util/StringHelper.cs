using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PelroBex.Util.Cache;

namespace PelroBex.Util
{
	/// <summary>
	/// String, hex and encoding helpers shared by the framework and the programs that use it.
	/// </summary>
	public class StringHelper
	{
		public static readonly Encoding UTF8 = new UTF8Encoding(false);
		public static readonly Encoding ISO88591 = Encoding.GetEncoding("ISO-8859-1");

		public static string NoNull(string value)
		{
			return value ?? "";
		}

		public static string NoNull(object value)
		{
			return value == null ? "" : value.ToString();
		}

		/// <summary>
		/// Two upper-case hex digits for each byte.
		/// </summary>
		public static string DecToHex(byte[] bytes)
		{
			StringBuilder builder = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				builder.Append(b.ToString("X2"));
			return builder.ToString();
		}

		/// <summary>
		/// Folds a hex string onto itself until it is at most length digits long: digit i beyond
		/// length is added (mod 16) to digit i % length.
		/// </summary>
		public static string RotateReduceHexString(string hex, int length)
		{
			if (hex.Length <= length)
				return hex;
			int[] digits = new int[length];
			for (int i = 0; i < hex.Length; i++)
				digits[i % length] = (digits[i % length] + Convert.ToInt32(hex.Substring(i, 1), 16)) % 16;
			StringBuilder builder = new StringBuilder(length);
			foreach (int digit in digits)
				builder.Append(digit.ToString("X"));
			return builder.ToString();
		}

		public static string ToString(long[] values)
		{
			return ToString(values, ",");
		}

		public static string ToString(long[] values, string separator)
		{
			return values == null ? "" : string.Join(separator, Array.ConvertAll(values, v => v.ToString(CultureInfo.InvariantCulture)));
		}

		public static string ToString(Cacheable[] values)
		{
			return ToString(values, ",");
		}

		public static string ToString(Cacheable[] values, string separator)
		{
			return values == null ? "" : string.Join(separator, Array.ConvertAll(values, v => v == null ? "null" : v.Id.ToString(CultureInfo.InvariantCulture)));
		}

		public static string ToString(string[] values)
		{
			return ToString(values, ",");
		}

		public static string ToString(string[] values, string separator)
		{
			return values == null ? "" : string.Join(separator, values);
		}

		/// <summary>
		/// Inverse of ToString(long[]): "1,2,3" gives { 1, 2, 3 }; an empty string gives none.
		/// </summary>
		public static long[] ToLong(string values)
		{
			List<long> result = new List<long>();
			foreach (string value in NoNull(values).Split(','))
				if (value.Trim().Length > 0)
					result.Add(long.Parse(value.Trim(), CultureInfo.InvariantCulture));
			return result.ToArray();
		}

		/// <summary>
		/// The text after the last '.', or null when the name has none.
		/// </summary>
		public static string ExtractExtensionFromFilename(char[] filename)
		{
			int dot = Array.LastIndexOf<char>(filename, '.');
			if (dot < 0)
				return null;
			return new string(filename, dot + 1, filename.Length - dot - 1);
		}

		public static int Count(string value, char c)
		{
			int count = 0;
			foreach (char v in NoNull(value))
				if (v == c)
					count++;
			return count;
		}

		public static string LowercaseFirstLetter(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			return char.ToLowerInvariant(value[0]) + value.Substring(1);
		}

		/// <summary>
		/// Index of the first place where needle stands in haystack, or -1.
		/// </summary>
		public static int ArrayIndexInArray<T>(IList<T> haystack, T[] needle)
		{
			EqualityComparer<T> comparer = EqualityComparer<T>.Default;
			for (int i = 0; i + needle.Length <= haystack.Count; i++)
			{
				int j = 0;
				while (j < needle.Length && comparer.Equals(haystack[i + j], needle[j]))
					j++;
				if (j == needle.Length)
					return i;
			}
			return -1;
		}

		public static string GetBase64String(string value)
		{
			return Convert.ToBase64String(UTF8.GetBytes(NoNull(value)));
		}

		/// <summary>
		/// Removes accents: "café" gives "cafe".
		/// </summary>
		public static string CleanDiacritics(string value)
		{
			StringBuilder builder = new StringBuilder();
			foreach (char c in NoNull(value).Normalize(NormalizationForm.FormD))
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					builder.Append(c);
			return builder.ToString().Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// Removes the opening and closing tags of the named element, keeping what they enclose.
		/// </summary>
		public static string StripTag(string xml, string tag)
		{
			string pattern = "<" + Regex.Escape(tag) + "(\\s[^>]*)?/>|</?" + Regex.Escape(tag) + "(\\s[^>]*)?>";
			return Regex.Replace(NoNull(xml), pattern, "");
		}
	}
}
