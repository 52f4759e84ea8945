/*
 * Creates one index, described by a caller-supplied IndexInfo, on a named table while setup runs.
 * The SystemTables constructor turns the enum into its string name and passes it to the string
 * constructor. The string constructor rejects a null or empty table name and a null IndexInfo
 * before anything reaches the database. The action is hidden, and its comment names the target
 * table.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddCustomIndexAction : SetupAction
	{
		private readonly string _tableName;
		private readonly IndexInfo _indexInfo;

		public AddCustomIndexAction(SystemTables table, IndexInfo indexInfo) :
			this(table.EnumToString(), indexInfo)
		{
		}

		public AddCustomIndexAction(string table, IndexInfo indexInfo)
		{
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));
			ArgumentsValidator.ThrowIfIndexInfoIsNull(indexInfo, nameof(indexInfo));

			_tableName = table;
			_indexInfo = indexInfo;
		}

		protected override void Run(DatabaseSession session)
		{
			CreateIndexQueryBuilder createIndexQuery =
				CreateIndexQueryBuilder
					.Create(_tableName, _indexInfo, Database);
			// Asks the builder to skip creation when an index of this definition already exists,
			// so the action can run against a database that has it.
			createIndexQuery.SkipCreateIfIndexExists = true;
			createIndexQuery.ExecuteNonQuery();
		}

		public override bool Visible =>
			false;

		public override string ActionComment =>
			string.Format(
				Strings.Texts.AddCustomIndexAction,
				_tableName);
	}
}
