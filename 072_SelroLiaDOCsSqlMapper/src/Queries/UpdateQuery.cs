/*
 * Base for a single-table UPDATE over value fields, with no alias and a description naming the
 * table.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries {
	public abstract class UpdateQuery : ValueFieldsDMLQuery {
		protected UpdateQuery(Database database, string tableName) : base(database, tableName, null) {
		}

		public sealed override string Description => "UPDATE " + TableName;
	}
}
