/*
 * Empties a table without dropping it. A TRUNCATE is tried first. If that throws, a plain DELETE
 * of all rows is tried. Exceptions from both attempts are swallowed, so Run never fails. A table
 * that neither query could clear keeps its data and gives no signal.
 */
using System;

using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
/// <summary>
/// Действие по удалению данных таблицы
/// </summary>
public class DeleteTableDataAction : SetupAction
{
	#region Поля
	
	private readonly string _tableName;
	
	#endregion

	#region Открытые конструкторы
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableName">Имя удаляемой таблицы</param> 
	public DeleteTableDataAction(Enum tableName) : this(tableName.EnumToString())
	{
	}
	
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="tableName">Имя удаляемой таблицы</param> 
	public DeleteTableDataAction(string tableName)
	{
		_tableName = tableName;
	}
	#endregion

	#region Закрытые методы

	/// <inheritdoc />
	protected override void Run(DatabaseSession session)
	{
		// The flag becomes true only after TRUNCATE finishes without an exception.
		bool isDataClear = false;
		
		try
		{
			TruncateQueryBuilder.Create(Database.Naming.GetTableName(_tableName), Database).ExecuteNonQuery();
			isDataClear = true;
		}
		catch
		{
			// ignored
		}

		// The DELETE is a fallback and runs only if TRUNCATE threw.
		if (!isDataClear)
		{
			try
			{
				// This failure is ignored too, so the caller cannot tell whether any rows were
				// removed.
				DeleteQueryBuilder.Create(Database.Naming.GetTableName(_tableName), Database).ExecuteNonQuery();
			}
			catch
			{
				// ignored
			}
		}
	}

	#endregion

	#region Открытые свойства

	/// <inheritdoc/>
	public override bool Visible
	{
		get { return false; }
	}

	/// <inheritdoc />
	public override string ActionComment => string.Format(Strings.Texts.DeleteTableDataAction, _tableName);

	#endregion
}
}
