/*
 * Rewrites the default constraint of every column in table and plain-link parameter groups so that
 * it matches each parameter's stored default. TryAdd decides whether the action is queued at all.
 * Run loads the qualifying groups keyed by primary-key Id, fetches their parameters in one gateway
 * call, and passes each group and parameter pair to FixDefaultValue. FixDefaultValue first drops
 * the column's current default constraint and then, unless the column may stay without one, adds a
 * new constraint built from the parsed default value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TypeConversion;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.GroupSettings;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.SettingParameterValues;
using SelroLia.DOCs.DatabaseObjects.SettingParameterValueSerializers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Queries.Results;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using PrimaryKey = SelroLia.DOCs.Data.PrimaryKey;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal sealed class FixParametersAction : SetupAction
	{
		public static bool TryAdd(SetupActionGroup actionGroup, int currentDatabaseVersion)
		{
			// DoExtraFix can queue the action even when the schema version is already at or past
			// 180000072.
			bool extraFix = DoExtraFix(currentDatabaseVersion);
			bool versionFix = currentDatabaseVersion < 180000072;
			if (!versionFix && !extraFix)
				return false;

			var action = new FixParametersAction();
			// ActionGuid is assigned only when the version check itself triggered the action; when
			// only DoExtraFix triggered it, the property keeps whatever value the base class gives
			// it.
			if (versionFix)
				action.ActionGuid = new Guid("B2E94B4A-AC15-42EB-911B-FF0DD751CB3C");

			actionGroup.Add(action);
			return true;
		}

		public override bool Visible => false;

		protected override void Run(DatabaseSession session)
		{
			Dictionary<int, ParameterGroup> groups = new ParameterGroupsGateway(Database, DefaultSession)
				.GetAllParameterGroups(false, false, false)
				.Where(x => x.IsTable || x.IsPlainLink)
				.ToDictionary(x => ((PrimaryKey)x.Key).Id, x => x);

			var parametersGateway = ParametersGatewayFactory.Create(true, Database, DefaultSession);
			foreach (KeyValuePair<int, ParameterInfoCollection> groupParameters in parametersGateway.GetGroupParameters(groups.Keys))
			{
				ParameterGroup group = groups[groupParameters.Key];
				foreach (ParameterInfo parameter in groupParameters.Value)
					FixDefaultValue(group, parameter);
			}
		}

		private void FixDefaultValue(ParameterGroup group, ParameterInfo parameter)
		{
			string tableName = group.TableName;
			string fieldName = parameter.FieldName;
			string defaultValue = parameter.DefaultValue;

			// The old constraint is dropped before the early return below, so a nullable column
			// with no default ends up with no default constraint at all.
			new DropDefaultConstraintQueryBuilder(tableName, fieldName, Database)
				.TryExecuteNonQuery(false, false, IsolationLevel.Unspecified);

			if (parameter.Nullable && string.IsNullOrEmpty(defaultValue))
				return;

			EscapedValue value;
			// If the stored default cannot be parsed, the type's built-in default is escaped and
			// used instead, so a non-nullable column still gets a constraint.
			if (!Database.TryParseDefaultValue(parameter, (Func<string>)null, out value))
				value = Database.Escape(ParameterTypeInfo.GetDefaultValue(parameter.ParameterType));

			string constraintName = DbSystemObjectsNameFactory.GenerateDefaultConstraintName(Database.Schema, DatabaseServer, Database.ServerVersion, tableName, fieldName, "DF_");
			string convertedValue = Database.ValuesManager.ConvertDefaultValue(parameter.RealParameterType, (string)value);

			new AddDefaultConstraintQueryBuilder(tableName, fieldName, constraintName, convertedValue, Database)
				.TryExecuteNonQuery(false, false, IsolationLevel.Unspecified);
		}

		private static bool DoExtraFix(int currentDatabaseVersion)
		{
			// True until a fixed calendar cutoff passes, and after that only for databases below
			// version 180001029.
			return DateTime.Now < new DateTime(2025, 9, 1) || currentDatabaseVersion < 180001029;
		}
	}
}
