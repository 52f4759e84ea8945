namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Тип сервера PostgreSQL
    /// </summary>
    public enum PostgreServerType
    {
        /// <summary>
        /// Unknown is the first member, so a default value of this type means the server kind was
        /// not detected.
        /// </summary>
        Unknown,
        PostgresPro,
        PostgresProEnterprise,
        PostgreSql
    }
}
