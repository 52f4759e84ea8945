/*
 * Supplies the SQLite lookup tables for the shared DataTypesConverter base. A private constructor
 * fills five dictionaries once, and every caller reaches them through the single Instance. The
 * tables are not symmetric: many DbType values collapse onto one SQLite type name, but reading a
 * name back yields a single representative DbType. For example, Int64 is written as "INTEGER", and
 * "INTEGER" is read back as Int32. The query executor uses these tables to type and size command
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    internal sealed class SQLiteDataTypesConverter : DataTypesConverter<DbType>
    {
        private SQLiteDataTypesConverter()
        {
            // Maps each DbType to the column type name written in SQL. Every integer width, signed
            // or unsigned, and Time become INTEGER. Decimal, Currency and VarNumeric become
            // DOUBLE. Guid and Xml become TEXT. Any DbType not listed here, such as Object, has no
            // entry.
            _typeNames = new Dictionary<DbType, String>
            {
                { DbType.AnsiString, "TEXT" },
                { DbType.Binary, "BLOB" },
                { DbType.Byte, "INTEGER" },
                { DbType.Boolean, "BOOLEAN" },
                { DbType.Currency, "DOUBLE" },
                { DbType.Date, "DATE" },
                { DbType.DateTime, "DATETIME" },
                { DbType.Decimal, "DOUBLE" },
                { DbType.Double, "DOUBLE" },
                { DbType.Guid, "TEXT" },
                { DbType.Int16, "INTEGER" },
                { DbType.Int32, "INTEGER" },
                { DbType.Int64, "INTEGER" },
                { DbType.SByte, "INTEGER" },
                { DbType.Single, "FLOAT" },
                { DbType.String, "TEXT" },
                { DbType.Time, "INTEGER" },
                { DbType.UInt16, "INTEGER" },
                { DbType.UInt32, "INTEGER" },
                { DbType.UInt64, "INTEGER" },
                { DbType.VarNumeric, "DOUBLE" },
                { DbType.AnsiStringFixedLength, "TEXT" },
                { DbType.StringFixedLength, "TEXT" },
                { DbType.Xml, "TEXT" },
                { DbType.DateTime2, "DATETIME" },
                { DbType.DateTimeOffset, "DATETIME" }
            };

            // Maps type names back to DbType without regard to case, so "integer" and "INTEGER"
            // both give Int32. Only the seven names listed here are recognised.
            _nameTypes = new Dictionary<String, DbType>(StringComparer.InvariantCultureIgnoreCase)
            {
                { "BOOLEAN", DbType.Boolean },
                { "INTEGER", DbType.Int32 },
                { "FLOAT", DbType.Single },
                { "DOUBLE", DbType.Double },
                { "TEXT", DbType.String },
                { "DATETIME", DbType.DateTime },
                { "DATE", DbType.Date }
            };
            
            // Maps the library's own DataTypes to DbType. The executor calls GetDbType with a
            // parameter's type, and the result comes from this table.
            _types = new Dictionary<DataTypes, DbType>
            {
                { DataTypes.Bool, DbType.Boolean },
                { DataTypes.Byte, DbType.Byte },
                { DataTypes.Short, DbType.Int16 },
                { DataTypes.Int, DbType.Int32 },
                { DataTypes.Long, DbType.Int64 },
                { DataTypes.Float, DbType.Single },
                { DataTypes.Double, DbType.Double },
                { DataTypes.Decimal, DbType.Decimal },
                { DataTypes.String, DbType.String },
                { DataTypes.DateTime, DbType.DateTime },
                { DataTypes.Date, DbType.Date },
                { DataTypes.Time, DbType.Time },
                { DataTypes.Guid, DbType.Guid },
                { DataTypes.ByteArray, DbType.Binary }
            };

            // Maps DbType back to the library's DataTypes. Signed and unsigned widths merge here,
            // so UInt32 gives Int and SByte gives Byte. DateTime2 and DateTimeOffset both give
            // DateTime.
            _dbTypes = new Dictionary<DbType, DataTypes>
            {
                { DbType.AnsiString, DataTypes.String },
                { DbType.Binary, DataTypes.ByteArray },
                { DbType.Byte, DataTypes.Byte },
                { DbType.Boolean, DataTypes.Bool },
                { DbType.Currency, DataTypes.Decimal },
                { DbType.Date, DataTypes.Date },
                { DbType.DateTime, DataTypes.DateTime },
                { DbType.Decimal, DataTypes.Decimal },
                { DbType.Double, DataTypes.Double },
                { DbType.Guid, DataTypes.Guid },
                { DbType.Int16, DataTypes.Short },
                { DbType.Int32, DataTypes.Int },
                { DbType.Int64, DataTypes.Long },
                { DbType.SByte, DataTypes.Byte },
                { DbType.Single, DataTypes.Float },
                { DbType.String, DataTypes.String },
                { DbType.Time, DataTypes.Time },
                { DbType.UInt16, DataTypes.Short },
                { DbType.UInt32, DataTypes.Int },
                { DbType.UInt64, DataTypes.Long },
                { DbType.VarNumeric, DataTypes.Decimal },
                { DbType.AnsiStringFixedLength, DataTypes.String },
                { DbType.StringFixedLength, DataTypes.String },
                { DbType.Xml, DataTypes.String },
                { DbType.DateTime2, DataTypes.DateTime },
                { DbType.DateTimeOffset, DataTypes.DateTime }
            };

            // Default parameter sizes, used by the executor when a parameter has no positive
            // MaxSize of its own. Int64 gives 8 and AnsiString gives 8000. String, Date and
            // DateTime have no entry here.
            _maxSizes = new Dictionary<DbType, Int32>
            {
                { DbType.AnsiString, 8000 },
                { DbType.Binary, 8000 },
                { DbType.Byte, 1 },
                { DbType.Boolean, 1 },
                { DbType.Currency, 38 },
                { DbType.Decimal, 38 },
                { DbType.Double, 8 },
                { DbType.Guid, 32 },
                { DbType.Int16, 2 },
                { DbType.Int32, 4 },
                { DbType.Int64, 8 },
                { DbType.SByte, 1 },
                { DbType.Single, 4 },
                { DbType.Time, 8 },
                { DbType.UInt16, 2 },
                { DbType.UInt32, 4 },
                { DbType.UInt64, 8 },
            };

            // Left empty, so no DbType registers extra options such as a length or precision to
            // write after its type name.
            _appendTypeOptions = new Dictionary<DbType, Action<StringBuilder, DbType, Int32, Int32>>();
        }

        /// <summary>
        /// Created eagerly by the static initializer. Because the constructor is private, every
        /// user shares this one set of tables.
        /// </summary>
        public static SQLiteDataTypesConverter Instance { get; } = new SQLiteDataTypesConverter();
    }
}
