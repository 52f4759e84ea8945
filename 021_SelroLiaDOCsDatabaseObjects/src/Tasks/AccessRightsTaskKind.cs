namespace SelroLia.DOCs.DatabaseObjects.Tasks
{
    /// <summary>
    /// Values start at 1 with no 0; keep existing numbers when adding members.
    /// </summary>
    public enum AccessRightsTaskKind
    {
        /// <summary>
        /// Задача, выполняющая очистку кэша по отношению прав доступа.
        /// </summary>
        DeleteCache = 1,

        /// <summary>
        /// Задача, выполняющая очистку кэша прав доступа по автору.
        /// </summary>
        DeleteAuthor = 2,

        /// <summary>
        /// Задача, выполняющая очистку кэша прав доступа по объекту.
        /// </summary>
        DeleteObject = 3,

        /// <summary>
        /// Задача, выполняющая очистку кэша прав доступа по вершине.
        /// </summary>
        DeleteReference = 4,

        /// <summary>
        /// Задача, выполняющая очистку кэша прав доступа по стадии.
        /// </summary>
        DeleteStage = 5,

        /// <summary>
        /// Задача, выполняющая очистку кэша прав доступа по пользователю.
        /// </summary>
        DeleteUser = 6,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа.
        /// </summary>
        RefreshCache = 7,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по объекту.
        /// </summary>
        RefreshObject = 8,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по объектам.
        /// </summary>
        RefreshObjects = 9,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по вершине.
        /// </summary>
        RefreshReference = 10,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по вершинам.
        /// </summary>
        RefreshReferences = 11,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по стадии.
        /// </summary>
        RefreshStage = 12,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по стадиям.
        /// </summary>
        RefreshStages = 13,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по пользователю.
        /// </summary>
        RefreshUser = 14,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по объекту и пользователю.
        /// </summary>
        RefreshUserObject = 15,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по объектам для указанного пользователя.
        /// </summary>
        RefreshUserObjects = 16,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по вершине и пользователю.
        /// </summary>
        RefreshUserReference = 17,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по вершинам для указанного пользователя.
        /// </summary>
        RefreshUserReferences = 18,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по стадиям для указанного пользователя.
        /// </summary>
        RefreshUserStages = 19,

        /// <summary>
        /// Задача, выполняющая обновление кэша прав доступа по вершине для нескольких пользователей.
        /// </summary>
        RefreshUsersReference = 20,
    }
}
