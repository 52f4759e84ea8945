/*
 * Queues SQL into a reader's pre/post query engine to walk a hierarchy level by level without
 * recursive SQL. AddAnchorObjectsTempTableQuery materializes the starting objects into a temp
 * table (Oracle only). AddNonRecursiveScript reads that table by name and queues the
 * "NonRecursiveScript" resource with positional binding values and feature flags, so the anchor
 * table has to be queued first. BuildNonRecursiveCteQueries instead returns queries to the caller:
 * an optional insert of anchor rows into a target table, followed by the preprocessed
 * "NonRecursiveCycle" text that fills it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Server.Common.Validators;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	[SuppressMessage("ReSharper", "ArrangeAccessorOwnerBody")]
	[SuppressMessage("ReSharper", "CheckNamespace")]
	internal static class NonRecursiveQueriesHelper
	{
		public static void AddAnchorObjectsTempTableQuery(BaseReferenceDataReader reader, string anchorObjectsTempTableName, SelectQueryBuilder anchorObjectsQuery, bool addIsNullForHierPkField = true)
		{
			DatabaseGateway database = reader.Database;
			DatabaseServerType platform = database.DatabaseServer;

			// Only Oracle is handled; every other platform throws NotImplementedException.
			switch (platform)
			{
				case DatabaseServerType.Oracle:
				{
					_ = database.Naming;
					_ = reader.GetMainGroup();
					PrePostReaderQueriesEngine prePostReaderQueriesEngine = reader.QueryData.PrePostReaderQueriesEngine;

					// Replaces the Hier_s_PK column with an ISNULL of the same column defaulting
					// to "0", so rows without a hierarchy key carry 0.
					if (addIsNullForHierPkField)
					{
						string preparedHierPkFieldName = reader.Field("Hier_s_PK");
						var anchorQueryFields = anchorObjectsQuery.Fields.ToList();

						// Matching is by alias against the prepared name, ignoring case. If no
						// field matches, InvalidOperationException is thrown with that name.
						QueryField hierPkField = anchorQueryFields.Where(x => string.Equals(x.Alias, preparedHierPkFieldName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault() ?? throw new InvalidOperationException(preparedHierPkFieldName);

						// The fields were copied to a list first, because clearing would otherwise
						// lose them.
						anchorObjectsQuery.ClearFields();

						// The other fields are re-added by Name alone, in their original order.
						anchorQueryFields.Where(x => ! Equals(x, hierPkField)).ForEach(x => anchorObjectsQuery.AddField(x.Name));
						// The replacement field is appended last under the literal alias
						// Hier_s_PK.
						anchorObjectsQuery.AddValueField(database.SystemFunctions.IsNull(reader.Field(hierPkField.TableName, hierPkField.NameOnly), "0"), "Hier_s_PK", false);
					}

					prePostReaderQueriesEngine.AddCreateTempTableQuery(anchorObjectsQuery, anchorObjectsTempTableName, true, true, false, true, false);
				}
					break;

				default:
					throw new NotImplementedException(platform.EnumToString());
			}
		}

		public static void AddNonRecursiveScript(BaseReferenceDataReader reader, string anchorObjectsTempTableName, bool goToParents, bool deleteAnchorObjects, bool addRootLevel, int targetIterationLevelValue = 0, string scriptDescription = "")
		{
			DatabaseGateway database = reader.Database;
			DatabaseServerType platform = database.DatabaseServer;

			var prePostReaderQueriesEngine = reader.QueryData.PrePostReaderQueriesEngine;

			// Each call generates three fresh names, so several scripts queued on one engine use
			// separate work tables.
			string lastIterationTempTableName = $"LAST_ITERATION__{UniqueNaming.GenerateGlobalUniqueValue()}";
			lastIterationTempTableName = CommonSqlExtensions.GetTempTableName(database, lastIterationTempTableName, false);

			string joinedLevelTempTableName = $"JOINED_LEVEL__{UniqueNaming.GenerateGlobalUniqueValue()}";
			joinedLevelTempTableName = CommonSqlExtensions.GetTempTableName(database, joinedLevelTempTableName, false);

			string intermediateResultTempTableName = $"ALL_ITERATIONS__{UniqueNaming.GenerateGlobalUniqueValue()}";
			intermediateResultTempTableName = CommonSqlExtensions.GetTempTableName(database, intermediateResultTempTableName, false);

			// Only on Oracle are the work tables created here, each built from a select over the
			// anchor table.
			if (platform == DatabaseServerType.Oracle)
			{
				var createAnchoborjectsIndexQuery = SelectQueryBuilder.Create(anchorObjectsTempTableName, database);

				prePostReaderQueriesEngine.AddCreateTempTableQuery(createAnchoborjectsIndexQuery, lastIterationTempTableName, true, false, false, true, false);
				prePostReaderQueriesEngine.AddCreateTempTableQuery(createAnchoborjectsIndexQuery, joinedLevelTempTableName, true, false, true, true, false);
				prePostReaderQueriesEngine.AddCreateTempTableQuery(createAnchoborjectsIndexQuery, intermediateResultTempTableName, true, false, true, true, false);
			}

			ParameterGroup mainGroupStructure = reader.GetMainGroup();
			int mainGroupStructureId = mainGroupStructure.Key.Id;
			// The hierarchy group is required; a missing one throws InvalidOperationException.
			ParameterGroup mainGroupTable = reader.GroupsGateway.GetHierarchyGroup(mainGroupStructureId) ?? throw new InvalidOperationException($"{nameof(reader.GroupsGateway.GetHierarchyGroup)}");
			var programmerInputParameters = new Dictionary<string, object>();

			// Binding values are positional. Slots 0–4 are fixed here; then come digital structure
			// name (5), level limit (6), root-level query text (7) and description (8).
			var bindingParameters = new List<object>
										{
											anchorObjectsTempTableName,
											lastIterationTempTableName,
											joinedLevelTempTableName,
											intermediateResultTempTableName,
											reader.Table(mainGroupTable)
			};

			string preparedDigitalStructureName = reader.GetDigitalStructureName(mainGroupStructureId);

			if (! string.IsNullOrEmpty(preparedDigitalStructureName))
			{
				programmerInputParameters.Add("WITH_DIGITAL_STRUCTURE", true);
				bindingParameters.Add(preparedDigitalStructureName);
			}
			else
			{
				// Every optional slot gets an empty string when its feature is off, so later
				// positions never shift.
				bindingParameters.Add(string.Empty);
			}

			// Only positive values restrict depth. For example, 3 sets RESTRICTED_BY_LEVEL and
			// binds 3, while 0 or a negative value binds an empty string and sets no flag.
			if (targetIterationLevelValue > 0)
			{
				programmerInputParameters.Add("RESTRICTED_BY_LEVEL", true);
				bindingParameters.Add(targetIterationLevelValue);
			}
			else
			{
				bindingParameters.Add(string.Empty);
			}

			// These two features have flags but no binding slot. Flags are only ever added as
			// true, so a disabled feature is simply absent from the dictionary.
			if (deleteAnchorObjects)
				programmerInputParameters.Add("DELETE_ANCHOR_OBJECTS", true);

			if (goToParents)
				programmerInputParameters.Add("GO_TO_PARENTS", true);

			if (addRootLevel)
			{
				programmerInputParameters.Add("ADD_ROOT_LEVEL", true);

				SelectQueryBuilder getAllHierarchyIdsQuery = CommonQueriesBuilder.CreateAllHierarchyObjectIdsQuery(reader, mainGroupStructure, mainGroupTable, reader.Alias(mainGroupStructure), reader.Alias(mainGroupTable));

				// The query is bound as finished SQL text, not as a query object.
				bindingParameters.Add(getAllHierarchyIdsQuery.GetQueryText());
			}
			else
			{
				bindingParameters.Add(string.Empty);
			}

			bindingParameters.Add(scriptDescription);

			prePostReaderQueriesEngine.AddResourceQuery("NonRecursiveScript", bindingParameters, programmerInputParameters);
		}

		/// <summary>
		/// Without anchorQuery, the result holds only the cycle text. In that case the target table
		/// must already exist and hold the starting rows.
		/// </summary>
		public static List<Query> BuildNonRecursiveCteQueries
			// параметры почти не документированы
			(
				DatabaseGateway database,
				SelectQueryBuilder anchorQuery,
				SelectQueryBuilder recursiveQuery,
				string nextLevelJoinAlias,
				string nextLevelJoinKeyFieldName,
				string tableName,
				string tableKeyFieldName,
				bool isTemporaryTable = true,
				int initialLevel = 1,
				int targetLevel = int.MaxValue
			)
		{
			SelectQueryBuilder anchorQueryInsertIntoNextLevelTableQuery = null;

			if (anchorQuery != null)
			{
				string anchorNextLevelJoinAlias = UniqueNaming.GenerateGlobalUniqueAlias();

				// Вводим данные об объектах, от которых идёт выбор в рекурсивном выражении, в таблицу из рекурсивного выражения
				anchorQueryInsertIntoNextLevelTableQuery = SelectQueryBuilder
														   .Create(anchorQuery, anchorNextLevelJoinAlias, database)
														   .IntoTable(tableName, isTemporaryTable, true, false);
			}

			// The template receives this variable name and uses it to track the current level.
			string levelVariableName = database.Naming.GetVariableName("LEVEL_VALUE");
			string recursiveQueryJoinToNextLevelAlias = UniqueNaming.GenerateGlobalUniqueAlias();

			// The NOT EXISTS subquery matches target-table rows whose key equals the recursive
			// query's join key. Rows already collected are therefore skipped, so a node is not
			// added twice.
			var recursiveQueryNotExistsFilter =
					SelectQueryBuilder.Create(tableName, recursiveQueryJoinToNextLevelAlias, database)
									  .AddValueField(1)
									  .WithTerm(recursiveQueryJoinToNextLevelAlias, tableKeyFieldName, OperationType.Equal, nextLevelJoinAlias, nextLevelJoinKeyFieldName);

			// The caller's recursiveQuery is modified in place: it becomes DISTINCT and gains the
			// NOT EXISTS filter.
			recursiveQuery.Distinct().Where.AddOneOfNotExistsTerm(recursiveQueryNotExistsFilter);

			var nextLevelNotExistsFilter = SelectQueryBuilder.Create(tableName, string.Empty, database).AddValueField(1);

			// The template reads these values by position. The targetLevel default of int.MaxValue
			// leaves depth effectively unbounded.
			var bindingParameters = new List<object>
										{
											tableName,
											recursiveQuery,
											nextLevelNotExistsFilter,
											levelVariableName,
											initialLevel,
											targetLevel
										};

			// The template text is fetched with the default validator mode and then passed through
			// the database preprocessor.
			string nonRecursiveCycle = RepositoryQueries.GetQuery(database, "NonRecursiveCycle", default(SqlValidatorMode), false, bindingParameters.ToArray());

			nonRecursiveCycle = database.Preprocessor.PreprocessSql(nonRecursiveCycle);

			var result = new List<Query>();

			// The anchor insert comes first, so the cycle starts from rows already in the table.
			if (anchorQueryInsertIntoNextLevelTableQuery != null)
				result.Add(anchorQueryInsertIntoNextLevelTableQuery);

			result.Add(new RawQuery(database, nonRecursiveCycle, true));
			return result;
		}
	}
}
