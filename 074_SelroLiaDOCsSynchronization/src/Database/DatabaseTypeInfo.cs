using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.ContractDescriptions.Structures;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Содержит информацию о типе - таблице базы данных.
	/// </summary>
	internal sealed class DatabaseTypeInfo : IResourceTypeInfo
	{
		#region Constructors

		/// <summary>
		/// Ties a schema table to its in-memory row table; both must be present, because every row
		/// object reads from both.
		/// </summary>
		public DatabaseTypeInfo(TableInfo databaseTable, TableMapping table)
		{
			this.DatabaseTable = databaseTable ?? throw new ArgumentNullException(nameof(databaseTable));
			this.Table = table ?? throw new ArgumentNullException(nameof(table));
		}

		#endregion

		#region Properties

		public String Name => this.DatabaseTable.Name;

		/// <summary>
		/// There is no CLR type behind a database table, so the type is null and objects are
		/// created only from rows.
		/// </summary>
		public Type Type => null;

		/// <summary>
		/// Структура таблицы, содержащей строки, соответствующие к строкам базы данных.
		/// </summary>
		public TableInfo DatabaseTable { get; }

		/// <summary>
		/// Таблица, содержащая строки, соответствующие структуре к структуре таблицы базы данных.
		/// </summary>
		public TableMapping Table { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Property lookup is not available for tables; columns are accessed by name through the
		/// row objects instead.
		/// </summary>
		public Boolean TryGetProperty(String propertyName, out IResourcePropertyInfo propertyInfo)
		{
			throw new NotSupportedException();
		}

		IReadOnlyCollection<IResourcePropertyInfo> IResourceTypeInfo.GetProperties()
		{
			throw new NotSupportedException();
		}

		Object IResourceTypeInfo.CreateObject()
		{
			return this.CreateObject();
		}

		/// <summary>
		/// Создает объект из данных строки.
		/// </summary>
		/// <returns>Объект состоящий из данных строки.</returns>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public DatabaseObject CreateObject()
		{
			// Every call appends a new empty row to the shared data table, so use the index
			// overload for rows that already exist.
			return new DatabaseObject(new RowDatabaseContainerObject(this.Table.DataTable.AddRow(), this));
		}

		/// <summary>
		/// Создает объект из данных строки.
		/// </summary>
		/// <param name="row">Индекс строки, которая соответствует к объекту.</param>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
		public DatabaseObject CreateObject(Int32 row)
		{
			return new DatabaseObject(new RowDatabaseContainerObject(row, this));
		}

		/// <summary>
		/// Возвращает строковое представление типа ресурса.
		/// </summary>
		/// <returns>Строковое представление типа ресурса.</returns>
		public override String ToString()
		{
			return this.Name;
		}

		#endregion
	}
}
