/*
 * Reuses the base create-function script. On SQL Server, when an OBJECT_ID lookup for the dbo
 * function of that name yields a non-null result, it replaces every CREATE FUNCTION in the text
 * with ALTER FUNCTION, so the existing function is redefined.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class UpdateFunctionAction<TFunctionEnum> : CreateDatabaseObjectAction<TFunctionEnum>
	{
		public UpdateFunctionAction(
			TFunctionEnum function, 
			string resource,
			DatabaseEngine engine)
			: base(function, resource, engine, string.Empty)
		{
		}

		protected
			override string GetQuery(DatabaseSession session)
		{
			var query = base.GetQuery(session);
			if (Database.DatabaseServer == DatabaseServerType.SqlServer && Database.ExecuteScalar($"SELECT OBJECT_ID('[dbo].[{FunctionName}]')") != null)
			{
				query = query.Replace("CREATE FUNCTION", "ALTER FUNCTION");
			}

			return query;
		}

		public string FunctionName => CreatedObject.ToString();
	}
}
