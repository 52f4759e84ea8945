/*
 * Adds SQL Server's database compatibility level and CLR version to the base system variables.
 */
using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database
{
	public sealed class SqlSystemVariables : SystemVariables
	{
		public int DatabaseCompatibilityLevel { get; set; }
		public Version ClrVersion { get; set; }
	}
}
