/*
 * Removes one column from a table. First a DropColumnObjects stored procedure call is built with
 * the escaped table and field names, and it runs on every server except PostgreSQL. Then the
 * column is dropped. Finally the shared column-existence cache is marked so that it treats the
 * column as gone. A rollback hook clears that cache entry again if the transaction is undone.
 */
#region Usings


using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

#endregion

namespace SelroLia.DOCs.ServerSetup.Actions
{
/// <summary>
/// Действие по удалению столбца в системной таблице
/// </summary>
public class DeleteSystemTableFieldAction : SetupAction
{
	#region Поля
	
	private readonly string _tableName;
	private readonly string _fieldName;
	
	#endregion

	#region Открытые конструкторы
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="table">Имя таблицы</param>
	/// <param name="fieldName">Имя удаляемого поля</param>
	public DeleteSystemTableFieldAction(SystemTables table, string fieldName)
	{
		_tableName = table.EnumToString();
		_fieldName = fieldName;
	}

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="table">Имя таблицы</param>
	/// <param name="fieldName">Имя удаляемого поля</param>
	public DeleteSystemTableFieldAction(string table, string fieldName)
	{
		_tableName = table;
		_fieldName = fieldName;
	}
	#endregion

	#region Закрытые методы

	/// <inheritdoc />
	protected override void Run(DatabaseSession session)
	{
		var dropColumnTextQuery = new StoredProcedureBuilder(DatabaseObjects.StoredProcedures.DropColumnObjects, Database);
		
		// Both names are escaped by the builder before they are passed as procedure parameters.
		dropColumnTextQuery.SetParameters(dropColumnTextQuery.Escape(_tableName), dropColumnTextQuery.Escape(_fieldName));

		// On PostgreSQL the procedure is built but never executed.
		if (this.Database.DatabaseServer != DatabaseServerType.PostgreSql)
		{
			dropColumnTextQuery.ExecuteNonQuery();
		}

		// The column drop comes after the procedure, so on the other servers the procedure has
		// already run when the column goes.
		new DropFieldQueryBuilder(Table(_tableName), Field(_fieldName), this.Database)
			.ExecuteNonQuery();
		// The cache is updated right away, so later checks in this run see the column as absent
		// without querying the database.
		TableColumnsExistCache.Instance.SetColumnExists(this.Database, _tableName, _fieldName, false);
		// On rollback the column comes back, so the cache entry is removed and no longer claims
		// that the column is absent.
		Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, _tableName, _fieldName));
	}

	#endregion

	#region Открытые свойства

	/// <inheritdoc/>
	public override bool Visible
	{
		get { return false; }
	}

	/// <inheritdoc />
	public override string ActionComment => string.Format(Strings.Texts.DeleteSystemTableFieldAction, _fieldName, _tableName);

	#endregion
}
}
