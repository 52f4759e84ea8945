namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Базовый класс для запросов на изменение структруры базы.</summary>
    public abstract class StructureQuery : Query
    {
        /// <summary>
        /// Common base for queries that change the database structure.
        /// </summary>
        protected StructureQuery(DatabaseGateway database) : base(database)
        {
        }
    }
}
