/*
 * Checks reference records before they are written. It rejects object GUIDs that already exist in
 * master groups, and finds values under a unique index that clash with stored records. The GUID
 * checks query each group whose MasterGroupId is 0 and throw InvalidOperationException naming the
 * table and GUID. CheckUnique sorts incoming objects by the unique index resolved from their
 * class. It checks a lone object through the gateway and larger sets through CheckUniqueData. That
 * method builds an outer select and a subquery correlated on ID; GetIndexDataParameters adds
 * per-parameter value callbacks before Execute runs both.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Holds no state: every method receives the gateway, database and data it works on as
	/// arguments.
	/// </summary>
	internal static class RecordsCheckUnique
	{
		#region Methods
		internal static void ThrowIfObjectGuidExists(DatabaseGateway database, ParameterGroupCollection groups, Guid objectGuid, bool encryptionSupported)
		{
			// An empty GUID skips the check entirely, so it can never raise a duplicate error.
			if (objectGuid == Guid.Empty)
				return;

			// Only groups with MasterGroupId 0 are queried; with none, the method returns without
			// touching the database.
			List<ParameterGroup> masterGroups = groups.FindAll(x => x.MasterGroupId == 0);

			if (masterGroups.Count == 0)
				return;

			foreach (ParameterGroup group in masterGroups)
			{
				// Groups are checked in list order, and the first group returning an id above 0
				// throws, so later groups are not queried.
				int id = RecordsIdReader.GetObjectIdActualByGuid(database, group, encryptionSupported, objectGuid);

				if (id > 0)
					throw new InvalidOperationException(string.Format(Texts.ObjectWithGuidAlreadyExists, group.TableName, objectGuid));
			}
		}

		/// <summary>
		/// Batch form of the GUID check: GUIDs are collected per group first, so the database is
		/// queried once per group rather than once per object.
		/// </summary>
		internal static void ThrowIfObjectGuidsExists(BuildersContext context, DatabaseGateway database, ReferenceDataObjectCollection newObjectsData)
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(context.ReferenceGateway);
			// Without a context cache, a fresh cache is used and lives only for this call.
			var cache = context.DataCache ?? new ReferenceDataCache();
			var groups = new Dictionary<ParameterGroup, HashSet<Guid>>();
			ParameterGroupCollection rootGroups = context.ParameterGroups;
			foreach (var data in newObjectsData)
			{
				var dataGroups = cache.ParameterGroups.GetOrAdd(groupsGateway, data);
				rootGroups = rootGroups ?? dataGroups;
				// Objects whose groups contain no master group (MasterGroupId 0) contribute no
				// GUIDs.
				if (dataGroups.FindAll(x => x.MasterGroupId == 0).Count == 0)
					continue;

				var group = dataGroups.Find(data.GroupId);
				// The HashSet means a GUID repeated within newObjectsData is queried only once;
				// repeats inside the batch are not reported by this method.
				groups.GetOrAdd(group, () => new HashSet<Guid>(8)).Add(data.Key.Guid);
			}

			foreach (var group in groups)
			{
				List<Guid> existsGuids = RecordsIdReader.GetObjectActualGuids(database, group.Key, context.ReferenceGateway.EncryptionSupported, group.Value);

				// All existing GUIDs of one group go into a single message, one line each; the
				// first group with any hit throws, so later groups are not checked.
				if (existsGuids.Count != 0)
				{
					StringBuilder sb = new StringBuilder();

					foreach (var existGuid in existsGuids)
					{
						string error = string.Format(Texts.ObjectWithGuidAlreadyExists, group.Key.TableName, existGuid);
						sb.AppendLine(error);
					}

					throw new InvalidOperationException(sb.ToString());

				}
			}
		}

		/// <summary>
		/// Returns an empty list, never null, when there is nothing to check.
		/// </summary>
		internal static List<UniqueIndexCheckError> CheckUnique(ReferenceGateway referenceGateway, ICollection<ReferenceDataObject> objectsData)
		{
			List<UniqueIndexCheckError> errors = new List<UniqueIndexCheckError>();
			ParameterGroup group = referenceGateway.Group;
			// Because && binds tighter than ||, this returns early when there is no data, when the
			// group is neither Reference nor TableOneToMany, or when the group has no indexes.
			if (objectsData.Count == 0 || group.GroupType != ParameterGroupType.Reference && group.GroupType != ParameterGroupType.TableOneToMany || group.Indexes.IsNullOrEmpty())
				return errors;

			// Collects the distinct positive ClassIds with placeholder values; for ClassIds 5, 5,
			// 0, 7 the keys are 5 and 7.
			var classIdCache = objectsData
				.GroupBy(d => d.ClassId)
				.Select(g => g.Key)
				.Where(id => id > 0)
				.ToDictionary(id => id, id => 0);
			// If no object has a positive ClassId, no unique index can apply and no session is
			// opened.
			if (classIdCache.Count == 0)
				return errors;

			// Index lookups and all checks run inside one database session.
			using (new DatabaseSession(referenceGateway.Database))
			{
				// The keys are copied with ToArray because assigning dictionary values while
				// enumerating Keys would invalidate the enumerator.
				foreach (int classId in classIdCache.Keys.ToArray())
					classIdCache[classId] = ParameterGroupUniqueIndexCache.GetUniqueIndexId(referenceGateway, classId);

				// Objects with ClassId below 1 map to 0 and are dropped, as are classes whose
				// unique index id is not positive. Classes 5 and 7 sharing index 3 end up in one
				// group checked together.
				foreach (var dataByIndex in objectsData
				.GroupBy(d => d.ClassId < 1 ? 0 : classIdCache[d.ClassId])
				.Where(g => g.Key > 0))
				{
					int indexId = dataByIndex.Key;
					ReferenceDataObjectCollection data = new ReferenceDataObjectCollection(dataByIndex);
					// A single object goes through the gateway's per-object check; two or more go
					// through one combined query.
					if (data.Count == 1)
					{
						UniqueIndexCheckError? error = referenceGateway.CheckUnique(data[0], indexId);
						if (error is not null)
							errors.Add(error);
					}
					else
					{
						errors.AddRange(CheckUniqueCore(referenceGateway, data, indexId));
					}
				}
			}
			return errors;
		}


		/// <summary>
		/// Returns null, not an empty list, when indexId is 0 or the index has no classes. isTable
		/// false limits the outer query to one row.
		/// </summary>
		internal static List<UniqueIndexCheckError> CheckUniqueData(ReferenceGateway referenceGateway, int indexId, bool isTable, object data, Dictionary<int, string> substituteValues = null)
		{
			if (indexId == 0)
				return null;

			ParameterGroup group = referenceGateway.Group;
			// An index id that the group does not define throws instead of returning.
			Index index = group.FindIndex(indexId) ?? throw new InvalidOperationException(string.Format(Texts.UniqueIndexNotFoundFormat, indexId));
			var uniqueIndexClassesIds = ParameterGroupUniqueIndexCache.GetUniqueIndexClasses(referenceGateway, indexId);
			if (uniqueIndexClassesIds.Count == 0)
				return null;

			string alias = referenceGateway.Alias(group);
			string checkUniqueAlias = AliasBuilder.BuildForSubQuery(alias);
			SelectQueryBuilder query = SelectQueryBuilder.Create(group, alias, referenceGateway.Database).SetQueryName("04280B01-E9AA-4BC1-AD99-407E6AC1E0AA");
			query.EncryptionSupported = referenceGateway.EncryptionSupported;
			var block = query.Where;
			if (!isTable)
				query.SetTop(1);
			// Добавляем поля, по которым будем производить проверку на уникальность
			query
				.AddField(alias, SystemFields.ObjectId)
				.AddField(alias, SystemFields.IsService)
				.AddField(alias, SystemFields.CurrentRevisionId)
				.AddField(alias, SystemFields.ClassId)
				.AddField(alias, SystemFields.Status)
				.WithOneOfTerm(alias, SystemFields.TypeId, uniqueIndexClassesIds);

			// With desktop support, a row qualifies if it is the last revision, or if it is not
			// last but has a non-zero Status. Otherwise it must be the last revision with Status
			// 0.
			if (referenceGateway.SupportsDesktop)
			{
				TermBlock desktopBlock = block.AddBlock(LogicalOperatorType.Or);
				desktopBlock.AddBlock(LogicalOperatorType.And)
					.AddTerm(alias, SystemFields.IsLast, OperationType.Equal, 1);

				TermBlock desktopTermBlock = desktopBlock.AddBlock(LogicalOperatorType.And);
				desktopTermBlock.AddTerm(alias, SystemFields.IsLast, OperationType.Equal, 0);
				desktopTermBlock.AddTerm(alias, SystemFields.Status, OperationType.NotEqual, 0);
			}
			else
			{
				query.WithTerm(alias, SystemFields.IsLast, OperationType.Equal, 1) // CT-2324 без этого условия может 
																					// найти объекты с исторических ревизий и дать ложноположительный результат уникальности

					.WithTerm(alias, SystemFields.Status, OperationType.Equal, 0);
			}

			// The MasterId restriction applies only when data is a single ReferenceDataObject; a
			// collection yields null here and adds no MasterId term.
			if (group.IsObjectsList)
			{
				var dataGroupToRecord = data as ReferenceDataObject;
				if (dataGroupToRecord is not null)
					query.WithTerm(alias, SystemFields.MasterId, OperationType.Equal, dataGroupToRecord.MasterId);
			}

			query.WithOneOfTerm(alias, SystemFields.State, ReferenceDataObject.NormalStates);

			// Service records are excluded only when the group supports a recycle bin or a
			// desktop.
			if (group.SupportsRecycleBin || group.SupportsDesktop)
			{
				query.WithTerm(alias, SystemFields.IsService, OperationType.Equal, 0);
			}

			// The subquery only tests existence: it selects a constant and is tied to the outer
			// row by ID.
			SelectQueryBuilder checkUniqueQuery = SelectQueryBuilder.Create(group, checkUniqueAlias, referenceGateway.Database)
				.AddValueField(1)  // Selecting any constant
				.WithTerm(checkUniqueAlias, SystemFields.ID, OperationType.Equal, alias, SystemFields.ID); // Связываем с запросом выше по полю Id объекта

			// The outer query and subquery get their index-field terms from GetIndexDataParameters
			// before Execute runs them.
			return GetIndexDataParameters(referenceGateway, query, checkUniqueQuery, checkUniqueAlias, index, data, isTable, substituteValues)
				.Execute(query, checkUniqueQuery);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Проверка значений индексируемых полей для группы данных. Используется при создании и модификации объектов
		/// </summary>
		private static List<UniqueIndexCheckError> CheckUniqueCore(ReferenceGateway referenceGateway, ReferenceDataObjectCollection objectsData, int indexId)
		{
			// A zero or negative index id throws before any session is opened.
			if (indexId <= 0)
				throw new ArgumentNullException(nameof(indexId));

			using (new DatabaseSession(referenceGateway.Database))
			{
				// Passes isTable true, so the outer query is not limited to one row and every
				// object in the batch can be matched.
				return CheckUniqueData(referenceGateway, indexId, true, objectsData);
			}
		}

		/// <summary>
		/// Получаем параметры необходимые для выходного запроса к БД
		/// </summary>
		private static Dictionary<int, ParameterInfo> GetIndexParameters(ReferenceGateway referenceGateway, Index index)
		{
			ParametersGateway parametersGateway = new ParametersGateway(referenceGateway);
			var ids = index.Parameters.Select(p => p.ParameterId);
			// Keyed by parameter id; an id returned twice would make ToDictionary throw.
			return parametersGateway.GetParameters(ids).ToDictionary(p => p.Key.Id);
		}

		/// <summary>
		/// Проверка значений индексируемых полей для одного объекта. Используется при создании и модификации объектов
		/// </summary>
		private static CheckUniqueDataParameters GetIndexDataParameters(ReferenceGateway referenceGateway, SelectQueryBuilder query, SelectQueryBuilder checkUniqueQuery, string checkUniqueAlias, Index index, object data, bool isTable, Dictionary<int, string> substituteValues = null)
		{
			DatabaseGateway database = referenceGateway.Database;
			ParameterGroup group = referenceGateway.Group;
			// Holds whether the server supports virtual columns, which decides whether normalized
			// field names may be used.
			var substitutionFunc = database.Features.IsSupported_VirtualColumns;

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(referenceGateway);
			Dictionary<int, ParameterInfo> parameters = GetIndexParameters(referenceGateway, index);
			// Records table groups already joined so each table is joined only once, however many
			// index parameters it holds.
			List<int> addedParameterGroupIds = new List<int>(index.Parameters.Count);

			CheckUniqueDataParameters updateData = CheckUniqueDataParameters.Create(database, group, index, data, isTable);
			// Falls back to the gateway's own alias for the group when PrepareFieldAlias returns
			// null.
			string checkFieldAlias = updateData.PrepareFieldAlias(group, checkUniqueAlias) ?? referenceGateway.Alias(group);
			string preparedFieldAlias = checkFieldAlias;
			SelectQueryBuilder preparedCheckUniqueQuery = updateData.PrepareCheckQuery(query, checkUniqueQuery);

			foreach (IndexParameter indexParameter in index.Parameters)
			{
				ParameterGroup indexParameterGroup = group;
				// Reset on every pass because a parameter from a joined table replaces the alias
				// with that table's alias.
				preparedFieldAlias = checkFieldAlias;
				string fieldName;
				string field;

				// A negative id stands for a system field: negating it gives the SystemFields
				// value whose column name is used.
				if (indexParameter.ParameterId < 0) // Для системных полей
				{
					var systemField = (SystemFields)(-indexParameter.ParameterId);
					fieldName = SystemFieldNames.GetName(systemField);
					field = referenceGateway.Field(preparedFieldAlias, fieldName);
					CheckUniqueDataParameter systemParameter = updateData.Add(indexParameter.ParameterId, ParameterTypeInfo.GetParameterType(systemField), false, fieldName, fieldName, field, false);

					Func<Query, ReferenceDataObject, EscapedValue> getValueFunc;
					switch (systemField)
					{
						case SystemFields.Parent:
							getValueFunc = (q, d) => q.Escape(d.ParentId);
							break;

						case SystemFields.Author:
							getValueFunc = (q, d) => q.Escape(d.AuthorId);
							break;

						case SystemFields.ContextId:
							getValueFunc = (q, d) => q.Escape(d.DesignContextId);
							break;

						case SystemFields.RevisionName:
							getValueFunc = (q, d) =>
							{
								// Fills in the data object's revision name when it is empty, so
								// the stored object changes as a side effect before the trimmed
								// value is escaped.
								d.SetRevisionNameIfEmpty();
								return q.Escape(d.RevisionName.Trim());
							};
							break;

						// Only Parent, Author, ContextId and RevisionName are accepted as system
						// index fields; any other throws.
						default:
							throw new InvalidOperationException($"Unsupported system index field ({systemField})");
					}

					systemParameter.GetValueFunc = getValueFunc;
					// System field values are never treated as null or empty.
					systemParameter.ValueIsNullOrEmptyFunc = (q, d) => false;
					systemParameter.ValueIsNullFunc = (q, d) => false;
					continue;
				}

				if (parameters.TryGetValue(indexParameter.ParameterId, out ParameterInfo parameterInfo) == false)
					throw new InvalidOperationException($"ParameterInfo #{indexParameter.ParameterId} not found");

				// A parameter owned by another group must belong to a Table group. That group is
				// inner-joined on ObjectId, Status and ClassId, so only its matching rows count.
				if (parameterInfo.GroupId != group.Key.Id) //Для объектов, созданных для присоединенных групп
				{
					ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(parameterInfo.GroupId, true);
					if (parameterGroup == null)
						throw new InvalidOperationException($"Group #{parameterInfo.GroupId} not found");
					if (parameterGroup.GroupType != ParameterGroupType.Table)
						throw new InvalidOperationException($"Unsupported group type for {parameterGroup}");

					indexParameterGroup = parameterGroup;
					preparedFieldAlias = referenceGateway.Alias(indexParameterGroup);
					if (addedParameterGroupIds.Contains(indexParameterGroup.Key.Id) == false)
					{
						Join join = preparedCheckUniqueQuery.AddJoin(indexParameterGroup, preparedFieldAlias, JoinType.Inner);
						join.On.AddTerm(checkFieldAlias, SystemFields.ObjectId, OperationType.Equal, indexParameterGroup, SystemFields.ObjectId);
						join.On.AddTerm(checkFieldAlias, SystemFields.Status, OperationType.Equal, indexParameterGroup, SystemFields.Status);
						join.On.AddTerm(checkFieldAlias, SystemFields.ClassId, OperationType.Equal, indexParameterGroup, SystemFields.ClassId);
						addedParameterGroupIds.Add(indexParameterGroup.Key.Id);
					}
				}
				// A normalized value column is used only off Oracle, when the parameter has a
				// normalized name and that column exists in the owning table.
				bool isValueField = database.DatabaseServer != DatabaseServerType.Oracle && !string.IsNullOrEmpty(parameterInfo.NormalizedFieldName)
					&& TableColumnsExistCache.Instance.CheckColumnExists(database, parameterInfo.GroupId == group.Key.Id ?
						group.TableName : indexParameterGroup.TableName, parameterInfo.NormalizedFieldName, true); //Для полей типа "значение текста"

				// The normalized column is chosen only if virtual columns are also supported;
				// otherwise the plain field name is used.
				fieldName = substitutionFunc && isValueField ? parameterInfo.NormalizedFieldName : parameterInfo.FieldName;
				// A default value that fails to parse for a table group is only logged; building
				// the parameter continues.
				if (indexParameterGroup.GroupType == ParameterGroupType.Table && database.TryParseDefaultValue(parameterInfo, () => referenceGateway.Field(preparedFieldAlias, SystemFields.Encoding), out _) == false)
					NLogHelper.Log.Warn(string.Format(Texts.ErrorDefaultParameterValueParsing, parameterInfo, parameterInfo.DefaultValue));
				field = referenceGateway.Field(preparedFieldAlias, fieldName);
				CheckUniqueDataParameter dataParameter = updateData.Add(parameterInfo, fieldName, field, isValueField);
				dataParameter.GetValueFunc = (q, d) =>
					{
						// For a missing parameter, a nullable one yields null; a non-nullable one
						// yields its parsed default, or throws if that cannot be parsed.
						Parameter parameter = d[parameterInfo.Key];
						if (parameter is null)
						{
                            NLogHelper.Log.Warn($"{string.Format(Texts.ParameterNotExistsInReferenceDataObject, parameterInfo)}", parameterInfo);
                            if (parameterInfo.Nullable == false)
                            {
                                if (database.TryParseDefaultValue(parameterInfo,
                                    () => referenceGateway.Field(preparedFieldAlias, SystemFields.Encoding),
                                    out EscapedValue defaultEscapedValue))
                                    return defaultEscapedValue;

                                throw new InvalidOperationException($"Parameter {parameterInfo} not found in data object");
                            }
                            return null;
                        }

                        string substitutionValue = null;
                        // A substitute value for the parameter id takes precedence over the
                        // object's own value.
                        if (substituteValues?.TryGetValue(parameter.ParameterId, out substitutionValue) ?? false)
                            return q.Escape(substitutionValue, parameterInfo, true, false, false);
                        // String values are trimmed before escaping, so values differing only by
                        // surrounding spaces compare equal.
                        if (parameter.Value != null && ParameterTypeInfo.IsString(parameterInfo.ParameterType))
                            return q.Escape(parameter.Value.ToString().Trim(), parameterInfo, true, false, false);
                        return q.Escape(parameter.Value, parameterInfo, true, false, false);
					};

				dataParameter.ValueIsNullOrEmptyFunc = (q, d) =>
					{
						Parameter parameter;
						if (TryGetParameter(d, parameterInfo, out parameter) == false)
							return true;

						// Only a null DateTime or a null or empty string counts as empty; a null
						// value of another type does not, though ValueIsNullFunc still reports it
						// as null.
						if (ParameterTypeInfo.IsDateTime(parameterInfo.ParameterType) && parameter.Value is null || ParameterTypeInfo.IsString(parameterInfo.ParameterType) && string.IsNullOrEmpty(parameter.Value?.ToString()))
							return true;

						return false;
					};

				dataParameter.ValueIsNullFunc = (q, d) =>
					{
						Parameter parameter;
						if (TryGetParameter(d, parameterInfo, out parameter) == false)
							return true;

						return parameter.Value is null;
					};

				dataParameter.GetClobValueFunc = (q, d) =>
				{
					Parameter parameter;
					if (TryGetParameter(d, parameterInfo, out parameter) == false)
						return string.Empty;

					// Returns an empty string both for a missing parameter and for a null or empty
					// value.
					return string.IsNullOrEmpty(parameter.Value?.ToString()) ? string.Empty : (string)q.Escape(parameter.Value.ToString());
				};
			}

			return updateData;
		}

		/// <summary>
		/// A missing parameter is logged only at Trace level here, while GetValueFunc logs the same
		/// case as a warning.
		/// </summary>
		private static bool TryGetParameter(ReferenceDataObject d, ParameterInfo parameterInfo, out Parameter parameter)
		{
			parameter = d[parameterInfo.Key];
			if (parameter is null)
			{
				NLogHelper.Log.Trace($"{string.Format(Texts.ParameterNotExistsInReferenceDataObject, parameterInfo)}", parameterInfo);
				return false;
			}
			return true;
		}
		#endregion
	}
}
