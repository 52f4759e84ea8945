using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal class SQLitePragmaForeignKeysOnQuery : RawQuery
    {
        #region Конструкторы

        public SQLitePragmaForeignKeysOnQuery(Database database) : base(database, "PRAGMA foreign_keys = ON", null) { }

		#endregion

		#region Свойства

		/// <summary>
		/// Gives the query a readable name instead of its SQL text.
		/// </summary>
		public override string Description => "PRAGMA ForeignKeys ON";

        #endregion
    }
}
