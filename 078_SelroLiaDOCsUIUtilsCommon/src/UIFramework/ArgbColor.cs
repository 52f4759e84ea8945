using System;
using System.Globalization;

namespace SelroLia.DOCs.UI.Utils.Common.UIFramework
{
	/// <summary>
	/// A colour as alpha, red, green and blue channels (0-255). Written as "#AARRGGBB" (ToString),
	/// read from "#RRGGBB" (opaque) or "#AARRGGBB" (ParseHexColor).
	/// </summary>
	public struct ArgbColor : IEquatable<ArgbColor>
	{
		public static readonly ArgbColor Black = new ArgbColor(255, 0, 0, 0);
		public static readonly ArgbColor White = new ArgbColor(255, 255, 255, 255);

		public ArgbColor(byte a, byte r, byte g, byte b)
		{
			A = a;
			R = r;
			G = g;
			B = b;
		}

		/// <summary>
		/// From a 32-bit ARGB value (alpha in the high byte), as System.Drawing.Color.ToArgb gives.
		/// </summary>
		public ArgbColor(int argb)
			: this((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb)
		{
		}

		public byte A { get; }

		public byte R { get; }

		public byte G { get; }

		public byte B { get; }

		public static ArgbColor ParseHexColor(string value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			var hex = value.Trim().TrimStart('#');
			if (hex.Length != 6 && hex.Length != 8)
				throw new FormatException($"'{value}' is not a colour (#RRGGBB or #AARRGGBB)");

			var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (hex.Length == 6)
				argb |= 0xFF000000;

			return new ArgbColor(unchecked((int)argb));
		}

		public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";

		public bool Equals(ArgbColor other) => A == other.A && R == other.R && G == other.G && B == other.B;

		public override bool Equals(object obj) => obj is ArgbColor other && Equals(other);

		public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
	}
}
