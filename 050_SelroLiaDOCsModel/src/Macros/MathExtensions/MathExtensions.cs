/*
 * Converts between degrees and radians, and gives M trigonometric functions that take or return
 * degrees instead of radians.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.MathExtensions
{
	public static class MathExtensions
	{
		public static double DegreesToRadians(this double degrees)
		{
			return degrees * (Math.PI / 180.0);
		}

		public static double DegreesToRadians(this int degrees)
		{
			return degrees * (Math.PI / 180.0);
		}

		public static double RadiansToDegrees(this double radians)
		{
			return radians * (180.0 / Math.PI);
		}
	}

	public static class M
	{
		public static double Sin(double degrees)
		{
			// For example, Sin(30) converts 30 to about 0.5236 radians and returns 0.5, up to
			// rounding.
			return Math.Sin(degrees.DegreesToRadians());
		}

		public static double Asin(double d)
		{
			return Math.Asin(d).RadiansToDegrees();
		}

		public static double Cos(double degrees)
		{
			return Math.Cos(degrees.DegreesToRadians());
		}

		public static double Acos(double d)
		{
			return Math.Acos(d).RadiansToDegrees();
		}

		public static double Tg(double degrees)
		{
			return Math.Tan(degrees.DegreesToRadians());
		}

		public static double Atg(double d)
		{
			return Math.Atan(d).RadiansToDegrees();
		}

		public static double Ctg(double degrees)
		{
			// Ctg(0) gives positive infinity, because Tg(0) is 0 and double division by zero does
			// not throw.
			return 1 / Tg(degrees);
		}

		public static double Actg(double d)
		{
			// Actg(1) is 45, and Actg(0) is 90 because 1/0 is infinity; negative inputs give
			// negative angles.
			return Math.Atan(1 / d).RadiansToDegrees();
		}
	}
}
