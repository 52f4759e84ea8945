using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Text;

namespace SqlServerObfuscators.Helpers
{
	/// <summary>
	/// The masking rules of the obfuscator (the functions its SQL Server assembly offers, used by
	/// the client for the other servers): a masked value never equals the value it replaces where
	/// another value of its kind exists; a value of a unique column gets a value no other value of
	/// that kind got before (within the process), so the column stays unique.
	/// </summary>
	public static class Randomizers
	{
		private const string LatinLower = "abcdefghijklmnopqrstuvwxyz";
		private const string CyrillicLower = "абвгдеёжзийклмнопрстуфхцчшщъыьэюя";
		private const string Digits = "0123456789";

		private static readonly object _sync = new object();
		private static readonly Random _random = new Random();
		private static readonly Dictionary<Type, HashSet<object>> _uniqueValues = new Dictionary<Type, HashSet<object>>();

		/// <summary>
		/// A number with as many digits as the value and the same sign (0 gives 1..9).
		/// </summary>
		public static SqlInt32 RandomInt(SqlInt32 value, SqlBoolean isUnique)
		{
			if (value.IsNull)
				return SqlInt32.Null;

			long raw = value.Value;
			return (int)Masked(raw, isUnique.IsTrue, () => Clamp(SameDigitsNumber(raw), int.MinValue, int.MaxValue));
		}

		public static SqlInt64 RandomLong(SqlInt64 value, SqlBoolean isUnique)
		{
			if (value.IsNull)
				return SqlInt64.Null;

			long raw = value.Value;
			return Masked(raw, isUnique.IsTrue, () => SameDigitsNumber(raw));
		}

		/// <summary>
		/// A number of the same sign and order of magnitude (between half and twice the value).
		/// </summary>
		public static SqlSingle RandomFloat(SqlSingle value, SqlBoolean isUnique)
		{
			if (value.IsNull)
				return SqlSingle.Null;

			float raw = value.Value;
			return Masked(raw, isUnique.IsTrue, () => (float)SameMagnitude(raw));
		}

		public static SqlDouble RandomDouble(SqlDouble value, SqlBoolean isUnique)
		{
			if (value.IsNull)
				return SqlDouble.Null;

			double raw = value.Value;
			return Masked(raw, isUnique.IsTrue, () => SameMagnitude(raw));
		}

		/// <summary>
		/// As RandomDouble, with the value's number of decimal places.
		/// </summary>
		public static SqlDecimal RandomDecimal(SqlDecimal value, SqlBoolean isUnique)
		{
			if (value.IsNull)
				return SqlDecimal.Null;

			decimal raw = value.Value;
			int scale = (decimal.GetBits(raw)[3] >> 16) & 0xFF;
			return Masked(raw, isUnique.IsTrue, () => Math.Round((decimal)SameMagnitude((double)raw), scale));
		}

		/// <summary>
		/// A moment within a year of the value, inside the range SQL Server's datetime keeps.
		/// </summary>
		public static SqlDateTime RandomDateTime(SqlDateTime value)
		{
			if (value.IsNull)
				return SqlDateTime.Null;

			DateTime raw = value.Value;
			return Masked(raw, false, () =>
			{
				double days = Next(-365 * 24 * 60, 365 * 24 * 60) / (24d * 60);
				DateTime moved = raw.AddDays(Math.Max(Math.Min(days, (SqlDateTime.MaxValue.Value - raw).TotalDays), (SqlDateTime.MinValue.Value - raw).TotalDays));
				return new DateTime(moved.Year, moved.Month, moved.Day, moved.Hour, moved.Minute, moved.Second, moved.Kind);
			});
		}

