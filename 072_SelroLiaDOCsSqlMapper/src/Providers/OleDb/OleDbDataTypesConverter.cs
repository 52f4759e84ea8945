/*
 * Maps between the library's DataTypes, OLE DB provider types and the six category names
 * "Logical", "Numeric", "Float", "Char", "Date" and "Blob", and formats the size and precision
 * suffix for a column type. The private constructor fills inherited lookup tables once, and the
 * single shared instance is exposed through Instance. OleDbQueryExecutor uses this instance to
 * turn a parameter's DataTypes into an OleDbType and a default size. Going from a provider type to
 * a name and back is lossy: several OleDbType values share one name, and each name returns only
 * one of them.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
    internal sealed class OleDbDataTypesConverter : DataTypesConverter<OleDbType>
    {
        /// <summary>
        /// Private, so the static Instance is the only object; every table is filled here before
        /// any lookup can run.
        /// </summary>
        private OleDbDataTypesConverter()
        {
            // Provider type to category name. DBTime and Guid are grouped under "Char", so they
            // are described as text.
            _typeNames = new Dictionary<OleDbType, string>
            {
                { OleDbType.Boolean, "Logical" },
                { OleDbType.TinyInt, "Numeric" },
                { OleDbType.UnsignedTinyInt, "Numeric" },
                { OleDbType.SmallInt, "Numeric" },
                { OleDbType.UnsignedSmallInt, "Numeric" },
                { OleDbType.Integer, "Numeric" },
                { OleDbType.UnsignedInt, "Numeric" },
                { OleDbType.BigInt, "Numeric" },
                { OleDbType.UnsignedBigInt, "Numeric" },
                { OleDbType.Numeric, "Numeric" },
                { OleDbType.VarNumeric, "Numeric" },
                { OleDbType.Single, "Float" },
                { OleDbType.Double, "Float" },
                { OleDbType.Decimal, "Float" },
                { OleDbType.Currency, "Float" },
                { OleDbType.BSTR, "Char" },
                { OleDbType.Char, "Char" },
                { OleDbType.WChar, "Char" },
                { OleDbType.VarWChar, "Char" },
                { OleDbType.VarChar, "Char" },
                { OleDbType.LongVarChar, "Char" },
                { OleDbType.LongVarWChar, "Char" },

                { OleDbType.DBTime, "Char" },
                { OleDbType.Guid, "Char" },

                { OleDbType.Date, "Date" },
                { OleDbType.DBDate, "Date" },
                { OleDbType.DBTimeStamp, "Date" },
                { OleDbType.Filetime, "Date" },

                { OleDbType.Binary, "Blob" },
                { OleDbType.VarBinary, "Blob" },
                { OleDbType.LongVarBinary, "Blob" },
            };

            // Reverse of the name table. Each category name returns one chosen type, such as
            // "Numeric" to VarNumeric, and the lookup ignores case and culture, so "char" finds
            // VarWChar.
            _nameTypes = new Dictionary<string, OleDbType>(System.StringComparer.InvariantCultureIgnoreCase)
            {
                { "Logical", OleDbType.Boolean },
                { "Numeric", OleDbType.VarNumeric },
                { "Float", OleDbType.Decimal },
                { "Char", OleDbType.VarWChar },
                { "Date", OleDbType.DBDate },
                { "Blob", OleDbType.VarBinary },
            };

            // Library type to provider type. Time and DateTime both become DBTimeStamp, and
            // TimeSpan becomes DBTime.
            _types = new Dictionary<DataTypes, OleDbType>
            {
                { DataTypes.Bool, OleDbType.Boolean },
                { DataTypes.Byte, OleDbType.TinyInt },
                { DataTypes.Short, OleDbType.SmallInt },
                { DataTypes.Int, OleDbType.Integer },
                { DataTypes.Long, OleDbType.BigInt },
                { DataTypes.Float, OleDbType.Single },
                { DataTypes.Double, OleDbType.Double },
                { DataTypes.Decimal, OleDbType.Decimal },
                { DataTypes.String, OleDbType.VarWChar },
                { DataTypes.DateTime, OleDbType.DBTimeStamp },
                { DataTypes.Date, OleDbType.DBDate },
                { DataTypes.Time, OleDbType.DBTimeStamp },
                { DataTypes.TimeSpan, OleDbType.DBTime },
                { DataTypes.Guid, OleDbType.Guid },
                { DataTypes.ByteArray, OleDbType.VarBinary },
            };

            // Provider type to library type. Each unsigned type collapses to its signed type of
            // the same width, for example UnsignedInt to Int, so a round trip does not keep
            // signedness.
            _dbTypes = new Dictionary<OleDbType, DataTypes>
            {
                { OleDbType.Boolean, DataTypes.Bool },
                { OleDbType.TinyInt, DataTypes.Byte },
                { OleDbType.UnsignedTinyInt, DataTypes.Byte },
                { OleDbType.SmallInt, DataTypes.Short },
                { OleDbType.UnsignedSmallInt, DataTypes.Short },
                { OleDbType.Integer, DataTypes.Int },
                { OleDbType.UnsignedInt, DataTypes.Int },
                { OleDbType.BigInt, DataTypes.Long },
                { OleDbType.UnsignedBigInt, DataTypes.Long },
                { OleDbType.Single, DataTypes.Float },
                { OleDbType.Double, DataTypes.Double },
                { OleDbType.Decimal, DataTypes.Decimal },
                { OleDbType.Currency, DataTypes.Decimal },
                { OleDbType.Numeric, DataTypes.Decimal },
                { OleDbType.VarNumeric, DataTypes.Decimal },
                { OleDbType.BSTR, DataTypes.String },
                { OleDbType.Char, DataTypes.String },
                { OleDbType.WChar, DataTypes.String },
                { OleDbType.VarWChar, DataTypes.String },
                { OleDbType.VarChar, DataTypes.String },
                { OleDbType.LongVarChar, DataTypes.String },
                { OleDbType.LongVarWChar, DataTypes.String },

                { OleDbType.Date, DataTypes.Date },
                { OleDbType.DBDate, DataTypes.Date },
                { OleDbType.DBTimeStamp, DataTypes.DateTime },
                { OleDbType.Filetime, DataTypes.DateTime },

                { OleDbType.DBTime, DataTypes.TimeSpan },
                { OleDbType.Guid, DataTypes.Guid },

                { OleDbType.Binary, DataTypes.ByteArray },
                { OleDbType.VarBinary, DataTypes.ByteArray },
                { OleDbType.LongVarBinary, DataTypes.ByteArray },
            };

            // Upper bound for the size argument. Fixed-width types hold their byte width, Decimal
            // and Currency hold 38, and text and binary types are effectively unbounded at
            // int.MaxValue.
            _maxSizes = new Dictionary<OleDbType, int>
            {
                { OleDbType.Boolean, 1 },
                { OleDbType.TinyInt, 1 },
                { OleDbType.UnsignedTinyInt, 1 },
                { OleDbType.SmallInt, 2 },
                { OleDbType.UnsignedSmallInt, 2 },
                { OleDbType.Integer, 4 },
                { OleDbType.UnsignedInt, 4 },
                { OleDbType.BigInt, 8 },
                { OleDbType.UnsignedBigInt, 8 },
                { OleDbType.Single, 4 },
                { OleDbType.Double, 8 },
                { OleDbType.Decimal, 38 },
                { OleDbType.Currency, 38 },

                { OleDbType.BSTR, int.MaxValue },
                { OleDbType.Char, int.MaxValue },
                { OleDbType.WChar, int.MaxValue },
                { OleDbType.VarWChar, int.MaxValue },
                { OleDbType.VarChar, int.MaxValue },
                { OleDbType.LongVarChar, int.MaxValue },
                { OleDbType.LongVarWChar, int.MaxValue },

                { OleDbType.Date, 8 },
                { OleDbType.DBDate, 8 },
                { OleDbType.DBTime, 8 },
                { OleDbType.DBTimeStamp, 8 },
                { OleDbType.Filetime, 8 },

                { OleDbType.Guid, 32 },

                { OleDbType.Binary, int.MaxValue },
                { OleDbType.VarBinary, int.MaxValue },
                { OleDbType.LongVarBinary, int.MaxValue },
            };

            // Chooses the suffix formatter for each type. Types with no entry here, such as
            // Boolean, the date types and the binary types, get no suffix from this table.
            _appendTypeOptions = new Dictionary<OleDbType, System.Action<StringBuilder, OleDbType, int, int>>
            {
                { OleDbType.TinyInt, AppendTypeOptions_Numeric },
                { OleDbType.UnsignedTinyInt, AppendTypeOptions_Numeric },
                { OleDbType.SmallInt, AppendTypeOptions_Numeric },
                { OleDbType.UnsignedSmallInt, AppendTypeOptions_Numeric },
                { OleDbType.Integer, AppendTypeOptions_Numeric },
                { OleDbType.UnsignedInt, AppendTypeOptions_Numeric },
                { OleDbType.BigInt, AppendTypeOptions_Numeric },
                { OleDbType.UnsignedBigInt, AppendTypeOptions_Numeric },
                { OleDbType.Single, AppendTypeOptions_Numeric },
                { OleDbType.Double, AppendTypeOptions_Numeric },
                { OleDbType.Decimal, AppendTypeOptions_Numeric },
                { OleDbType.Currency, AppendTypeOptions_Numeric },
                { OleDbType.Numeric, AppendTypeOptions_Numeric },
                { OleDbType.VarNumeric, AppendTypeOptions_Numeric },
                { OleDbType.BSTR, AppendTypeOptions_Text },
                { OleDbType.Char, AppendTypeOptions_Text },
                { OleDbType.WChar, AppendTypeOptions_Text },
                { OleDbType.VarWChar, AppendTypeOptions_Text },
                { OleDbType.VarChar, AppendTypeOptions_Text },
                { OleDbType.LongVarChar, AppendTypeOptions_Text },
                { OleDbType.LongVarWChar, AppendTypeOptions_Text },

                { OleDbType.DBTime, AppendTypeOptions_Text },
                { OleDbType.Guid, AppendTypeOptions_Text },
            };
        }

        /// <summary>
        /// Writes "(size,precision)". A negative or too-large size falls back to the type's
        /// maximum, and the size is then reduced by one, and by one more when there are decimals.
        /// For example, Integer with size -1 becomes 4, then 3, giving "(3,0)". Decimal with size
        /// 10 and precision 2 becomes 9, then 8, giving "(8,2)".
        /// </summary>
        private void AppendTypeOptions_Numeric(StringBuilder builder, OleDbType type, int size, int precision)
        {
            int maxSize = GetMaxSize(type);
            if (size < 0 || size > maxSize)
                size = maxSize;
            size--;

            // A negative precision is treated as zero decimals and does not reduce the size.
            if (precision < 0)
                precision = 0;
            else if (precision > 0)
                size--;

            // When nothing is left, nothing is written. TinyInt with max size 1 ends at 0, so it
            // gets no suffix.
            if (size > 0)
                builder.Append('(').Append(size).Append(',').Append(precision).Append(')');
        }

        /// <summary>
        /// Writes "(size)" and always writes it. A size of zero or less becomes 254, and a larger
        /// one is capped at the type's maximum. For example, DBTime asked for 20 becomes "(8)", and
        /// VarWChar asked for 0 becomes "(254)". The precision argument is not used.
        /// </summary>
        private void AppendTypeOptions_Text(StringBuilder builder, OleDbType type, int size, int precision)
        {
            int maxSize = GetMaxSize(type);
            if (size <= 0)
                size = 254;
            else if (size > maxSize)
                size = maxSize;

            builder.Append('(').Append(size).Append(')');
        }

        /// <summary>
        /// Shared instance, created once when the class is first used.
        /// </summary>
        public static OleDbDataTypesConverter Instance
        {
            get;
        } = new OleDbDataTypesConverter();
    }
}
