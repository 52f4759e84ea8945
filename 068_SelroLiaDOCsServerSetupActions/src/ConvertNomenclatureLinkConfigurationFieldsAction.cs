/*
 * Moves design-context and date data for links in the nomenclature hierarchy table out of ordinary
 * parameter columns and into the matching system fields. The action first checks which columns
 * exist in that table, using a shared existence cache. If either set of system fields is missing,
 * it turns on configuration settings and design contexts for the hierarchy group and its master
 * group. It then copies values from the old columns into the system fields with bulk UPDATE
 * queries.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ConvertNomenclatureLinkConfigurationFieldsAction : SetupAction
	{
		protected override void Run(Database.DatabaseSession session)
		{
			var gateway = new ParameterGroupsGateway(this.Database, this.DefaultSession);

			// If the hierarchy group cannot be found, the action returns without changes, so it
			// does nothing on databases without this group.
			var nomenclatureHierarchyParameterGroup = gateway.GetParameterGroup(SystemParameterGroups.NomenclatureHierarchy, true);
			if (nomenclatureHierarchyParameterGroup == null)
				return;

			var tableName = nomenclatureHierarchyParameterGroup.TableName;

			// Both date columns must be present for the date copy to run; one alone is not enough.
			var oldParametersExist = _columnsCache.CheckColumnExists(Database, tableName, _startDateParameterField, true)
				&& _columnsCache.CheckColumnExists(Database, tableName, _endDateParameterField, true);
			var oldSystemFieldsExist = _columnsCache.CheckColumnExists(Database, tableName, SystemFields.StartDate, true) && _columnsCache.CheckColumnExists(Database, tableName, SystemFields.EndDate, true);

			var newParametersExist = _columnsCache.CheckColumnExists(Database, tableName, _designContextIdParameterField, true)
				&& _columnsCache.CheckColumnExists(Database, tableName, _substitutedLinkIdParameterField, true)
				&& _columnsCache.CheckColumnExists(Database, tableName, _deletedInDesignContextParameterField, true);

			var newSystemFieldsExist = _columnsCache.CheckColumnExists(Database, tableName, SystemFields.DesignContextId, true)
				&& _columnsCache.CheckColumnExists(Database, tableName, SystemFields.SubstitutedLinkId, true)
				&& _columnsCache.CheckColumnExists(Database, tableName, SystemFields.DeletedInContext, true);

			// This block runs when either system field set is incomplete. Afterward both flags are
			// forced to true, and the cache is not queried again.
			if (!oldSystemFieldsExist || !newSystemFieldsExist)
			{
				// This gateway is built on the session's database, unlike the one above, which
				// uses this.Database.
				var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, this.DefaultSession);
				var masterParameterGroup = parameterGroupsGateway.GetParameterGroup(nomenclatureHierarchyParameterGroup.MasterGroupId, true);

				// The activity status is switched off before the support flags are changed and
				// switched back on at the end. The master group is handled first, then the
				// hierarchy group. Each group is fetched again by id after the switch-off, and the
				// flags are set on that fetched copy.
				parameterGroupsGateway.SetReferenceActivityStatus(masterParameterGroup, null, false, true);
				var modificationParameterGroup = parameterGroupsGateway.GetParameterGroup(masterParameterGroup.Key.Id, true);
				modificationParameterGroup.SupportsConfigurationSettings = true;
				modificationParameterGroup.SupportsDesignContexts = true;

				parameterGroupsGateway.SetReferenceActivityStatus(nomenclatureHierarchyParameterGroup, null, false, true);
				var revisionParameterGroup = parameterGroupsGateway.GetParameterGroup(nomenclatureHierarchyParameterGroup.Key.Id, true);
				revisionParameterGroup.SupportsConfigurationSettings = true;
				revisionParameterGroup.SupportsDesignContexts = true;

				parameterGroupsGateway.SetReferenceActivityStatus(revisionParameterGroup, null, true, false);
				parameterGroupsGateway.SetReferenceActivityStatus(modificationParameterGroup, null, true, false);

				oldSystemFieldsExist = true;
				newSystemFieldsExist = true;
			}

			//проверяем, есть ли старые поля
			if (oldParametersExist && oldSystemFieldsExist)
			{
				//перезаливаем данные из параметров в системные поля
				var convertLinkCharacteristics = UpdateQueryBuilder.Create(nomenclatureHierarchyParameterGroup, Database);

				// WhenIsNull filters on both system date fields, so rows whose system dates are
				// already filled are not overwritten.
				convertLinkCharacteristics
					.SetFieldValue(SystemFields.StartDate, Field(_startDateParameterField))
					.SetFieldValue(SystemFields.EndDate, Field(_endDateParameterField))
					.WhenIsNull(SystemFields.StartDate)
					.WhenIsNull(SystemFields.EndDate);
					
				convertLinkCharacteristics.ExecuteNonQuery();
			}

			if (newParametersExist && newSystemFieldsExist)
			{
				//перезаливаем данные из параметров в системные поля
				var convertLinkCharacteristics = UpdateQueryBuilder.Create(nomenclatureHierarchyParameterGroup, Database);

				// This update has no filter, so it rewrites the three system fields in every row
				// of the table. The deleted flag is cast to a 32-bit integer first.
				convertLinkCharacteristics
					.SetFieldValue(SystemFields.DesignContextId, Field(_designContextIdParameterField))
					.SetFieldValue(SystemFields.SubstitutedLinkId, Field(_substitutedLinkIdParameterField))
					.SetFieldValue(SystemFields.DeletedInContext, Database.SystemFunctions.CastToInt32(Field(_deletedInDesignContextParameterField)));

				convertLinkCharacteristics.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The action is not shown in the setup action list.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		public override string ActionComment
		{
			get { return Texts.ConvertNomenclatureLinkConfigurationFieldsAction; }
		}

		/// <summary>
		/// The cache is one static instance shared by all setup actions.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		private static readonly string _startDateParameterField = "StartDate";
		private static readonly string _endDateParameterField = "EndDate";
		private static readonly string _designContextIdParameterField = "DesignContextId";
		private static readonly string _substitutedLinkIdParameterField = "SubstitutedLinkId";
		private static readonly string _deletedInDesignContextParameterField = "DeletedInContext";
	}
}
