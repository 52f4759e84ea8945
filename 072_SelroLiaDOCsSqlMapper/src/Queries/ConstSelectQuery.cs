/*
 * Base for selecting constant rows named by the given table name, usable in a union; it passes no
 * alias and throws InvalidOperationException once the base empty-rows handling has run.
 */
using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;

namespace SelroLia.DOCs.SqlMapper.Queries {
	public abstract class ConstSelectQuery : MultiValueFieldsDMLQuery, ISupportUnionQuery {
		protected ConstSelectQuery(Database database, string tableName) : base(database, tableName, null) {
		}

		public sealed override string Description => "SELECT FROM VALUES AS " + TableName;

		protected override void OnEmptyRows() {
			base.OnEmptyRows();

			throw new InvalidOperationException("Empty rows");
		}
	}
}
