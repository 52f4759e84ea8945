/*
 * Turns the text of CSV cells into typed values, with one action object per column. The static
 * Create methods pick one of two factory tables, based on whether the field is nullable. They look
 * up the field's data type there and build the matching subclass, with or without a capacity.
 * Callers then pass each cell through Read<T> or SetValue. These forward to the subclass's
 * abstract overloads and turn any exception into a ReadRowError in the list given at construction,
 * so one bad cell does not stop the read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    abstract class CsvReadAction
    {
        /// <summary>
        /// Each subclass supplies this column; the base class itself never reads or writes it.
        /// </summary>
        public abstract DynamicDataColumn DataColumn { get; }

        /// <summary>
        /// Used only to label errors, so every ReadRowError names the column whose text failed.
        /// </summary>
        readonly string _fieldName;
        /// <summary>
        /// Holds the caller's list by reference, not a copy, so every recorded error shows up in
        /// the list the caller passed in.
        /// </summary>
        readonly List<ReadRowError> _errors;

        /// <summary>
        /// Both arguments are required. A null throws here at once, instead of surfacing later as a
        /// second failure inside the catch blocks of Read and SetValue.
        /// </summary>
        protected CsvReadAction(string fieldName, List<ReadRowError> errors)
        {
            _fieldName = fieldName ?? throw new ArgumentNullException(nameof(fieldName));
            _errors    = errors    ?? throw new ArgumentNullException(nameof(errors));
        }

        /// <summary>
        /// Builds the action for one field. For example, a nullable Int field selects
        /// _nullableTypes and yields a CsvReadActionNullableInt32. A type missing from the chosen
        /// table throws NotSupportedException, carrying the enum value's text.
        /// </summary>
        public static CsvReadAction Create(FieldInfo fieldInfo, List<ReadRowError> errors)
        {
            if (fieldInfo == null) throw new ArgumentNullException(nameof(fieldInfo));

            // The Nullable flag only decides which table is searched; the key is always the
            // field's type.
            bool exists = (fieldInfo.Nullable ? _nullableTypes : _types).TryGetValue(fieldInfo.Type, out var value);

            if (!exists)
                throw new NotSupportedException(fieldInfo.Type.EnumToString());

            return value.Create(fieldInfo.Name, errors);
        }

        /// <summary>
        /// Uses the same lookup as the other Create, but calls the second factory of the pair so
        /// the subclass constructor also receives capacity.
        /// </summary>
        public static CsvReadAction Create(FieldInfo fieldInfo, List<ReadRowError> errors, int capacity)
        {
            if (fieldInfo == null) throw new ArgumentNullException(nameof(fieldInfo));

            bool exists = (fieldInfo.Nullable ? _nullableTypes : _types).TryGetValue(fieldInfo.Type, out var value);

            if (!exists)
                throw new NotSupportedException(fieldInfo.Type.EnumToString());

            return value.CreateWithCapacity(fieldInfo.Name, errors, capacity);
        }

        /// <summary>
        /// Parses one cell into T. On any exception, the error is recorded and default(T) is
        /// returned. A failed Int read therefore gives 0, and a failed nullable read gives null.
        /// Only the errors list tells such a result apart from a real cell holding that value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T Read<T>(int fileRow, ReadOnlySpan<char> value)
        {
            try
            {
                return Read<T>(value);
            }
            catch (Exception e)
            {
                // The error records fileRow and the field name, together with the caught exception
                // itself, so the message and stack stay available.
                _errors.Add(new ReadRowError(fileRow, _fieldName, e));
                return default;
            }
        }

        /// <summary>
        /// Stores one cell at position row in the subclass. The fileRow argument is used only if
        /// parsing fails, so it can differ from row without affecting storage. Every exception is
        /// recorded and swallowed, so the caller simply goes on to the next cell.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetValue(int row, int fileRow, ReadOnlySpan<char> value)
        {
            try
            {
                SetValue(row, value);
            }
            catch (Exception e)
            {
                _errors.Add(new ReadRowError(fileRow, _fieldName, e));
            }
        }

        /// <summary>
        /// Subclasses do the actual parsing here and may throw; the public wrappers above catch
        /// every exception and turn it into a ReadRowError.
        /// </summary>
        protected abstract T    Read<T>(ReadOnlySpan<char> value);
        protected abstract void SetValue(int row, ReadOnlySpan<char> value);

        /// <summary>
        /// Maps each supported type to a pair of factories. The first builds an action without a
        /// capacity; the second passes a capacity through to the subclass constructor. Any
        /// DataTypes value that is not a key here makes Create throw NotSupportedException.
        /// </summary>
        static readonly Dictionary<DataTypes, (Func<string, List<ReadRowError>, CsvReadAction> Create, Func<string, List<ReadRowError>, int, CsvReadAction> CreateWithCapacity)> _types =
            new Dictionary<DataTypes, (Func<string, List<ReadRowError>, CsvReadAction> Create, Func<string, List<ReadRowError>, int, CsvReadAction> CreateWithCapacity)>
            {
                { DataTypes.Bool,      ((fieldName, errors) => new CsvReadActionBoolean(fieldName, errors),   (fieldName, errors, capacity) => new CsvReadActionBoolean(fieldName, errors, capacity)) },
                { DataTypes.Byte,      ((fieldName, errors) => new CsvReadActionByte(fieldName, errors),      (fieldName, errors, capacity) => new CsvReadActionByte(fieldName, errors, capacity)) },
                { DataTypes.Short,     ((fieldName, errors) => new CsvReadActionInt16(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionInt16(fieldName, errors, capacity)) },
                { DataTypes.Int,       ((fieldName, errors) => new CsvReadActionInt32(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionInt32(fieldName, errors, capacity)) },
                { DataTypes.Long,      ((fieldName, errors) => new CsvReadActionInt64(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionInt64(fieldName, errors, capacity)) },
                { DataTypes.Float,     ((fieldName, errors) => new CsvReadActionSingle(fieldName, errors),    (fieldName, errors, capacity) => new CsvReadActionSingle(fieldName, errors, capacity)) },
                { DataTypes.Double,    ((fieldName, errors) => new CsvReadActionDouble(fieldName, errors),    (fieldName, errors, capacity) => new CsvReadActionDouble(fieldName, errors, capacity)) },
                { DataTypes.Decimal,   ((fieldName, errors) => new CsvReadActionDecimal(fieldName, errors),   (fieldName, errors, capacity) => new CsvReadActionDecimal(fieldName, errors, capacity)) },
                { DataTypes.String,    ((fieldName, errors) => new CsvReadActionString(fieldName, errors),    (fieldName, errors, capacity) => new CsvReadActionString(fieldName, errors, capacity)) },
                { DataTypes.DateTime,  ((fieldName, errors) => new CsvReadActionDateTime(fieldName, errors),  (fieldName, errors, capacity) => new CsvReadActionDateTime(fieldName, errors, capacity)) },
                { DataTypes.Date,      ((fieldName, errors) => new CsvReadActionDate(fieldName, errors),      (fieldName, errors, capacity) => new CsvReadActionDate(fieldName, errors, capacity)) },
                { DataTypes.Time,      ((fieldName, errors) => new CsvReadActionTime(fieldName, errors),      (fieldName, errors, capacity) => new CsvReadActionTime(fieldName, errors, capacity)) },
                { DataTypes.TimeSpan,  ((fieldName, errors) => new CsvReadActionTimeSpan(fieldName, errors),  (fieldName, errors, capacity) => new CsvReadActionTimeSpan(fieldName, errors, capacity)) },
                { DataTypes.Guid,      ((fieldName, errors) => new CsvReadActionGuid(fieldName, errors),      (fieldName, errors, capacity) => new CsvReadActionGuid(fieldName, errors, capacity)) },
                { DataTypes.ByteArray, ((fieldName, errors) => new CsvReadActionByteArray(fieldName, errors), (fieldName, errors, capacity) => new CsvReadActionByteArray(fieldName, errors, capacity)) },
            };

        /// <summary>
        /// Has the same keys as _types but builds the nullable variants. ByteArray differs: both
        /// tables build CsvReadActionByteArray, so the Nullable flag changes nothing for that type.
        /// </summary>
        static readonly Dictionary<DataTypes, (Func<string, List<ReadRowError>, CsvReadAction> Create, Func<string, List<ReadRowError>, int, CsvReadAction> CreateWithCapacity)> _nullableTypes =
            new Dictionary<DataTypes, (Func<string, List<ReadRowError>, CsvReadAction> Create, Func<string, List<ReadRowError>, int, CsvReadAction> CreateWithCapacity)>
            {
                { DataTypes.Bool,      ((fieldName, errors) => new CsvReadActionNullableBoolean(fieldName, errors),  (fieldName, errors, capacity) => new CsvReadActionNullableBoolean(fieldName, errors, capacity)) },
                { DataTypes.Byte,      ((fieldName, errors) => new CsvReadActionNullableByte(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionNullableByte(fieldName, errors, capacity)) },
                { DataTypes.Short,     ((fieldName, errors) => new CsvReadActionNullableInt16(fieldName, errors),    (fieldName, errors, capacity) => new CsvReadActionNullableInt16(fieldName, errors, capacity)) },
                { DataTypes.Int,       ((fieldName, errors) => new CsvReadActionNullableInt32(fieldName, errors),    (fieldName, errors, capacity) => new CsvReadActionNullableInt32(fieldName, errors, capacity)) },
                { DataTypes.Long,      ((fieldName, errors) => new CsvReadActionNullableInt64(fieldName, errors),    (fieldName, errors, capacity) => new CsvReadActionNullableInt64(fieldName, errors, capacity)) },
                { DataTypes.Float,     ((fieldName, errors) => new CsvReadActionNullableSingle(fieldName, errors),   (fieldName, errors, capacity) => new CsvReadActionNullableSingle(fieldName, errors, capacity)) },
                { DataTypes.Double,    ((fieldName, errors) => new CsvReadActionNullableDouble(fieldName, errors),   (fieldName, errors, capacity) => new CsvReadActionNullableDouble(fieldName, errors, capacity)) },
                { DataTypes.Decimal,   ((fieldName, errors) => new CsvReadActionNullableDecimal(fieldName, errors),  (fieldName, errors, capacity) => new CsvReadActionNullableDecimal(fieldName, errors, capacity)) },
                { DataTypes.String,    ((fieldName, errors) => new CsvReadActionNullableString(fieldName, errors),   (fieldName, errors, capacity) => new CsvReadActionNullableString(fieldName, errors, capacity)) },
                { DataTypes.DateTime,  ((fieldName, errors) => new CsvReadActionNullableDateTime(fieldName, errors), (fieldName, errors, capacity) => new CsvReadActionNullableDateTime(fieldName, errors, capacity)) },
                { DataTypes.Date,      ((fieldName, errors) => new CsvReadActionNullableDate(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionNullableDate(fieldName, errors, capacity)) },
                { DataTypes.Time,      ((fieldName, errors) => new CsvReadActionNullableTime(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionNullableTime(fieldName, errors, capacity)) },
                { DataTypes.TimeSpan,  ((fieldName, errors) => new CsvReadActionNullableTimeSpan(fieldName, errors), (fieldName, errors, capacity) => new CsvReadActionNullableTimeSpan(fieldName, errors, capacity)) },
                { DataTypes.Guid,      ((fieldName, errors) => new CsvReadActionNullableGuid(fieldName, errors),     (fieldName, errors, capacity) => new CsvReadActionNullableGuid(fieldName, errors, capacity)) },
                { DataTypes.ByteArray, ((fieldName, errors) => new CsvReadActionByteArray(fieldName, errors),        (fieldName, errors, capacity) => new CsvReadActionByteArray(fieldName, errors, capacity)) },
            };
    }
}
