using System;
using System.Collections.Generic;
using DdxTablesInfoReader.Commons.Structure;

namespace DdxTablesInfoReader.Commons.Extensions
{
	/// <summary>
	/// Коллекция методов расширения поиска по предварительно обработанным данным ddx-файлов.
	/// </summary>
	public static class DdxTablesInfoSearchManager
	{
		#region Методы

		/// <summary>
		/// Получить ключ наименования таблицы.
		/// </summary>
		/// <param name="tableName">Наименование таблицы.</param>
		/// <returns>Ключ наименования таблицы.</returns>
		public static String GetTableNameKey(this String tableName)
		{
			return tableName.Trim().ToUpperInvariant();
		}

		/// <summary>
		/// Поиск во множестве данных предварительно обработанных ddx-файлов по идентификатору группы параметров.
		/// </summary>
		/// <param name="ddxTables">Множество предварительно обработанных ddx-файлов.</param>
		/// <param name="parameterGroupGuid">Идентификатор группы параметров.</param>
		/// <returns>Найденная группа параметров или null.</returns>
		public static SimpleParameterGroup FindParameterGroup(this DdxTablesInfo ddxTables, Guid parameterGroupGuid)
		{
			if (ddxTables == null)
			{
				throw new ArgumentNullException(nameof(ddxTables));
			}

			if (parameterGroupGuid == Guid.Empty)
			{
				throw new ArgumentNullException(nameof(parameterGroupGuid));
			}

			return ddxTables.ParameterGroupsCache.TryGetValue(parameterGroupGuid, out SimpleParameterGroup parameterGroup)
				? parameterGroup
				: null;
		}

		/// <summary>
		/// Поиск во множестве данных предварительно обработанных ddx-файлов по наименованию таблицы.
		/// </summary>
		/// <param name="ddxTables">Множество предварительно обработанных ddx-файлов.</param>
		/// <param name="tableName">Наименование таблицы.</param>
		/// <returns>Найденная группа параметров или null.</returns>
		public static SimpleParameterGroup FindParameterGroup(this DdxTablesInfo ddxTables, String tableName)
		{
			if (ddxTables == null)
			{
				throw new ArgumentNullException(nameof(ddxTables));
			}

			if (String.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			String tableNameKey = DdxTablesInfoSearchManager.GetTableNameKey(tableName);

			return ddxTables.TablesParameterGroupCache.TryGetValue(tableNameKey, out SimpleParameterGroup parameterGroup)
				? parameterGroup
				: null;
		}

		/// <summary>
		/// Получение полей таблицы по наименованию таблицы из предварительно обработанных ddx-файлов данных.
		/// </summary>
		/// <param name="ddxTables">Множество предварительно обработанных ddx-файлов.</param>
		/// <param name="tableName">Наименование таблицы.</param>
		/// <returns>Поля таблицы.</returns>
		public static List<SimpleFieldInfo> FindGroupFields(this DdxTablesInfo ddxTables, String tableName)
		{
			return ddxTables.FindParameterGroup(tableName)?.Fields;
		}

		/// <summary>
		/// Получение полей таблицы по идентификатору таблицы из предварительно обработанных ddx-файлов данных.
		/// </summary>
		/// <param name="ddxTables">Множество предварительно обработанных ddx-файлов.</param>
		/// <param name="parameterGroupGuid">Идентификатор таблицы.</param>
		/// <returns>Поля таблицы.</returns>
		public static List<SimpleFieldInfo> FindGroupFields(this DdxTablesInfo ddxTables, Guid parameterGroupGuid)
		{
			return ddxTables.FindParameterGroup(parameterGroupGuid)?.Fields;
		}

		#endregion
	}
}
