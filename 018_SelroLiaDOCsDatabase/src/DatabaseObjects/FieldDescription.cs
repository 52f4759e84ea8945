/*
 * Immutable pair of a column name and its mapped parameter type, as returned by the field-lookup
 * query.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.DatabaseObjects
{
	public sealed class FieldDescription
	{
		public FieldDescription(string fieldName, ParameterTypeId fieldType)
		{
			FieldName = fieldName;
			FieldType = fieldType;
		}

		public string FieldName { get; }
		public ParameterTypeId FieldType { get; }
	}
}
