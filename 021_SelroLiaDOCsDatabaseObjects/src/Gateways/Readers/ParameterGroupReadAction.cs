/*
 * Runs the child actions only when the column at the group's index is non-null, and returns true
 * either way, whatever the children return.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal class ParameterGroupReadAction : ReadActionGroup
	{
		public ParameterGroupReadAction(Int32 index, DynamicDataTable dataTable) : base(index, dataTable) { }

		protected override Boolean InternalRead(DbDataReader reader, Int32 row)
		{
			if (!reader.IsDBNull(_index))
			{
				base.InternalRead(reader, row);
			}

			return true;
		}
	}
}
