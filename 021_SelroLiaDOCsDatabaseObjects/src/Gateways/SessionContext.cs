using System;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using Readers;
    using Readers.FullTextSearching;

    /// <summary>
    /// Контекст сессии с БД.
    /// </summary>
    public abstract class SessionContext
    {
        /// <summary>
        /// Возвращает конвертер полнотекстовых выражений.
        /// </summary>
        /// <returns>Конвертер полнотекстовых выражений.</returns>
        public abstract IFullTextSearchTermConverter GetFullTextSearchTermConverter();

        /// <summary>
        /// Родительский конструктор для унаследованных от <see cref="SessionContext"/> типов.
        /// </summary>
        /// <param name="database">Менеджер работы с БД.</param>
        /// <param name="sessionData">Информация о сессии связи с сервером.</param>
        protected SessionContext(DatabaseGateway database, ClientSessionData sessionData) {
            // Both arguments are checked before the object exists, so Database and SessionData are
            // never null afterwards; the getter-only properties cannot be reassigned later. A null
            // gateway throws first, so a call with both null reports "database".
            Database = database ?? throw new ArgumentNullException(nameof(database));
            SessionData = sessionData ?? throw new ArgumentNullException(nameof(sessionData));
        }

        /// <summary>
        /// Возвращает менеджер работы с БД.
        /// </summary>
        public DatabaseGateway Database { get; }

        /// <summary>
        /// Возвращает информацию о сессии связи с сервером.
        /// </summary>
        public ClientSessionData SessionData { get; }

        /// <summary>
        /// Строковое представление объекта <see cref="SessionContext"/>.
        /// </summary>
        /// <returns>Строковое представление объекта.</returns>
        public override string ToString() {
            // Safe to dereference because the constructor rejects a null gateway, so the text form
            // of a session is exactly that of its gateway.
            return Database.ToString();
        }
    }
}
