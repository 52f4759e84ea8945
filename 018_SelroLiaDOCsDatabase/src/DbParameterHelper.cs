/*
 * Recognizes table-valued parameters, meaning `DbParameter`s whose value is a `DataTable` named
 * `xRefsIntArrayTable`. It also searches a parameter list for one whose table has identical
 * content, so a caller can reuse that existing parameter instead of declaring a new one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace SelroLia.DOCs.Database
{
	internal static class DbParameterHelper
	{
		/// <summary>
		/// Returns the first candidate with the same column count, row count, column types by
		/// position and cell values by `object.Equals`; column names are ignored. Rows 1,2 against
		/// 1,2 match, while 1,2 against 2,1 do not. The result is null when the list is null or
		/// `item` is not a table parameter.
		/// </summary>
		internal static DbParameter FindTableParameter(IEnumerable<DbParameter> parameters, DbParameter item)
		{
			if (parameters == null || !IsTableParameter(item))
			{
				return null;
			}

			DataTable table1 = (DataTable)item.Value;
			foreach (DbParameter p in parameters)
			{
				if (IsTableParameter(p))
				{
					DataTable table2 = (DataTable)p.Value;
					if (table1.Columns.Count == table2.Columns.Count && table1.Rows.Count == table2.Rows.Count)
					{
						bool isEqual = true;
						for (int columnIndex = 0; columnIndex < table2.Columns.Count; columnIndex++)
						{
							DataColumn col = table2.Columns[columnIndex];
							if (!table1.Columns[columnIndex].DataType.Equals(col.DataType))
							{
								isEqual = false;
								break;
							}
						}
						if (isEqual)
						{
							isEqual = true;
							for (int i = 0; i < table1.Rows.Count; i++)
							{
								if (!isEqual)
								{
									break;
								}
								for (int j = 0; j < table1.Columns.Count; j++)
								{
									object v2 = table2.Rows[i][j];
									object v1 = table1.Rows[i][j];
									isEqual = Equals(v2, v1);
									if (!isEqual)
									{
										break;
									}
								}
							}
							if (isEqual)
							{
								return p;
							}
						}
					}
				}
			}
			return null;
		}
		
		internal static bool IsTableParameter(DbParameter par)
		{
			if (par != null && IsxRefsIntArrayTable(par.Value))
			{
				return true;
			}
			return false;
		}

		internal static bool IsxRefsIntArrayTable(object value)
		{
			// The check uses the exact `DataTable` type and a case-sensitive comparison of the
			// table name.
			if (value != null && value.GetType() == typeof(DataTable) && ((DataTable) value).TableName == "xRefsIntArrayTable")
			{
				return true;
			}
			return false;
		}
	}
}
