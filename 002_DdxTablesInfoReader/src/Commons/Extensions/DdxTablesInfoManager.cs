using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Structure.TableModel;
using DdxTablesInfoReader.Commons.Structure;

namespace DdxTablesInfoReader.Commons.Extensions
{
	/// <summary>
	/// Коллекция методов расширения ddx-данных.
	/// </summary>
	public static class DdxTablesInfoManager
	{
		/// <summary>
		/// Преобразование информации таблицы в простую структуру информации таблицы.
		/// </summary>
		/// <param name="tableInfo">Структура таблицы.</param>
		/// <returns>Описательная структура с информацией таблицы.</returns>
		public static SimpleParameterGroup Convert(this TableInfo tableInfo)
		{
			if (tableInfo == null)
			{
				throw new ArgumentNullException(nameof(tableInfo));
			}

			Int32 defaultSchemaVersion = Int32.Parse("13000");

			SimpleParameterGroup parameterGroup = new SimpleParameterGroup
			{
                Guid = Guid.NewGuid(),
                Caption = tableInfo.Name,
				TableName = tableInfo.Name,
				SchemaVersion = defaultSchemaVersion,
				Fields = new List<SimpleFieldInfo>(tableInfo.Fields?.Count ?? 0)
			};

			if (tableInfo.Fields == null)
			{
				return parameterGroup;
			}

			foreach (FieldInfo fieldInfo in tableInfo.Fields)
			{
				parameterGroup.Fields.Add(new SimpleFieldInfo
				{
					FieldName = fieldInfo.Name,
					Identity = fieldInfo.Identity,
					Length = fieldInfo.Length,
					Nullable = fieldInfo.Nullable,
					ParameterType = fieldInfo.Type
				});
			}

			if (tableInfo.Indexes != null)
			{
				tableInfo.Indexes.ForEach(index => parameterGroup.Indexes.Add(index.Name));
			}

			if (tableInfo.ForeignKeys != null)
			{
				tableInfo.ForeignKeys.ForEach(foreignKey => parameterGroup.ForeignKeys.Add(foreignKey.Name));
			}

			return parameterGroup;
		}

		/// <summary>
		/// Проверяет наличие информации группы параметров. В случае отсутствия добавляет в переданные табличные данные.
		/// В случае наличия, объединяет информацию таблиц и возвращает группу параметров с учетом версии схемы.
		/// </summary>
		/// <param name="ddxTables">Сведения из предварительной загрузки DDx-файлов.</param>
		/// <param name="parameterGroup">Наименование таблицы для добавления/проверки.</param>
		/// <returns>Сформированные параметры таблицы, а при наличии таблицы в составе данных, сформированные параметры группы параметров.</returns>
		public static SimpleParameterGroup AddParameterGroup(this DdxTablesInfo ddxTables, SimpleParameterGroup parameterGroup)
		{
			if (ddxTables == null)
			{
				throw new ArgumentNullException(nameof(ddxTables));
			}

			if (parameterGroup == null)
			{
				throw new ArgumentNullException(nameof(parameterGroup));
			}

			try
			{
				SimpleParameterGroup currentParameterGroup = ddxTables.ParameterGroupsCache.TryGetValue(parameterGroup.Guid, out SimpleParameterGroup findParameterGroup)
						? findParameterGroup
						: null;

				if (currentParameterGroup == null)
				{
					ddxTables.ParameterGroups.Add(parameterGroup);
					ddxTables.ParameterGroupsCache[parameterGroup.Guid] = parameterGroup;
					ddxTables.TablesParameterGroupCache[DdxTablesInfoSearchManager.GetTableNameKey(parameterGroup.TableName)] = parameterGroup;

					return parameterGroup;
				}

				if (currentParameterGroup.SchemaVersion >= parameterGroup.SchemaVersion)
				{
					currentParameterGroup.Merge(parameterGroup);
					parameterGroup = currentParameterGroup;
				}
				else
				{
					ddxTables.ParameterGroupsCache[parameterGroup.Guid] = parameterGroup;
					Int32 groupIndex = ddxTables.ParameterGroups.IndexOf(currentParameterGroup);
					if (groupIndex >= 0)
					{
						ddxTables.ParameterGroups[groupIndex] = parameterGroup;
					}
					else
					{
						ddxTables.ParameterGroups.Add(parameterGroup);
					}
					ddxTables.TablesParameterGroupCache[DdxTablesInfoSearchManager.GetTableNameKey(parameterGroup.TableName)] = parameterGroup;
					parameterGroup.Merge(currentParameterGroup);
				}

				return parameterGroup;
			}
			finally
            {
                parameterGroup.Indexes.ForEach(index => ddxTables.AddIndexName(index));
                parameterGroup.ForeignKeys.ForEach(foreignKey => ddxTables.AddForeignKeyName(foreignKey));
            }
		}

