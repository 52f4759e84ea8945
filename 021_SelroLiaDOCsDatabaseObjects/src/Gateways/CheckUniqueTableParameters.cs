/*
 * Checks a batch of reference objects for unique-index conflicts in one pass. Execute drops
 * objects with empty values for conditionally checked index parameters and copies the rest into an
 * in-memory table. It reports duplicates inside the batch itself, then adds key columns to the
 * table. The table is inner-joined into the query as constant rows aliased cv, so the database
 * returns stored objects that collide with a batch row. Both kinds of conflict go into one error
 * list. ReadKey maps each returned row back to a batch object through the cv key columns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Представляет параметры запроса на проверку уникальности объекта на основе пакета.    
	/// </summary>
	/// <remarks>
	/// Создается временная таблица с наборами данных для всех объектов проверяемой выборки.
	/// Для проверки уникальности создается подзапрос с соединением по данной временной таблице
	/// Такой подход позволяет проверять уникальность для списков объектов.
	/// </remarks>
	internal sealed class CheckUniqueTableParameters : CheckUniqueDataParameters
	{
		/// <summary>
		/// Names the in-memory table and the joined row set, and prefixes the key aliases that
		/// ReadKeyOrdinals looks up.
		/// </summary>
		private const String _valuesTableAlias = "cv";

		public CheckUniqueTableParameters(DatabaseGateway database, ParameterGroup group, Index index, Object data)
			: base(database, group, index, data)
		{
		}

		#region CheckUniqueDataParameters

		public override List<UniqueIndexCheckError> Execute(SelectQueryBuilder query, SelectQueryBuilder checkUniqueQuery)
		{
			Boolean isObjectsList = Group.IsObjectsList;
			var objectsData = (ReferenceDataObjectCollection)Data;

			// Objects are dropped when they have a missing or empty value for an index parameter
			// with CheckDefaultValue false. They are removed from the Data collection itself, not
			// from a copy. An object lacking the parameter counts as empty, while one with null
			// Parameters is kept.
			if (Index.Parameters.Exists(idx => !idx.CheckDefaultValue))
			{
				var invalidObjectIndexes = new List<Int32>();

				for (int i = 0; i < objectsData.Count; i++)
				{
					var canCheckUniqueness = true;
					foreach (var indexParam in Index.Parameters.Where(idx => !idx.CheckDefaultValue))
					{
						var hasCheckUniqueDataParameter = Parameters.Exists(p => p.ParameterId == indexParam.ParameterId && p.ParameterId > 0 && objectsData[i].Parameters != null &&
							string.IsNullOrEmpty(objectsData[i].Parameters.FirstOrDefault(prm => prm.ParameterId == indexParam.ParameterId)?.Value?.ToString()));

						canCheckUniqueness = canCheckUniqueness && !hasCheckUniqueDataParameter;
					}

					if (!canCheckUniqueness)
					{
						invalidObjectIndexes.Add(i);
					}
				}

				// Removal runs from the highest index down so that earlier indexes stay valid.
				// With invalid indexes [1, 3], removing 3 and then 1 hits the right objects,
				// whereas removing 1 first would shift the former 3 to 2.
				for (int i = invalidObjectIndexes.Count - 1; i >= 0; i--)
				{
					objectsData.RemoveAt(invalidObjectIndexes[i]);
				}
			}

			// With nothing left to check, no table or query is built.
			if (objectsData.Count == 0)
			{
				return new List<UniqueIndexCheckError>();
			}

			DynamicDataTable dataTable = FillDataTable(objectsData);
			// Duplicates within the batch are found in memory before any query, with strings
			// compared case-insensitively; each group holds the row indexes that share one set of
			// values.
			ICollection<ICollection<int>> duplicateRows = dataTable.FindDuplicateRowsWithGrouping(out int duplicateRowsCount, StringComparison.OrdinalIgnoreCase);
			List<UniqueIndexCheckError> errors = new List<UniqueIndexCheckError>(duplicateRowsCount);

			foreach (ICollection<int> rowIndexesGroup in duplicateRows)
			{
				ReferenceDataObject firstObject = objectsData[rowIndexesGroup.ElementAt(0)];

				//Сравнение с первым из дубликатов нужно для того чтобы получить ошибки, которые связывают группы дубликатов
				//Например в данных abcdba, индексы 0,2,5 попадут в одну группу с ключом 0, а индексы [1;false] и [3;true] - [3;true] будет обработан позже
				//для [3;true] можно не искать дубликаты, т.к информация о том, что он является дубликатом уже есть
				foreach (int rowIndex in from rowIndex in rowIndexesGroup let duplicateData = objectsData[rowIndex] where firstObject.Key.Guid != duplicateData.Key.Guid select rowIndex)
				{
					// Each other member of the group is reported against the group's first object;
					// a member with the first object's Guid is the same object listed again and is
					// skipped.
					ReferenceDataObject duplicateData = objectsData[rowIndex];
					AddError(errors, duplicateData.Key, firstObject.Key.Id, firstObject.Key.Guid, 0, 0, true);
				}
			}

			// Key columns are inserted at position 0 after the value columns exist, giving
			// s_ObjectID, s_Guid, then the parameter columns. For object lists, s_MasterID goes in
			// front. masterIdColumn is always created but is only added to the table for lists.
			DynamicDataColumn<Guid> guidColumn = dataTable.InsertGuidColumn(0, "s_Guid");
			DynamicDataColumn<Int32> objectIdColumn = dataTable.InsertInt32Column(0, "s_ObjectID");
			var masterIdColumn = new Int32DynamicDataColumn("s_MasterID", dataTable.Capacity);

			if (isObjectsList)
			{
				dataTable.Columns.Insert(0, masterIdColumn);
			}

			// Row i matches objectsData[i], so it receives that object's key and, for lists, its
			// MasterId.
			for (int i = 0; i < objectsData.Count; i++)
			{
				GuidKey key = objectsData[i].Key;
				objectIdColumn.SetValue(i, key.Id);
				guidColumn.SetValue(i, key.Guid);

				if (isObjectsList)
				{
					masterIdColumn.SetValue(i, objectsData[i].MasterId);
				}
			}

			// The outer query returns the cv key of each conflicting batch row, under the aliases
			// ReadKeyOrdinals later resolves.
			query.AddField(_valuesTableAlias, SystemFields.ObjectId, true);

			// On SQL Server the Guid column is wrapped in a cast to GUID but keeps the same alias,
			// so ReadKeyOrdinals finds it on every server.
			if (Database.DatabaseServer == DatabaseServerType.SqlServer)
			{
				string masterIdFieldName = Database.SystemFunctions.CastToGuid(Database.Naming.GetFieldName(_valuesTableAlias, SystemFields.Guid.EnumToString()));
				string masterIdFieldAlias = DatabaseEntityNameCreator.Alias(_valuesTableAlias, SystemFields.Guid);
				query.AddField(String.Empty, masterIdFieldName, masterIdFieldAlias);
			}
			else
			{
				query.AddField(_valuesTableAlias, SystemFields.Guid, true);
			}

			// The in-memory table becomes a constant row set joined as cv; the inner join keeps
			// only stored rows meeting the ON terms below.
			ConstantSelectQueryBuilder valuesTableSelect = ConstantSelectQueryBuilder.Create(query.Database, dataTable, true);
			Join join = query.AddJoinQuery(valuesTableSelect, _valuesTableAlias, JoinType.Inner);

			// Equal ObjectIds are excluded so a stored object does not match its own batch row.
			// For object lists, matches are also limited to the same MasterId, so uniqueness
			// applies within one master.
			join.On.AddTerm(Group, SystemFields.ObjectId, OperationType.NotEqual, _valuesTableAlias, SystemFields.ObjectId);

			if (isObjectsList)
			{
				join.On.AddTerm(Group, SystemFields.MasterId, OperationType.Equal, _valuesTableAlias, SystemFields.MasterId);
			}

			foreach (CheckUniqueDataParameter checkUniqueDataParameter in Parameters)
			{
				// The value is a qualified cv column name rather than a literal, which is why no
				// null-check delegates are supplied.
				string value = Database.Naming.GetFieldName(_valuesTableAlias, checkUniqueDataParameter.OriginalFieldName);
				var context = new CheckUniqueTableParametersContext(Database, checkUniqueDataParameter, value, null, null);
				AddParameterTerm(checkUniqueDataParameter, join.On, context);
			}

			// Database conflicts are appended to the list that already holds the in-batch
			// duplicates.
			ReadErrors(errors, query);

			return errors;
		}

		public override string PrepareFieldAlias(ParameterGroup reference, String alias)
		{
			return null;
		}

		/// <summary>
		/// Returns the common query itself, matching Execute, which puts the parameter terms into
		/// the join of query instead of a separate subquery.
		/// </summary>
		public override SelectQueryBuilder PrepareCheckQuery(SelectQueryBuilder commonQuery, SelectQueryBuilder termQuery)
		{
			return commonQuery;
		}

		#endregion

		/// <summary>
		/// Creates one column per check parameter, sized to the batch, and fills system fields and
		/// ordinary parameters separately; TrimStringColumnsValues runs after both fills so it
		/// covers every column.
		/// </summary>
		private DynamicDataTable FillDataTable(ReferenceDataObjectCollection objectsData)
		{
			var dataTable = new DynamicDataTable(_valuesTableAlias)
			{
				RowCount = objectsData.Count,
				Capacity = objectsData.Count
			};

			var systemParameterColumns = new Dictionary<SystemFields, DynamicDataColumn>();
			var parameterColumns = new Dictionary<Int32, DynamicDataColumn>();

			foreach (CheckUniqueDataParameter checkUniqueDataParameter in Parameters)
			{
				DynamicDataColumn dataColumn = dataTable.CreateColumn(checkUniqueDataParameter.OriginalFieldName, checkUniqueDataParameter.ParameterType, checkUniqueDataParameter.Nullable);

				// A negative ParameterId encodes a system field as its negated enum value: -5
				// becomes (SystemFields)5. Dictionary.Add throws if two check parameters resolve
				// to the same key.
				if (checkUniqueDataParameter.ParameterId < 0) //System parameter
				{
					var systemField = (SystemFields)(-checkUniqueDataParameter.ParameterId);
					systemParameterColumns.Add(systemField, dataColumn);
				}
				else
				{
					parameterColumns.Add(checkUniqueDataParameter.ParameterId, dataColumn);
				}
			}

			if (systemParameterColumns.Count > 0)
			{
				FillSystemParameters(objectsData, systemParameterColumns);
			}

			if (parameterColumns.Count > 0)
			{
				FillParameters(objectsData, parameterColumns);
			}

			dataTable.TrimStringColumnsValues();

			return dataTable;
		}

		/// <summary>
		/// Only ParentId, AuthorId, RevisionName and DesignContextId can be filled; any other
		/// system field throws NotSupportedException.
		/// </summary>
		private static void FillSystemParameters(ReferenceDataObjectCollection objectsData, Dictionary<SystemFields, DynamicDataColumn> systemParameterColumns)
		{
			foreach (KeyValuePair<SystemFields, DynamicDataColumn> keyValuePair in systemParameterColumns)
			{
				switch (keyValuePair.Key)
				{
					case SystemFields.ParentId:
						{
							var column = (DynamicDataColumn<Int32>)keyValuePair.Value;

							for (int i = 0; i < objectsData.Count; i++)
							{
								column.SetValue(i, objectsData[i].ParentId);
							}
						}
						break;

					case SystemFields.AuthorId:
						{
							var column = (DynamicDataColumn<Int32>)keyValuePair.Value;

							for (int i = 0; i < objectsData.Count; i++)
							{
								column.SetValue(i, objectsData[i].AuthorId);
							}
						}
						break;

					case SystemFields.RevisionName:
						{
							var column = (DynamicDataColumn<String>)keyValuePair.Value;

							for (int i = 0; i < objectsData.Count; i++)
							{
								ReferenceDataObject dataObject = objectsData[i];
								// The revision name is set on the object first when empty, so the
								// table and the object hold the same value; this changes the
								// object itself.
								dataObject.SetRevisionNameIfEmpty();
								column.SetValue(i, dataObject.RevisionName);
							}
						}
						break;

					case SystemFields.DesignContextId:
						{
							var column = (DynamicDataColumn<Int32>)keyValuePair.Value;

							for (int i = 0; i < objectsData.Count; i++)
							{
								column.SetValue(i, objectsData[i].DesignContextId);
							}
						}
						break;

					default:
						throw new NotSupportedException(keyValuePair.Key.EnumToString());
				}
			}
		}

		/// <summary>
		/// Parameters without a column are ignored. If an object lists the same ParameterId twice,
		/// the later value overwrites the earlier one in that row.
		/// </summary>
		private static void FillParameters(ReferenceDataObjectCollection objectsData, Dictionary<Int32, DynamicDataColumn> parameterColumns)
		{
			for (int i = 0; i < objectsData.Count; i++)
			{
				foreach (Parameter parameter in objectsData[i].Parameters)
				{
					if (parameterColumns.TryGetValue(parameter.ParameterId, out var column))
					{
						column.SetDataValue(i, parameter.DataValue);
					}
				}
			}
		}

		#region CheckUniqueDataParameters implementation

		protected override int[] ReadKeyOrdinals(SelectQueryBuilder query, DbDataReader reader)
		{
			int keyColumnOrdinal = reader.GetOrdinal(DatabaseEntityNameCreator.Alias(_valuesTableAlias, SystemFields.ObjectId));
			int guidColumnOrdinal = reader.GetOrdinal(DatabaseEntityNameCreator.Alias(_valuesTableAlias, SystemFields.Guid));

			return new[] { keyColumnOrdinal, guidColumnOrdinal };
		}

		protected override GuidKey ReadKey(DbDataReader reader, Int32[] keyOrdinals)
		{
			// The key returned is that of the batch row in the conflict, not that of the stored
			// object it collided with.
			return new GuidKey(reader.GetInt32(keyOrdinals[0]), reader.GetGuid(keyOrdinals[1]));
		}

		#endregion

		/// <summary>
		/// Values are cv column references, so the context reports itself as a packet, has no
		/// escaped empty-string substitute, and returns the column name as both value and search
		/// value.
		/// </summary>
		private class CheckUniqueTableParametersContext : CheckUniqueDataParametersContext<String>
		{
			public CheckUniqueTableParametersContext(DatabaseGateway database, CheckUniqueDataParameter checkUniqueDataParameter, String value, Func<CheckUniqueDataParameter, Boolean> valueIsNullOrEmptyFunc, Func<CheckUniqueDataParameter, Boolean> valueIsNullFunc)
				: base(database, checkUniqueDataParameter, value, valueIsNullOrEmptyFunc, valueIsNullFunc)
			{
			}

			#region CheckUniqueDataParametersContext

			public override Boolean IsPacket
			{
				get { return true; }
			}

			public override Func<String> EscapedEmptyStringIfNullFunc
			{
				get { return null; }
			}

			public override String StringValue
			{
				get { return GetSearchValue(); }
			}

			public override String StringSearchValue
			{
				get { return GetSearchValue()?.ToString(); }
			}

			/// <summary>
			/// On Oracle a NULL column falls back to the escaped empty-string value, matching
			/// GetNormalizedValue, so that two NULLs compare equal.
			/// </summary>
			protected override String GetParameterFieldName(String normalizedParameter)
			{
				if (!IsOracle)
					return normalizedParameter;

				return SystemFunctions.IsNull(normalizedParameter, Database.Escape(Database.ValuesManager.BasicEmptyStringValue));
			}

			/// <summary>
			/// On Oracle the value side is also trimmed and upper-cased before the same NULL
			/// fallback is applied.
			/// </summary>
			protected override String GetNormalizedValue(String searchValue)
			{
				if (!IsOracle)
					return searchValue;

				return SystemFunctions.IsNull(SystemFunctions.Upper(SystemFunctions.Trim(searchValue)), Database.Escape(Database.ValuesManager.BasicEmptyStringValue));
			}

			#endregion
		}
	}
}
