/*
 * Writes data either as a table name with a field-to-value map, or as a DynamicDataTable.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Common.Profiler
{
	public interface IDbLoggerImpl
	{
		void Write(string table, Dictionary<string, object> fieldValues);
		void Write(DynamicDataTable fieldValues);
	}
}
