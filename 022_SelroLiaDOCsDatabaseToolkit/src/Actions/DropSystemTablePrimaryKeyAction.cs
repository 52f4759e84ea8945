/*
 * Drops the primary key of a system table. The key's definition comes from the same
 * "Setup.Tables.{name}.tbl" resource used to create the table.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class DropSystemTablePrimaryKeyAction : SetupAction
	{
		#region Fields

		private string _table;

		#endregion

		#region Constructors

		public DropSystemTablePrimaryKeyAction(SystemTable table) : this(table.EnumToString())
		{
		}

		public DropSystemTablePrimaryKeyAction(string table)
		{
			_table = table;
		}

		#endregion

		#region Methods

		protected override void Run(DatabaseSession session)
		{
			TableInfo table = TableInfo.Deserialize(Repository.GetFile(Database.DatabaseServer, Resource + ".tbl"));
			// Unlike table creation, a missing table here is an error, and it is checked only when
			// CheckTableExistance is set. Without the check, the drop is attempted regardless.
			if (CheckTableExistance && !TableExistsQuery.TableExists(table.Name, Database, RDBMSItemType.IsTable))
				throw new System.Exception(string.Format(Properties.Resources.SystemTableNotFound, table.Name));

			// The key name comes from the repository definition rather than the live database, so
			// it must match what the table was created with.
			DeletePrimaryKeyQueryBuilder query = new DeletePrimaryKeyQueryBuilder(_table, table.PrimaryKey, Database);
			query.ExecuteNonQuery(false);
		}

		#endregion

		#region Properties

		public bool CheckTableExistance { get; set; }

		public string Resource
		{
			get { return string.Format("Setup.Tables.{0}", _table); }
		}

		public override bool Visible
		{
			get { return false; }
		}

		#endregion
	}
}