		/// <summary>
		/// Проверяет наличие информации элемента справочника. В случае отсутствия добавляет в переданные табличные данные.
		/// </summary>
		/// <param name="ddxTables">Сведения из предварительной загрузки DDx-файлов.</param>
		/// <param name="referenceGuid">Идентификатор справочника.</param>
		/// <param name="referenceDataObject">Элемент справочника для добавления/проверки.</param>
		public static void AddReferenceDataObject(this DdxTablesInfo ddxTables, Guid referenceGuid, ReferenceDataObject referenceDataObject)
		{
			if (ddxTables == null)
			{
				throw new ArgumentNullException(nameof(ddxTables));
			}

			if (referenceDataObject == null)
			{
				throw new ArgumentNullException(nameof(referenceDataObject));
			}

			ddxTables.ReferenceDataObjects.GetOrAdd(referenceGuid, () => new List<ReferenceDataObject>(256)).Add(referenceDataObject);
		}

		/// <summary>
		/// Очистка данных предварительной обработки DDx-файлов.
		/// </summary>
		/// <param name="ddxTables">Сведения из предварительной загрузки DDx-файлов.</param>
		public static void Clear(this DdxTablesInfo ddxTables)
		{
			if (ddxTables == null)
			{
				throw new ArgumentNullException(nameof(ddxTables));
			}

			ddxTables.ParameterGroups.Clear();
			ddxTables.ParameterGroupsCache.Clear();
			ddxTables.TablesParameterGroupCache.Clear();

			ddxTables.SequencesCache.Clear();
			ddxTables.IndexesCache.Clear();
			ddxTables.ForeignKeysCache.Clear();
		}

		/// <summary>
		/// Обновление кешей предварительно обработанных данных ddx-файлов.
		/// </summary>
		/// <param name="ddxTables">Предварительно обработанные данные ddx-файлов.</param>
		public static void RebuildDdxTablesInfoCaches(this DdxTablesInfo ddxTables)
		{
			if (ddxTables == null)
			{ 
				throw new ArgumentNullException(nameof(ddxTables));
			}

			ddxTables.ParameterGroups.RemoveAll(parameterGroup => parameterGroup.EmptyFields);

			ddxTables.ParameterGroupsCache = new Dictionary<Guid, SimpleParameterGroup>(ddxTables.ParameterGroups.Count);
			ddxTables.ParameterGroups.ForEach(parameterGroup => 
			{
				ddxTables.ParameterGroupsCache[parameterGroup.Guid] = parameterGroup;
				ddxTables.TablesParameterGroupCache[DdxTablesInfoSearchManager.GetTableNameKey(parameterGroup.TableName)] = parameterGroup;
			});


			ddxTables.SequencesCache = new Dictionary<String, String>(ddxTables.Sequences.Count);
			ddxTables.Sequences.ForEach(sequence => ddxTables.CacheSequenceName(sequence));

			ddxTables.IndexesCache = new Dictionary<String, String>(ddxTables.Indexes.Count);
			ddxTables.Indexes.ForEach(index => ddxTables.CacheIndexName(index));

			ddxTables.ForeignKeysCache = new Dictionary<String, String>(ddxTables.ForeignKeys.Count);
			ddxTables.ForeignKeys.ForEach(foreignKey => ddxTables.CacheForeignKeyName(foreignKey));
		}

		/// <summary>
		/// Обновление кешей предварительно обработанных данных ddx-файлов в кеше.
		/// </summary>
		/// <param name="ddxTablesInfoCache">Кеш предварительно обработанных данных ddx-файлов.</param>
		public static void RebuildCaches(this DdxTablesInfoCache ddxTablesInfoCache)
		{
			ddxTablesInfoCache?.Tables?.ForEach(tables => RebuildDdxTablesInfoCaches(tables));
		}
	}
}
