/*
 * Composite read action: holds a table and child actions and runs the children in order against
 * the same row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class ReadActionGroup : ReadAction
	{
		public readonly DynamicDataTable Table;
		public readonly List<ReadAction> Actions;

		public ReadActionGroup(Int32 index, DynamicDataTable dataTable, Int32 capacity = 4) : base(index)
		{
			Table = dataTable;
			Actions = new List<ReadAction>(capacity);
		}

		protected override Boolean InternalRead(DbDataReader reader, Int32 row)
		{
			foreach (ReadAction reader1 in Actions)
			{
				// Stops at the first child that returns false, so the row may be only partly
				// filled.
				if (!reader1.Read(reader, row))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The new field action runs on every later read of this group.
		/// </summary>
		public FieldReadAction Create(ParameterInfo parameter, Int32 index, DynamicDataTable dataTable)
		{
			FieldReadAction reader = FieldReadAction.Create(parameter, index, dataTable);
			Actions.Add(reader);

			return reader;
		}
	}
}
