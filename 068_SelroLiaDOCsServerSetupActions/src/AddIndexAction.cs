/*
 * Creates an index that the stored table structure model already defines, looking it up by table
 * name, category and index name. The table structure is read first, then the index is found by
 * exact, case-sensitive name. If either is missing, an InvalidOperationException is thrown.
 * Creation is skipped when the index already exists.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class AddIndexAction : SetupAction
	{
		private readonly string _tableCategory;
		private readonly string _tableName;
		private readonly string _indexName;

		/// <summary>
		/// The chained constructor has already set the category from the string name. This body
		/// replaces it with the category looked up from the enum value.
		/// </summary>
		public AddIndexAction(SystemTables table, string indexName) :
			this(table.EnumToString(), indexName)
		{
			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
		}

		public AddIndexAction(string table, string indexName)
		{
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(indexName, nameof(indexName));

			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
			_tableName = table;
			_indexName = indexName;
		}

		/// <summary>
		/// When true, creation goes through TryExecuteNonQuery and the action returns without the
		/// rethrow path of ExecuteNonQuery; false by default.
		/// </summary>
		public bool IgnoreErrors
		{
			get;
			set;
		}

		protected override void Run(DatabaseSession session)
		{
			TableInfo tableInfo =
				TableInfoReader.Read(Database, _tableName, _tableCategory)
				?? throw new InvalidOperationException($"The structure of the table '{_tableName}' is not found.");

			IndexInfo indexInfo =
				tableInfo.Indexes.Find(i => i.Name == _indexName);

			if (indexInfo == null)
			{
				throw new InvalidOperationException($"Cannot find index '{_indexName}' for table '{_tableName}'");
			}

			CreateIndexQueryBuilder createIndexQuery =
				CreateIndexQueryBuilder
					.Create(tableInfo, indexInfo, Database);
			createIndexQuery.SkipCreateIfIndexExists = true;

			if (IgnoreErrors)
			{
				createIndexQuery
					.TryExecuteNonQuery();
				return;
			}

			createIndexQuery.ExecuteNonQuery();
		}

		public override bool Visible =>
			false;

		public override string ActionComment =>
			string.Format(
				Strings.Texts.AddIndexAction,
				_indexName,
				_tableName);
	}
}
