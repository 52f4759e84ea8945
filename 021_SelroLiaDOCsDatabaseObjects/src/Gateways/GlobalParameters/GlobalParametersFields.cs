/*
 * Holds fixed Guid keys for the name field and the string, int, real, boolean and date-time value
 * fields of global parameters; as static readonly fields, each Guid is built once and shared.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.GlobalParameters
{
	internal static class GlobalParametersFields
	{
		public static readonly Guid Name = new Guid("13B49885-87C9-412E-BBC3-E5E76D4F9F25");
		public static readonly Guid StringValue = new Guid("DFDA4A37-D12A-4D18-B2C6-359207F407D0");
		public static readonly Guid IntValue = new Guid("C47B4BE2-0938-4811-A0A0-CC16D3990CB9");
		public static readonly Guid RealValue = new Guid("53063BD5-0D45-4357-8DE5-1C031B491498");
		public static readonly Guid BooleanValue = new Guid("30114FDB-964F-439F-BAD2-893EF406BF38");
		public static readonly Guid DateTimeValue = new Guid("745FA011-9F02-47AF-9394-BBE9400829B5");
	}
}
