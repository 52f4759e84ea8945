/*
 * Wraps a named string value as a query field whose SQL text comes from
 * ParameterProcessing.ConstructString, given the database and context.
 */
namespace SelroLia.DOCs.SqlMapper.Queries
{
	using Databases;
	using Parameters;

	internal sealed class StringValueField : ValueField
	{
		public StringValueField(string name, string value) : base(name)
		{
			Value = value;
		}

		public string Value { get; }

		internal override string GetEscapedString(Database database, SqlContext context)
		{
			return ParameterProcessing.ConstructString(database, context, Value);
		}
	}
}
