using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос к таблице по набору строк значений (удаление по набору, массовая вставка).
	/// </summary>
	public abstract class DataMultiValueFieldsDMLQuery : MultiValueFieldsDMLQuery
	{
		protected DataMultiValueFieldsDMLQuery(Database database, string tableName) : base(database, tableName, null)
		{
		}

		/// <summary>
		/// Число строк значений; у всех полей оно должно быть одинаковым, иначе исключение.
		/// </summary>
		protected int GetAndCheckRowCountInFields() => RowCount;
	}
}
