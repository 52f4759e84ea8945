using System;
using System.Linq;

using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
/// <summary>
/// Действие по удалению таблиц
/// </summary>
public sealed class DeleteTablesAction : SetupAction
{
	private readonly string[] _tableNames;

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableNames">Имена удаляемых таблиц</param> 
	public DeleteTablesAction(string[] tableNames, string name = "")
	{
		// A null array throws, but an empty array is allowed and drops nothing.
		_tableNames = tableNames ?? throw new ArgumentNullException(nameof(tableNames));
		// Only a non-blank name makes the action visible, under that name. Otherwise it stays
		// hidden with the default name.
		if (!String.IsNullOrWhiteSpace(name))
		{
			this.Name = name;
			this.Visible = true;
		}
	}
	
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableName">Имя удаляемой таблицы</param> 
	public DeleteTablesAction(Enum tableName, string name = "") : this(new[] { tableName.EnumToString() }, name) { }
	
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableNames">Имена удаляемых таблиц</param> 
	public DeleteTablesAction(SystemTables[] tableNames, string name = "") : this(
		tableNames.Select(tableName => tableName.EnumToString()).ToArray(), name) { }
	
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableNames">Имена удаляемых таблиц</param> 
	public DeleteTablesAction(DeletedSystemObject[] tableNames, string name = "") : this(
		tableNames.Select(tableName => tableName.EnumToString()).ToArray(), name) { }
	
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableNames">Имена удаляемых таблиц</param> 
	public DeleteTablesAction(Enum[] tableNames, string name = "") : this(
		tableNames.Select(tableName => tableName.EnumToString()).ToArray(), name) { }

	#region Закрытые методы

	/// <inheritdoc />
	protected override void Run(DatabaseSession session)
	{
		// Tables are dropped in array order. If one drop throws, the tables after it are not
		// dropped.
		foreach (var tableName in _tableNames)
		{
			new DropTableQueryBuilder(Database.Naming.GetTableName(tableName), Database)
				.ExecuteNonQuery();
		}
	}

	#endregion

	#region Открытые свойства

	/// <inheritdoc/>
	public override bool Visible { get; }

	/// <inheritdoc />
	public override string ActionComment => Strings.Texts.DeleteTablesAction;

	#endregion
}
}
