/*
 * Alters one column of a system table to match its stored structure description. Run reads the
 * table description and finds the field. It then queues into one batch an optional drop of the
 * column's default constraint, the column change, the re-creation of that constraint and the
 * field's indexes. After the batch runs, it marks the column as existing in the shared column
 * cache. The constraint steps apply only on SQL Server; on other servers the batch holds just the
 * column change and the indexes.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Helpers;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, которое изменяет поле в таблице системы
	/// </summary>
	public class AlterSystemTableFieldAction : SetupAction
	{
		/// <summary>
		/// Chains to the string constructor for its checks, then replaces the table category with
		/// the one looked up from the enum value.
		/// </summary>
		public AlterSystemTableFieldAction(SystemTables table, string fieldName) : this(table.EnumToString(), fieldName)
		{
			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
		}

		public AlterSystemTableFieldAction(SystemTables table, Enum fieldName) : this(table.EnumToString(), fieldName.EnumToString())
		{
			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
		}

		/// <summary>
		/// Throws when either name is null or empty; here the category is looked up from the table
		/// name text.
		/// </summary>
		public AlterSystemTableFieldAction(string table, string fieldName)
		{
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(table, nameof(table));
			ArgumentsValidator.ThrowIfStringIsNullOrEmpty(fieldName, nameof(fieldName));

			_tableCategory = TableCategoryReader.GetTableCategoryName(table);
			_tableName = table;
			_fieldName = fieldName;
		}

		protected override void Run(DatabaseSession session)
		{
			// A missing table description stops the action before any query is built.
			var tableInfo = TableInfoReader.Read(Database, _tableName, _tableCategory) ?? throw new InvalidOperationException($"The structure of the table '{_tableName}' is not found.");

			// Field names match ignoring case, so a requested "STATUS" finds a described field
			// "Status"; the described name is the one later used for the cache check and the
			// indexes.
			var fieldInfo = tableInfo.Fields.Find(f => string.Equals(f.Name, _fieldName, StringComparison.OrdinalIgnoreCase)) ?? throw new NullReferenceException($"Field '{_fieldName}' not found in file '{_tableName}'");

			// Only an existing column with a named default constraint needs this.
			// For a column without a constraint, the change is made directly.
			var needToBeDefaultConstraintDropped = TableColumnsExistCache.Instance.CheckColumnExists(Database, _tableName, fieldInfo.Name, true) && !string.IsNullOrEmpty(fieldInfo.DefaultConstraint);

			var batch = new Batch(Database);

			if (needToBeDefaultConstraintDropped)
			{
				AppendDropDefaultConstraintQuery(batch);
			}

			AppendModifyFieldQuery(tableInfo, fieldInfo, batch);

			if (needToBeDefaultConstraintDropped)
			{
				AppendAddDefaultConstraintQuery(batch, fieldInfo.DefaultConstraint, fieldInfo.DefaultValue);
			}

			AppendAddFieldIndexes(tableInfo, fieldInfo.Name, batch);

			// Every queued query is sent only here; nothing reaches the database before this call.
			batch.Execute();

			//Добавление поля в таблицу приводит к изменению кэша, так как все поля заранее закэшированы. 
			//Поэтому изменяем его вручную. Иначе возникнет исключение при обращении к полю в других экшенах
			TableColumnsExistCache.Instance.SetColumnExists(Database, _tableName, _fieldName, true);
		}

		private void AppendAddFieldIndexes(TableInfo tableInfo, string fieldName, Batch batch)
		{
			tableInfo.AppendTableFieldIndexes(batch, Database, fieldName, true);
		}

		private void AppendAddDefaultConstraintQuery(Batch batch, string defaultConstraintName, string defaultValue)
		{
			//Default constraint создаётся на SQL Server
			if (Database.DatabaseServer != DatabaseServerType.SqlServer)
			{
				return;
			}

			var constraintQuery = new AddDefaultConstraintQueryBuilder(_tableName, _fieldName, defaultConstraintName, defaultValue, Database);
			batch.AddQuery(constraintQuery);
		}

		private void AppendDropDefaultConstraintQuery(Batch batch)
		{
			//Default constraint создаётся на SQL Server
			if (Database.DatabaseServer != DatabaseServerType.SqlServer)
			{
				return;
			}

			var constraintQuery = new DropDefaultConstraintQueryBuilder(_tableName, _fieldName, Database);
			batch.AddQuery(constraintQuery);
		}

		private void AppendModifyFieldQuery(TableInfo tableInfo, FieldInfo fieldInfo, Batch batch)
		{
			var isSqlServer = Database.DatabaseServer == DatabaseServerType.SqlServer;
			var query = new AlterFieldQueryBuilder(tableInfo.Name, fieldInfo, Database)
			{
				Add = false
			};

			// On SQL Server the default is handled by the separate drop and re-add queries, so it
			// is cleared from the alter itself; other servers keep it in the alter.
			if (isSqlServer)
			{
				//Нельзя добавлять DEFAULT constraint при смене колонки
				query.DefaultValue = null;
			}

			batch.AddQuery(query);
		}

		public override bool Visible => false;

		/// <summary>
		/// The format receives the field name first and the table name second.
		/// </summary>
		public override string ActionComment => string.Format(ServerResources.Strings.Texts.AlterSystemTableFieldAction, _fieldName, _tableName);

		#region Modifying field properties

		/// <summary>
		/// Set only in the constructors and read by Run and the query-building helpers.
		/// </summary>
		private readonly string _fieldName;
		private readonly string _tableName;
		private readonly string _tableCategory;

		#endregion
	}
}
