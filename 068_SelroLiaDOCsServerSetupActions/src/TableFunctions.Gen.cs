using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Функции базы данных
	/// </summary>
	public enum TableFunctions
	{

		#region Базовые функции базы данных


		/// <summary>
		/// Возвращает список классов с уникальными полями
		/// </summary>
		f_GetClassUniqueIndexes,

		/// <summary>
		/// Возвращает список стадий и состояний для класса
		/// </summary>
		f_GetClassStages,

		/// <summary>
		/// Возвращает список доступных объектов
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		f_GetAccessObjects,

		/// <summary>
		/// Возвращает доступные на объектах стадии
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		f_GetAccessStages,

		/// <summary>
		/// Возвращает группы, которым доступны объекты
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		f_GetAccessGroups,

		/// <summary>
		/// Преобразовывает строку в пользователей
		/// </summary>
		f_GetAttachmentUsers,

		/// <summary>
		/// Преобразовывает строку в таблицу
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle)]
		SplitToInt,

		/// <summary>
		/// Возвращает группы доступа основных прав
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_ObjectMainAccessGroups,

		/// <summary>
		/// Возвращает, является ли объект основным
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_isObjectHasOwnRights,

		/// <summary>
		/// Возвращает доступные на основном объекте группы доступа для указанных групп доступа
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_xGetAccessObjectGroupsAll,

		/// <summary>
		/// Возвращает идентификаторы ссылок на доступные объекты
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_xGetLinkAccessRights,

		/// <summary>
		/// Возвращает пользователя и его группы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetUserGroups,

		/// <summary>
		/// Возвращает группы пользователя
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetUserGroupsOnly,

		/// <summary>
		/// Возвращает пользователей и группы на объекте БД
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAccessObjectUsersAndGroups,

		/// <summary>
		/// Возвращает всех пользователей
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAllUsers,

		/// <summary>
		/// Проверяет существование функции в базе данных
		/// </summary>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_ExistsFunction,

		/// <summary>
		/// Проверяет существование таблицы в базе данных
		/// </summary>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_ExistsTable,

		/// <summary>
		/// Проверяет существование колонки в базе данных
		/// </summary>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_ExistsColumn,

		/// <summary>
		/// Возвращает неактивных пользователей и группы
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetInactiveUsers,

		/// <summary>
		/// Возвращает пользователей и группы на объекте БД
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetRightsHolders_All,

		/// <summary>
		/// Возвращает пользователей и группы на объекте БД
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetRightsHolders_Stage,

		/// <summary>
		/// Возвращает пользователей и группы на объекте БД
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetRightsHolders_Reference,

		/// <summary>
		/// Возвращает значения указанного XML-атрибута
		/// </summary>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		f_GetXMLNodeValues,

		/// <summary>
		/// Проверяет доступ к объектам
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAccessForObjects,

		/// <summary>
		/// Проверяет доступ к объектам
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAccessForOwner,

		/// <summary>
		/// Возвращает доступные на объектах стадии
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAccessForStages,

		/// <summary>
		/// Возвращает список активных пользователей и групп
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetActiveUsers,

		/// <summary>
		/// Возвращает объекты доступные для пользователя
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAccessForCache,

		/// <summary>
		/// Возвращает стадии доступные для пользователя
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		f_GetAccessStagesForCache,

		/// <summary>
		/// Преобразовывает строку в таблицу
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.Oracle | DatabaseEngine.PostgreSql)]
		[AutoCreationAttribute(false)]
		STRING_SPLIT,
		#endregion

		/// <summary>
		/// Количество функций
		/// </summary>
		[AutoCreationAttribute(false)]
		Count,
	}
}
