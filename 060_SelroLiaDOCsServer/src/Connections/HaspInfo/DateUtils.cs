/*
 * Unpacks a 16-bit packed date: day in bits 11–15, month in bits 7–10, year in bits 0–6.
 */
using System;

namespace SelroLia.DOCs.Server.Connections.HaspInfo
{
	internal static class DateUtils
	{
		public static int ProtectGetDay(UInt16 Date)
		{
			return Date >> 11;
		}

		public static int ProtectGetMonth(UInt16 Date)
		{
			return (Date & 0x07FF) >> 7;
		}

		public static int ProtectGetYear(UInt16 Date)
		{
			return Date & 127;
		}
	}
}
