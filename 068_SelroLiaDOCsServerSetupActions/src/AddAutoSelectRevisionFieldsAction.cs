/*
 * Adds the AutoSelectRevision and LogicalObjectGuidValue system columns to the hierarchy group of
 * each reference group that supports revisions and configuration settings and has a complex
 * hierarchy. A reference whose table is missing is logged as a warning and skipped. For each
 * remaining reference, UpdateReferenceHierarchyGroup checks the hierarchy table's columns through
 * a shared static cache. If needed, CreateFields appends both creation queries to one batch and
 * executes it.
 */
using System.Linq;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.DataDefinition;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;
using SelroLia.DOCs.Data;
using NLog;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class AddAutoSelectRevisionFieldsAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database, DefaultSession);
			foreach (var reference in parameterGroupsGateway.GetParameterGroups(ParameterGroupType.Reference).Where(gr => {
				return gr.SupportsRevisions && gr.SupportsConfigurationSettings && gr.HierarchyType == ParameterGroupHierarchyType.Complex;
			}))
			{
				if (!TableExistCache.Instance.CheckTableExists(Database, reference.TableName))
				{
					DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.
						BuildTableNotFoundMessage(reference, nameof(AddAutoSelectRevisionFieldsAction)));
					continue;
				}

				UpdateReferenceHierarchyGroup(parameterGroupsGateway, reference.Key.Id);
			}
		}

		private void UpdateReferenceHierarchyGroup(ParameterGroupsGateway parameterGroupsGateway, int referenceGroupId)
		{
			ParameterGroup hierarchyGroup = parameterGroupsGateway.GetHierarchyGroup(referenceGroupId, false);
			// Skipped only when both columns already exist; if either is missing, queries for both
			// columns are batched.
			if (_columnsCache.CheckColumnExists(Database, hierarchyGroup.TableName, SystemFields.AutoSelectRevision, true) &&
				_columnsCache.CheckColumnExists(Database, hierarchyGroup.TableName, SystemFields.LogicalObjectGuidValue, true))
			{
				return;
			}

			CreateFields(parameterGroupsGateway, hierarchyGroup);
		}

		private void CreateFields(ParameterGroupsGateway parameterGroupsGateway, ParameterGroup hierarchyGroup)
		{
			// One batch per hierarchy group, executed at the end of this method.
			Batch batch = new Batch(Database);
			parameterGroupsGateway.AppendCreateSystemIntIndexedFieldQueriesToBatch(SystemFields.AutoSelectRevision, hierarchyGroup, batch);
			parameterGroupsGateway.AppendCreateSystemFieldQueriesToBatch(
				SystemFields.LogicalObjectGuidValue,
				ParameterTypeId.UniqueIdentifier,
				"'" + ParameterTypeInfo.GetDefaultValue(ParameterTypeId.UniqueIdentifier) + "'",
				false,
				false,
				hierarchyGroup,
				batch);

			batch.Execute();
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.AddAutoSelectRevisionFieldsAction;
		/// <summary>
		/// Static, so every instance of the action shares the singleton column cache.
		/// </summary>
		static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
	}
}
