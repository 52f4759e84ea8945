using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Selects every column of the query's table. A select builder without fields already emits
	/// "*", so the call keeps the field list empty and only checks that nothing was added before.
	/// </summary>
	internal static class SelectQueryBuilderAddAllFieldsExtension
	{
		public static SelectQueryBuilder AddAllFields(this SelectQueryBuilder query)
		{
			if (query.Fields != null && query.Fields.Count != 0)
				throw new System.InvalidOperationException("AddAllFields needs a select query without fields.");

			return query;
		}
	}
}
