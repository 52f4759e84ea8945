/*
 * Renders one column definition for Oracle table DDL. It writes the name and the Oracle type name,
 * and the converter appends size and precision options. A non-nullable column gets an escaped
 * DEFAULT when it has a default value, and then NOT NULL.
 */
using Oracle.ManagedDataAccess.Client;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleModifyingField : ModifyingField
    {
        public OracleModifyingField(TableDDLQuery query, string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
            : base(query, name, type, nullable, size, precision, defaultValue, defaultConstraint)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            var oracleType = OracleDataTypesConverter.Instance.GetDbType(Type);
            builder.Append(Name).Append(' ')
                .Append(OracleDataTypesConverter.Instance.GetDbTypeName(oracleType));
            OracleDataTypesConverter.Instance.AppendTypeOptions(builder, oracleType, Size, Precision);

            // Defaults are written only for NOT NULL columns, so a nullable column with a
            // DefaultValue gets no DEFAULT clause. DEFAULT comes before NOT NULL, as Oracle's
            // column syntax requires.
            if (!Nullable && DefaultValue != null)
            {
                // The value is escaped by the database's Escaping using the column's logical type,
                // so it is emitted as an SQL literal.
                var valueText = Query.Database.Escaping.Escape(DefaultValue, Type);
                builder.Append(" DEFAULT ").Append(valueText);
            }

            if (!Nullable)
            {
                builder.Append(" NOT NULL");
            }
        }
    }
}
