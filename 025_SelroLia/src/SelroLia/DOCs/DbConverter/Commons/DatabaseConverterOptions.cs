/*
 * Bit flags choosing which conversion steps run. The values combine with bitwise OR, and Empty
 * selects none of them.
 */
using System;

namespace SelroLia.DOCs.DbConverter.Commons
{
	[Flags]
	public enum DatabaseConverterOptions
	{
		Empty = 0x0000,
		ConvertTables = 0x0001,
		CreateStoredProcs = 0x0002,
		PerformMaintenanceActions = 0x0008,
		CreateObligatoryLogic = 0x0010,
		ResetSequences = 0x0020,
		UseBulkCopy = 0x0200,
	}
}