		/// <summary>
		/// The text with every letter replaced by a random letter of its alphabet (Latin or Cyrillic)
		/// and case, and every digit by a random digit; other characters (spaces, punctuation) stay,
		/// so the text keeps its shape. Cut to maxLength when that is positive. Null stays null.
		/// </summary>
		public static string ObfuscateString(string value, bool isUnique, int maxLength)
		{
			if (value == null)
				return null;

			if (maxLength > 0 && value.Length > maxLength)
				value = value.Substring(0, maxLength);

			string raw = value;
			string masked = Masked(raw, isUnique, () => ReplaceCharacters(raw), maskable: HasMaskableCharacters(raw));

			// A unique text that ran out of other random texts gets a number at its end.
			if (isUnique && masked == null)
			{
				lock (_sync)
				{
					HashSet<object> used = UsedValues(typeof(string));
					for (long number = 1; ; number++)
					{
						string suffix = number.ToString();
						string candidate = ReplaceCharacters(raw);
						candidate = (maxLength > 0 && candidate.Length + suffix.Length > maxLength
							? candidate.Substring(0, Math.Max(0, maxLength - suffix.Length))
							: candidate) + suffix;
						if (candidate != raw && used.Add(candidate))
							return candidate;
					}
				}
			}

			return masked;
		}

		/// <summary>
		/// A random Latin letter.
		/// </summary>
		public static char RandomChar()
		{
			return LatinLower[Next(0, LatinLower.Length)];
		}

		/// <summary>
		/// A new value from generate that differs from the raw one (when the value can change at
		/// all) and, for a unique value, from every value given before; null (default) when no such
		/// value turned up in a fair number of tries.
		/// </summary>
		private static T Masked<T>(T raw, bool isUnique, Func<T> generate, bool maskable = true)
		{
			const int tries = 100;
			lock (_sync)
			{
				HashSet<object> used = isUnique ? UsedValues(typeof(T)) : null;
				for (int i = 0; i < tries; i++)
				{
					T candidate = generate();
					if (maskable && EqualityComparer<T>.Default.Equals(candidate, raw))
						continue;
					if (used != null && !used.Add(candidate))
						continue;
					return candidate;
				}

				return isUnique ? default : generate();
			}
		}

		private static HashSet<object> UsedValues(Type type)
		{
			if (!_uniqueValues.TryGetValue(type, out HashSet<object> used))
			{
				used = new HashSet<object>();
				_uniqueValues[type] = used;
			}

			return used;
		}

		private static long SameDigitsNumber(long value)
		{
			if (value == long.MinValue)
				value++;

			int digits = Math.Abs(value).ToString().Length;
			long min = digits == 1 ? 1 : (long)Math.Pow(10, digits - 1);
			long max = digits >= 19 ? long.MaxValue : (long)Math.Pow(10, digits) - 1;
			long number = min + (long)(NextDouble() * (max - min));
			return value < 0 ? -number : number;
		}

		private static double SameMagnitude(double value)
		{
			if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
				return NextDouble();

			return value * (0.5 + NextDouble() * 1.5);
		}

		private static long Clamp(long value, long min, long max) => Math.Max(min, Math.Min(max, value));

		private static bool HasMaskableCharacters(string value)
		{
			foreach (char character in value)
			{
				if (char.IsLetterOrDigit(character))
					return true;
			}

			return false;
		}

		private static string ReplaceCharacters(string value)
		{
			var builder = new StringBuilder(value.Length);
			foreach (char character in value)
			{
				char lower = char.ToLowerInvariant(character);
				string alphabet = char.IsDigit(character) ? Digits
					: CyrillicLower.IndexOf(lower) >= 0 ? CyrillicLower
					: char.IsLetter(character) ? LatinLower
					: null;

				if (alphabet == null)
				{
					builder.Append(character);
					continue;
				}

				char replacement = alphabet[Next(0, alphabet.Length)];
				builder.Append(char.IsUpper(character) ? char.ToUpperInvariant(replacement) : replacement);
			}

			return builder.ToString();
		}

		private static int Next(int minValue, int maxValue)
		{
			lock (_random)
				return _random.Next(minValue, maxValue);
		}

		private static double NextDouble()
		{
			lock (_random)
				return _random.NextDouble();
		}
	}
}
