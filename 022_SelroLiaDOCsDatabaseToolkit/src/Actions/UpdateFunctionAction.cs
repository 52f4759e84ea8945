/*
 * Builds a function script through the base action and, on SQL Server when an object with the
 * function's name already exists in dbo, turns CREATE FUNCTION into ALTER FUNCTION so the existing
 * function is replaced.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateFunctionAction<TFunctionEnum> : CreateDatabaseObjectAction<TFunctionEnum>
	{
		public UpdateFunctionAction(TFunctionEnum function, string resource, DatabaseEngine engine)
			: base(function, resource, engine, "", RDBMSItemType.UnknownRDBMSItem)
		{
		}

		protected override string GetQuery(DatabaseSession session)
		{
			var result = base.GetQuery(session);
			// OBJECT_ID gives a non-null result only when the dbo object exists; other servers
			// keep the script as built.
			if (Database.DatabaseServer == DatabaseServerType.SqlServer &&
				Database.ExecuteScalar(string.Format("SELECT OBJECT_ID('[dbo].[{0}]')", FunctionName), -1) != null)
			{
				// Replace changes every occurrence of the text in the script.
				result = result.Replace("CREATE FUNCTION", "ALTER FUNCTION");
			}

			return result;
		}

		public string FunctionName
		{
			get { return _object.ToString(); }
		}
	}
}
