/*
 * Base for instance read groups: takes the object-id column from column 0 of the master table,
 * adds an Int32 Id column to the instance table and adds the instance group's Id field to the
 * select query.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using Database;
	using Database.Select;

	internal abstract class InstancesReadActionGroupBase : ReadActionGroup
	{
		protected InstancesReadActionGroupBase(int index, DynamicDataTable masterTable, DynamicDataTable dataTable, ParameterGroup instanceGroup, SelectQueryBuilder query) : base(index, dataTable, 4)
		{
			ObjectIdColumn = (Int32DynamicDataColumn)masterTable.Columns[0];
			InstanceIdColumn = dataTable.AddInt32Column(RootReadAction.GetSystemFieldName(Common.SystemFields.Id));

			query.AddField(instanceGroup, Common.SystemFields.Id);
		}

		protected Int32DynamicDataColumn ObjectIdColumn { get; }

		protected Int32DynamicDataColumn InstanceIdColumn { get; }
	}
}
