/*
 * Writes a FoxPro column definition: the name, the OleDb type name, and the size and precision
 * options as in the OleDb base. It then always adds NOT NULL, whatever nullable value the field
 * was created with. Default values are not written here.
 */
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

        internal override void BuildSql(StringBuilder builder)
        {
            OleDbType dbType = OleDbDataTypesConverter.Instance.GetDbType(Type);
            builder.Append(Name).Append(' ').Append(OleDbDataTypesConverter.Instance.GetDbTypeName(dbType));
            OleDbDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, Size, Precision);
            // Appended unconditionally; the nullable argument given to the constructor has no
            // effect on this output.
            builder.Append(" NOT NULL");
        }
    }
}
