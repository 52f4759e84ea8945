/*
 * Starts each query row. It reads the object id from column 0, adds a master table row for it and
 * runs the child actions on that row, rejecting the row if any of them fails. The public
 * constructors also register the field they read with the query builder.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class RootReadAction : ReadActionGroup
	{
		public const int ObjectIdIndex = 0;

		public RootReadAction(DynamicDataTable dataTable, ParameterGroup ownerGroup, SelectQueryBuilder query) : this(dataTable)
		{
			// Hierarchy table groups ask the query for nested children fields along with the id.
			var hasNestedChildrenFields = ownerGroup.GroupType == ParameterGroupType.HierarchyTable;

			query.AddField(ownerGroup, SystemFields.Id, hasNestedChildrenFields);
		}

		public RootReadAction(DynamicDataTable dataTable, String fieldName, SelectQueryBuilder query) : this(dataTable)
		{
			query.AddField(fieldName);
		}

		private RootReadAction(DynamicDataTable dataTable) : base(ObjectIdIndex, dataTable)
		{
			_idColumn = dataTable.AddInt32Column(GetSystemFieldName(SystemFields.Id));
		}

		internal static string GetSystemFieldName(SystemFields field)
		{
			// The column name is the negated enum value as text, so a value of 1 gives "-1".
			return (-Convert.ToInt32(field)).ToString();
		}

		public Boolean Read(DbDataReader reader)
		{
			try
			{
				if (reader.IsDBNull(_index))
				{
					// A null id returns false without adding a row.
					return false;
				}

				var row = Table.AddRow();

				_idColumn.SetValue(row, reader.GetInt32(_index));

				if (!Read(reader, row))
				{
					Table.RejectRow(row);
				}

				return true;
			}
			catch (Exception e)
			{
				// The error is logged and rethrown with its original stack.
				LogColumnReadError(e);
				throw;
			}
		}

		protected override string BuildColumnReadErrorString()
		{
			return $"{_idColumn.Name} ({_index})";
		}

		private readonly Int32DynamicDataColumn _idColumn;
	}
}
