/*
 * Drops one table, given by name or by an enum value that EnumToString turns into that name. The
 * stored name is logical. Run turns it into the physical name through Database.Naming.GetTableName
 * and then runs a DROP TABLE query. The action is hidden, and its comment text includes the
 * logical name.
 */
#region Usings

using System;

using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

#endregion

namespace SelroLia.DOCs.ServerSetup.Actions
{
/// <summary>
/// Действие по удалению системной таблицы
/// </summary>
public class DeleteSystemTableAction : SetupAction
{
	#region Поля
	
	private readonly string _tableName;
	
	#endregion

	#region Открытые конструкторы
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableName">Имя удаляемой таблицы</param> 
	public DeleteSystemTableAction(string tableName)
	{
		_tableName = tableName;
	}
	
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableName">Имя удаляемой таблицы</param> 
	public DeleteSystemTableAction(Enum tableName) : this(tableName.EnumToString())
	{
	}
	#endregion

	#region Закрытые методы

	/// <inheritdoc />
	protected override void Run(DatabaseSession session)
	{
		// The physical name is resolved only at run time, so it follows the naming rules of the
		// database the action runs against.
		new DropTableQueryBuilder(Database.Naming.GetTableName(_tableName), Database)
			.ExecuteNonQuery();
	}

	#endregion

	#region Открытые свойства

	/// <inheritdoc/>
	public override bool Visible
	{
		get { return false; }
	}

	/// <inheritdoc />
	public override string ActionComment => string.Format(Strings.Texts.DeleteSystemTableAction, _tableName);

	#endregion
}
}
