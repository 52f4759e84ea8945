namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    using SelroLia.DOCs.SqlMapper.Databases;

    /// <summary>
    ///     Определяет функции базы данных Microsoft SQL Server.
    /// </summary>
    internal sealed class SqlServerDatabaseFunctions : DatabaseFunctions
    {
        /// <summary>
        /// Private so that only the shared Instance exists.
        /// </summary>
        private SqlServerDatabaseFunctions() { }

        /// <summary>
        /// Возвращает экземпляр объекта <see cref="DatabaseFunctions"/>.
        /// </summary>
        public static DatabaseFunctions Instance { get; } = new SqlServerDatabaseFunctions();
    }
}
