using System;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries
{
    internal sealed class OleDbFoxProModifyingField : OleDbModifyingField
    {
        public OleDbFoxProModifyingField(CreateTableQuery query, string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
            : base(query, name, type, nullable, size, precision, defaultValue, defaultConstraint)
        {
        }

        /// <summary>
        /// FoxPro column definition; the column is written as NULL or NOT NULL according to Nullable.
        /// </summary>
        internal override void BuildSql(StringBuilder builder)
        {
            OleDbType dbType = OleDbDataTypesConverter.Instance.GetDbType(Type);
            builder.Append(Name).Append(' ').Append(OleDbDataTypesConverter.Instance.GetDbTypeName(dbType));
            OleDbDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, Size, Precision);
            // Nullability is stated explicitly, so it does not depend on the FoxPro default.
            builder.Append(Nullable ? " NULL" : " NOT NULL");
        }
    }
}
