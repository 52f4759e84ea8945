/*
 * Emits a field's Name verbatim for SQL and Oracle; PostgreSQL output differs only for names that
 * begin with a quote followed by @.
 */
namespace SelroLia.DOCs.Database.Select.Fields
{
    using System.Text;

    public class StringField : QueryField
    {
        public StringField(QueryBuilder query, string name)
        : base(query, name)
        {
        }

        public override void GetSqlText(StringBuilder builder)
        {
            ThrowIfArgumentsAreNull(Database, builder);
            builder.Append(Name);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            ThrowIfArgumentsAreNull(Database, builder);

            var name = Name;

            // Trim strips every leading and trailing quote, so "\"@id\"" is written as @id.
            if (name.StartsWith("\"@"))
                name = name.Trim('"');

            builder.Append(name);
        }

        public override void GetOracleText(StringBuilder builder)
        {
            ThrowIfArgumentsAreNull(Database, builder);
            builder.Append(Name);
        }

        /// <summary>
        /// Returns the raw Name, without the null checks or the PostgreSQL quote trimming.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
