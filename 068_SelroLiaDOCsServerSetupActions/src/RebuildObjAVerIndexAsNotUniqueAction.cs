/*
 * Rebuilds the indexes of the ObjAVer table as non-unique. It runs the SQL text stored for the
 * current database under the key RebuildObjAVerIndexesAsNotUnique, with the default validator
 * mode.
 */
using System.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Перестроение индексов таблицы ObjAVer как неуникальных
	/// </summary>
	internal class RebuildObjAVerIndexAsNotUniqueAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			string query = RepositoryQueries.GetQuery(Database, "RebuildObjAVerIndexesAsNotUnique", default(SqlValidatorMode));

			new RawQuery(Database, query).ExecuteNonQuery(false, IsolationLevel.Unspecified);
		}

		public override bool Visible => false;
	}
}
