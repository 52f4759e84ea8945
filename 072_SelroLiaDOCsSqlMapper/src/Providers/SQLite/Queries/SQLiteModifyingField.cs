/*
 * Writes a column definition for SQLite table DDL. It writes the name, the SQLite type name with
 * size and precision options, and NOT NULL for non-nullable columns. Non-nullable columns also get
 * an escaped DEFAULT value when they have one.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteModifyingField : ModifyingField
    {
        public SQLiteModifyingField(TableDDLQuery query, string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint) : base(query, name, type, nullable, size, precision, defaultValue, defaultConstraint) { }

        internal override void BuildSql(StringBuilder builder)
        {
            var dbType = SQLiteDataTypesConverter.Instance.GetDbType(Type);

            builder
                .Append(Name)
                .Append(' ')
                .Append(SQLiteDataTypesConverter.Instance.GetDbTypeName(dbType))
                ;

            SQLiteDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, Size, Precision);

            if (!Nullable)
            {
                builder.Append(" NOT NULL");
            }

            // DEFAULT is written only for non-nullable columns that have a default value. A
            // nullable column gets none here, even when DefaultValue is set.
            if (Nullable || DefaultValue == null)
            {
                return;
            }

            // The default value is turned into SQL text by the owning database's Escaping for the
            // column's type before it is appended.
            var escapedValue = Query.Database.Escaping.Escape(DefaultValue, Type);

            builder
                .Append(" DEFAULT ")
                .Append(escapedValue)
                ;
        }
    }
}
