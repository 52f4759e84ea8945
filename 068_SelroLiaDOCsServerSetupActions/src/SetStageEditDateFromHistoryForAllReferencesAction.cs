/*
 * For every parameter group that supports stages and has a complex hierarchy, sets EditDate on its
 * table rows to the latest StartDate recorded for that object in StagesHistory. Group ids and
 * table names are first read into a dictionary. Then one UPDATE per group is built from a CTE
 * named src that groups that reference's StagesHistory rows by ObjectId. Tables without an
 * EditDate column are skipped. On Oracle, rows are linked to the CTE through a separate term and
 * updates are restricted to IDs present in the history; other servers filter by ID equal to
 * src.ObjectId.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Constants;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Stages;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Actions;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Queries.References;
using SelroLia.DOCs.DatabaseObjects.Queries.Search.References;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.DatabaseObjects.OperationResults;
using SelroLia.DOCs.DatabaseObjects.Queries.System;
using NLog;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class SetStageEditDateFromHistoryForAllReferencesAction : SetupAction
	{
		#region Class methods

		public SetStageEditDateFromHistoryForAllReferencesAction()
		{
		}

		#endregion


		#region Override methods

		protected override void Run(DatabaseSession session)
		{
			SetStageEditDateFromHistoryForAllReferencesProcessing(session.Database);
		}

		private static void SetStageEditDateFromHistoryForAllReferencesProcessing(DatabaseGateway database)
		{
			DatabaseNaming databaseNaming = database.Naming;
			Dictionary<int, string> referenceDictionary = new Dictionary<int, string>();
			// Used both as the CTE name and as the prefix of its ObjectId and StartDate fields, so
			// the two uses must match.
			String srcAlias = "src";

			// Сначала грузим в память все атрибуты со стадиями и ссылки, в которых они лежат
			// (чтобы не было лишних соединений при тяжелом запросе стадии для документов)
			using (DbDataReader reader = FluentApiWithTerm
				.WithTerm(SelectQueryBuilderAddFieldExtension.AddField(SelectQueryBuilderAddFieldExtension
							.AddField(SelectQueryBuilder.Create(SystemTables.ParameterGroups, database),
								ParameterGroups.PK), ParameterGroups.TableName), ParameterGroups.SupportsStages, "=", database.Escape(true))
				.WithTerm(ParameterGroups.HierarchyType, "=", database.Escape(ParameterGroupHierarchyType.Complex)).ExecuteReader())
			{
				// Column 0 is the group key and column 1 its table name, in the order the fields
				// were added.
				while (reader.Read())
					referenceDictionary[reader.GetInt32(0)] = reader.GetString(1);
			}

			foreach (int parameterGroupID in referenceDictionary.Keys)
			{
				String referenceTableName = referenceDictionary[parameterGroupID];

				// Вертикальная ссылка будет содержать в себе не только таблицу словаря стадий, но и нечто иное
				if (!TableColumnsExistCache.Instance.CheckColumnExists(database, referenceTableName, SystemFields.EditDate, true))
					continue;

				UpdateQueryBuilder update = UpdateQueryBuilder.Create(referenceTableName, database);

				CTEQueryBuilder stageHistoryLastDateQuery = new CTEQueryBuilder(databaseNaming.GetTableName(srcAlias, true), update);
				stageHistoryLastDateQuery.AddField(databaseNaming.GetFieldName(StagesHistory.ObjectId));
				stageHistoryLastDateQuery.AddField(databaseNaming.GetFieldName(StagesHistory.StartDate));
				// The CTE body takes MAX(StartDate) per ObjectId and aliases it back to the
				// StartDate name, so src.StartDate resolves. Example: object 5 with start values
				// 10 and 25 for this reference gives the src row (5, 25), and row ID 5 then gets
				// EditDate 25.
				stageHistoryLastDateQuery.RecursiveUnion
					.AddSelect(databaseNaming.GetTableName(SystemTables.StagesHistory))
					.AddField(databaseNaming.GetFieldName(StagesHistory.ObjectId))
					.AddField("", update.SysFunc.Max(databaseNaming.GetFieldName(StagesHistory.StartDate)), StagesHistory.StartDate.EnumToString())
					.WithTerm(StagesHistory.ReferenceId, "=", parameterGroupID)
					.AddGroup(databaseNaming.GetFieldName(StagesHistory.ObjectId));

				update.UpdateModel = UpdateQueryBuilderModels.UpdateFromCte;
				update.RecursiveQuery = stageHistoryLastDateQuery;
				update.SetFieldValue(databaseNaming.GetFieldName(SystemFields.EditDate), databaseNaming.GetFieldName(srcAlias, StagesHistory.StartDate));

				// Oracle gets a different shape: the CTE link goes into LinkToCteTerm, and a
				// separate one-of filter restricts which rows are updated.
				if (database.DatabaseServer == DatabaseServerType.Oracle)
				{
					update.LinkToCteTerm = new TermBlock(update, "LinkToCTE");
					update.LinkToCteTerm.AddTerm(databaseNaming.GetFieldName("", SystemFields.ID), "=", databaseNaming.GetFieldName(StagesHistory.ObjectId));

					SelectQueryBuilder document = FluentApiWithTerm
						.WithTerm(SelectQueryBuilderAddFieldExtension.AddField(SelectQueryBuilder.Create(databaseNaming.GetTableName(SystemTables.StagesHistory), database),
							databaseNaming.GetFieldName(StagesHistory.ObjectId)), StagesHistory.ReferenceId, "=", parameterGroupID);
					// Distinct keeps each ObjectId once in the one-of list.
					document.Distinct = true;

					update.WithOneOfTerm(databaseNaming.GetFieldName(SystemFields.ID), document);
				}
				else
				{
					// On other servers, each row is matched directly to the CTE by its ID.
					update.WithTerm(databaseNaming.GetFieldName(SystemFields.ID), "=", databaseNaming.GetFieldName(srcAlias, StagesHistory.ObjectId));
				}

				// Each group's update executes separately as soon as it is built.
				update.ExecuteNonQuery(false, IsolationLevel.Unspecified);
			}
		}

		#endregion


		#region Public properties
		public override bool Visible => false;

		public override string ActionComment => Texts.SetStageEditDateFromHistoryForAllReferencesAction;
		#endregion
	}
}
