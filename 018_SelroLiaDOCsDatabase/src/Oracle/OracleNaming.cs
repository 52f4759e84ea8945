/*
 * Adapts the shared DatabaseNaming contract to Oracle by forwarding each request to
 * OracleExtensions. It passes along the schema and, where the helper takes it, the platform
 * version given at construction. The string-based table and field overloads add a trailing true
 * argument that the enum-based overloads omit, so the two forms can be formatted differently by
 * the helper.
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Oracle
{
	internal sealed class OracleNaming : DatabaseNaming
	{
		public OracleNaming(string schema, Version platformVersion)
			: base(schema, DatabaseServerType.Oracle, platformVersion)
		{
		}

		public override string GetTableName(string tableName, string alias, bool temporary)
		{
			return OracleExtensions.GetTableName(Schema, tableName, alias, temporary, PlatformVersion, true);
		}

		public override string GetTableName(System.Enum tableName, string alias, bool temporary)
		{
			return OracleExtensions.GetTableName(Schema, tableName, alias, temporary, PlatformVersion);
		}

		public override string GetTableNameOnly(string tableName)
		{
			return OracleExtensions.GetTableNameOnly(Schema, tableName);
		}

		public override string GetFieldName(string table, string fieldName, string alias)
		{
			return OracleExtensions.GetFieldName(Schema, table, fieldName, alias, PlatformVersion, true);
		}

		public override string GetFieldName(System.Enum table, System.Enum fieldName, string alias)
		{
			return OracleExtensions.GetFieldName(Schema, table, fieldName, alias, PlatformVersion);
		}

		/// <summary>
		/// Both function overloads pass the schema and system flag; the second also forwards
		/// noPlatformAliasCheck.
		/// </summary>
		public override string GetFunction(bool system, string function, params object[] arguments)
		{
			return OracleExtensions.GetFunction(Schema, system, function, arguments);
		}

		public override string GetFunction(bool system, string function, bool noPlatformAliasCheck, params object[] arguments)
		{
			return OracleExtensions.GetFunction(Schema, system, function, noPlatformAliasCheck, arguments);
		}

		public override string GetTableFunction(bool system, string function, string alias, params object[] arguments)
		{
			return OracleExtensions.GetTableFunction(Schema, system, function, alias, arguments);
		}

		public override string GetAlias(string alias)
		{
			return OracleExtensions.GetAlias(Schema, alias, PlatformVersion);
		}

		public override string EscapeVariableName(string variableName)
		{
			if (!variableName.StartsWith("@"))
				return variableName;
			return variableName.Substring(1);
		}

		public override string GetConstraintName(string constraintName)
		{
			return OracleExtensions.GetConstraintName(Schema, constraintName, PlatformVersion);
		}

		/// <summary>
		/// Procedure and database names are built without the schema, unlike the other members.
		/// </summary>
		public override string GetProcedure(string procedure, params object[] arguments)
		{
			return OracleExtensions.GetProcedure(procedure, arguments);
		}

		public override string GetDatabaseName(string databaseName)
		{
			return OracleExtensions.GetDatabaseName(databaseName);
		}
	}
}
