using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit.Deadlocks
{
	/// <summary>
	/// Numbered from 1, so 0, the value of an unset field, matches no member. Members mirror SQL
	/// Server lock resource types and are serialized by name, so renaming any of them breaks the
	/// data contract.
	/// </summary>
	[DataContract]
	public enum ItemLockType
	{
		/// <summary>
		/// База данных.
		/// </summary>
		[EnumMember]
		DatabaseLock = 1,
		/// <summary>
		/// Файл.
		/// </summary>
		[EnumMember]
		FileLock = 2,
		/// <summary>
		/// Системные объекты, таблицы.
		/// </summary>
		[EnumMember]
		ObjectLock = 3,
		/// <summary>
		/// Страница 8КБ.
		/// </summary>
		[EnumMember]
		PageLock = 4,
		/// <summary>
		/// Строка в индексе.
		/// </summary>
		[EnumMember]
		KeyLock = 5,
		/// <summary>
		/// Экстент (непрерывная группа из 8 страниц).
		/// </summary>
		[EnumMember]
		ExtentLock = 6,
		/// <summary>
		/// Строка в таблице.
		/// </summary>
		[EnumMember]
		RidLock = 7,
		/// <summary>
		/// Заблокирован ресурс приложения.
		/// </summary>
		[EnumMember]
		ApplicationLock = 8,
		/// <summary>
		/// Словарь данных, выделение и порядок выполнения (MODIFY, REF_CONSTRAINT).
		/// </summary>
		[EnumMember]
		MetadataLock = 9,
		/// <summary>
		/// Кучи и деревья буфера (HBT). Заблокирована связь между таблицей и индексом.
		/// </summary>
		[EnumMember]
		HoBtLock = 10,
		/// <summary>
		/// Выделение основных единиц (отдельная таблица).
		/// </summary>
		[EnumMember]
		AllcationUnitLock = 11,
	}
}
