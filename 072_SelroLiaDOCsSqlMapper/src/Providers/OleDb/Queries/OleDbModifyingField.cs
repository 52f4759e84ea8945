/*
 * Writes an OleDb column definition for a table DDL query. It writes the column name, then the
 * OleDb type name mapped from the field's logical type, then the size and precision options.
 * Nullability and default values reach the constructor but are not written by BuildSql.
 */
using System;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    internal class OleDbModifyingField : ModifyingField
    {
        public OleDbModifyingField(TableDDLQuery query, string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
            : base(query, name, type, nullable, size, precision, defaultValue, defaultConstraint)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            OleDbType dbType = OleDbDataTypesConverter.Instance.GetDbType(Type);
            builder.Append(Name).Append(' ').Append(OleDbDataTypesConverter.Instance.GetDbTypeName(dbType));
            OleDbDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, Size, Precision);
        }
    }
}
