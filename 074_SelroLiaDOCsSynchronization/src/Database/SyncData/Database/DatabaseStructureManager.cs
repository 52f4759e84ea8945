using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.Synchronization.ContractDescriptions.Structures;
using SelroLia.DOCs.Synchronization.Resources;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.Database.SyncData.Database
{
	/// <summary>
	/// Предоставляет доступ к структурам таблиц и их полей.
	/// </summary>
	public static class DatabaseStructureManager
	{
		#region Static Methods

		/// <summary>
		/// Возвращает данные о таблицах, как о возможных внешних ссылках.
		/// </summary>
		/// <param name="schema">Схема базы данных.</param>
		/// <returns>Внешние объекты с колонками, которые представляют внешние ссылки.</returns>
		public static IEnumerable<ExternalDataObject> GetExternalReferences(DatabaseInfo schema)
		{
			if (schema == null)
			{
				return null;
			}

			// The display name comes from a naming function specific to the source, while the raw
			// table name is kept as the key.
			var nameFunc = DatabaseAdapterHelper.GetNameFunc(schema);

			return schema.Tables
				.Select(t => new ExternalDataObject(nameFunc(t.Name), t.Name, t))
				.OrderBy(obj => obj.Name);
		}

		/// <summary>
		/// Возвращает данные о колонках, как о возможных внешних параметрах.
		/// </summary>
		/// <param name="schema">Схема базы данных.</param>
		/// <param name="externalReferenceValue">Внешняя ссылка.</param>
		/// <param name="externalClassValues">Внешние классы</param>
		/// <returns>Внешние объекты с колонками, которые представляют внешние параметры.</returns>
		public static IEnumerable<ExternalDataObject> GetExternalParameters(DatabaseInfo schema, String externalReferenceValue, IEnumerable<string> externalClassValues)
		{
			if (schema == null)
			{
				return null;
			}

			// If no table reference is given, the first class value is used; this throws when the
			// class list is null.
			string tableName = !String.IsNullOrEmpty(externalReferenceValue) ? externalReferenceValue : externalClassValues.FirstOrDefault();
			var table = DatabaseContractHelper.FindTable(schema, tableName);

			if (table == null)
			{
				return null;
			}

			var result = table.Fields
				.Select(f => new ExternalDataObject(f.Name, f.Name, f))
				.OrderBy(obj => obj.Name);

			// DBF tables gain a synthetic ROW_NUMBER integer column so rows can be addressed by
			// position.
			if (DatabaseAdapterHelper.IsDbfDatabase(schema))
			{
				var rowNumberField = new ExternalDataObject(
					Strings.Texts.RowNumberField,
					"ROW_NUMBER",
					new FieldInfo(
						"ROW_NUMBER",
						SqlMapper.Databases.DataTypes.Int32,
						false,
						0,
						0,
						null,
						null));

				// Union places the synthetic column after the sorted real columns and removes
				// duplicates.
				return result.Union(new[] { rowNumberField });
			}

			return result;
		}

		/// <summary>
		/// Возвращает данные о колонках, как о возможных внешних ссылках на ключи.
		/// </summary>
		/// <param name="schema">Схема базы данных.</param>
		/// <param name="externalReferenceValue">Внешняя ссылка.</param>
		/// <param name="externalRelationValue">Данные о внешней ссылке связки.</param>
		/// <returns>Внешние объекты с колонками, которые представляют внешние ссылки на ключи.</returns>
		public static IEnumerable<ExternalDataObject> GetExternalRelationKeys(
			DatabaseInfo schema,
			String externalReferenceValue,
			String externalRelationValue)
		{
			if (schema == null)
			{
				return null;
			}

			// The relation table takes priority over the reference table when looking up relation
			// key columns.
			var tableName = !String.IsNullOrEmpty(externalRelationValue) ? externalRelationValue : externalReferenceValue;
			var table = DatabaseContractHelper.FindTable(schema, tableName);

			if (table == null)
			{
				return null;
			}

			return table.Fields
				.Select(f => new ExternalDataObject(f.Name, f.Name, f))
				.OrderBy(obj => obj.Name);
		}

		/// <summary>
		/// Возвращает данные о колонках как о возможных внешних группах иерархии смешанного типа.
		/// </summary>
		/// <param name="schema">Схема базы данных.</param>
		/// <param name="externalReferenceValue">Ссылка на таблицу.</param>
		/// <param name="externalClassValues">Ссылки на таблицы, представляющие типы объекта иерархии.</param>
		/// <param name="externalHierarchyLinkClass">Ссылка на таблицу, которая указывает на иерархию объектов, в пределах которой необходимо определить
		/// связки иерархии.</param>
		/// <returns>Внешние объекты с колонками, которые представляют внешние группы иерархии смешанного типа.</returns>
		public static IEnumerable<ExternalDataObject> GetExternalComplexHierarchyGroups(
			DatabaseInfo schema,
			String externalReferenceValue,
			IEnumerable<string> externalClassValues,
			String externalHierarchyLinkClass)
		{
			// The hierarchy link table, when given, overrides the reference table before the
			// columns are listed.
			if (!String.IsNullOrEmpty(externalHierarchyLinkClass))
			{
				externalReferenceValue = externalHierarchyLinkClass;
			}

			return GetExternalParameters(schema, externalReferenceValue, externalClassValues);
		}

		/// <summary>
		/// Возвращает данные если это таблица с группами, где группы состоят из объектов модели.
		/// </summary>
		/// <param name="schema">Схема базы данных.</param>
		/// <param name="externalReferenceValue">Внешняя ссылка.</param>
		/// <returns>Внешние объекты, которые представляют внешние группы иерархии смешанного типа.</returns>
		public static ExternalDataObject GetExternalComplexHierarchyGroup(DatabaseInfo schema, String externalReferenceValue)
		{
			if (schema == null)
			{
				return null;
			}

			var table = DatabaseContractHelper.FindTable(schema, externalReferenceValue);
			var nameFunc = DatabaseAdapterHelper.GetNameFunc(schema);

			return table != null ? new ExternalDataObject(nameFunc(table.Name), table.Name, table) : null;
		}

		#endregion
	}
}
