using System;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Data.Structure
{
	/// <summary>
	/// Для классов с таблицами системных расширений. Позволяет сопоставить таблицу с категорией.
	/// Также делает таблицу представленной на клиенте.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field )]
	public sealed class TableCategoryAttribute : Attribute
	{
		/// <param name="categoryName">Категория</param>
		/// <param name="tableName">Таблица. Если не дана, будет вычислять через имя поля.</param>
		public TableCategoryAttribute( string categoryName, [CallerMemberName] string tableName = null )
		{
			// A category is required because FindTableCategory maps each table to a category key.
			// A blank key could not be found in a useful way.
			if( string.IsNullOrWhiteSpace( categoryName ) )
			{
				throw new ArgumentException( "Category name required" );
			}
			CategoryName = categoryName;
			// With [CallerMemberName], tableName becomes the name of the marked field when no name
			// is passed. The cache falls back to field.Name when TableName is null.
			TableName = tableName;
		}

		/// <summary>Имя категории</summary>
		public string CategoryName { get; }

		/// <summary>Имя таблицы. Если NULL, надо взять имя поля.</summary>
		public string TableName { get; }
	}
}
