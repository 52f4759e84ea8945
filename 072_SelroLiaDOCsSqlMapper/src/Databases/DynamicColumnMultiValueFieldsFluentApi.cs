/*
 * Extension methods that turn in-memory dynamic data columns into typed multi-value fields and
 * append them to a multi-value DML query. Each public overload first works out a field name
 * through the query's database naming. It then hands the column to a private CreateField, which
 * picks one of three paths in a fixed order: array, then nullable, then plain. Within each path a
 * switch on a type chooses a concrete field class and casts the column to the matching column
 * subclass. Overloads that receive a FieldInfo switch on the declared field type rather than the
 * column's own type, so a DateTime column can also become a date or time field. Every public
 * method returns the query it was given, typed as TQuery, so calls can be chained.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    public static class DynamicColumnMultiValueFieldsFluentApi
    {
        /// <summary>
        /// Adds one column as a field. When name is null, the column's own Name is used instead,
        /// and in both cases the chosen name goes through the database's Naming.GetName before it
        /// reaches the field. The caller's rowCount is passed unchanged to the column's GetValues.
        /// </summary>
        public static TQuery AddField<TQuery>(this TQuery query, DynamicDataColumn dataColumn, int rowCount,
            string name = null) where TQuery : MultiValueFieldsDMLQuery
        {
            if(dataColumn == null)
            {
                throw new ArgumentNullException(nameof(dataColumn));
            }

            // The field is built from the column's own Type and nullability, because no table
            // metadata is consulted in this overload.
            query.AddFieldCore(CreateField(query.Database.Naming.GetName(name ?? dataColumn.Name), dataColumn,
                rowCount));


            // The query is returned as its derived TQuery type rather than as
            // MultiValueFieldsDMLQuery, so further calls keep access to the derived query's
            // members.
            return query;
        }
        
        /// <summary>
        /// Enum-named variant. The enum value itself goes to Naming.GetName. The column's Name is
        /// never used as a fallback here, because the name argument is required.
        /// </summary>
        public static TQuery AddField<TQuery, TEnum>(this TQuery query, DynamicDataColumn dataColumn, int rowCount,
    TEnum name) where TQuery : MultiValueFieldsDMLQuery where TEnum : Enum
        {
            if (dataColumn == null)
            {
                throw new ArgumentNullException(nameof(dataColumn));
            }
             
            query.AddFieldCore(CreateField(query.Database.Naming.GetName(name), dataColumn,
                rowCount));


            return query;
        }
        
        /// <summary>
        /// Adds every column of the table, in the order Columns enumerates them. Each column uses
        /// the table's RowCount. A table with no columns leaves the query unchanged.
        /// </summary>
        public static TQuery AddFields<TQuery>(this TQuery query, DynamicDataTable dataTable)
            where TQuery : MultiValueFieldsDMLQuery
        {
            if(dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            foreach(var dataColumn in dataTable.Columns)
            {
                query.AddFieldCore(CreateField(query.Database.Naming.GetName(dataColumn.Name), dataColumn,
                    dataTable.RowCount));
            }

            return query;
        }
        
        /// <summary>
        /// Like the table overload above, but each column is first looked up in the supplied
        /// TableInfo. A match lets the declared field type drive the conversion, while an unmatched
        /// column falls back to its own dynamic type.
        /// </summary>
        public static TQuery AddFields<TQuery>(this TQuery query, DynamicDataTable dataTable, TableInfo table)
            where TQuery : MultiValueFieldsDMLQuery
        {
            if(dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            foreach(var dataColumn in dataTable.Columns)
            {
                // The converted name is computed once per column and is used on both branches
                // below.
                var fieldName = query.Database.Naming.GetName(dataColumn.Name);
                
                // The lookup uses the raw column name, not the naming-converted fieldName. The
                // TableInfo must therefore be keyed the same way the dynamic columns are named.
                if(table.TryGetField(dataColumn.Name, out var info))
                {
                    query.AddFieldCore(CreateField(fieldName, dataColumn,
                        dataTable.RowCount, info));
                }
                else
                {
                    // No declared field was found, so conversion uses the column's
                    // DynamicDataType. For example, a DateTime column here always becomes a
                    // DateTimeMultiValueField, never a date or time field.
                    query.AddFieldCore(CreateField(fieldName, dataColumn,
                        dataTable.RowCount));
                }
            }

            return query;
        }
        
        /// <summary>
        /// Adds only the columns whose Name appears in columnNames. Fields follow the table's
        /// column order, not the order of columnNames. Names with no matching column are ignored
        /// without error.
        /// </summary>
        public static TQuery AddFields<TQuery>(this TQuery query, DynamicDataTable dataTable, IReadOnlyCollection<string> columnNames)
            where TQuery : MultiValueFieldsDMLQuery
        {
            if(dataTable == null)
            {
                throw new ArgumentNullException(nameof(dataTable));
            }

            if(columnNames == null)
            {
                throw new ArgumentNullException(nameof(columnNames));
            }

            foreach(var dataColumn in dataTable.Columns)
            {
                // This is LINQ's Enumerable.Contains. It defers to the collection's own Contains
                // when the collection implements ICollection<string>, so a HashSet with a custom
                // comparer applies that comparer; otherwise default string equality is used.
                if(columnNames.Contains(dataColumn.Name))
                {
                    query.AddFieldCore(CreateField(query.Database.Naming.GetName(dataColumn.Name), dataColumn,
                        dataTable.RowCount));
                }
            }

            return query;
        }

        /// <summary>
        /// Array is tested before nullable, so a column reporting both flags takes the array path.
        /// Only a column with neither flag reaches the plain path.
        /// </summary>
        private static MultiValueField CreateField(string name, DynamicDataColumn dataColumn, int rowCount)
        {
            if(dataColumn.IsArray)
            {
                return CreateArrayFieldCore(name, dataColumn, rowCount);
            }
            
            if(dataColumn.IsNullable)
            {
                return CreateNullableFieldCore(name, dataColumn, rowCount);
            }
            
            return CreateFieldCore(name, dataColumn, rowCount);
        }
        
        /// <summary>
        /// Same dispatch order as the overload above, but the FieldInfo travels along so each path
        /// switches on the declared field type.
        /// </summary>
        private static MultiValueField CreateField(string name, DynamicDataColumn dataColumn, int rowCount, FieldInfo field)
        {
            if(dataColumn.IsArray)
            {
                return CreateArrayFieldCore(name, dataColumn, rowCount, field);
            }
            
            if(dataColumn.IsNullable)
            {
                return CreateNullableFieldCore(name, dataColumn, rowCount, field);
            }
            
            return CreateFieldCore(name, dataColumn, rowCount, field);
        }
        
        /// <summary>
        /// Switches on the column's DynamicDataType and casts the column to the subclass for that
        /// type. For example, a column whose Type is Int32 is cast to Int32DynamicDataColumn, and
        /// its values become an IntMultiValueField. If Type and the runtime class disagree, the
        /// cast throws InvalidCastException.
        /// </summary>
        private static MultiValueField CreateFieldCore(string name, DynamicDataColumn dataColumn, int rowCount)
        {
            switch(dataColumn.Type)
            {
                case DynamicDataType.Boolean:
                {
                    return new BoolMultiValueField(name, ((BooleanDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Byte:
                {
                    return new ByteMultiValueField(name, ((ByteDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Int16:
                {
                    return new ShortMultiValueField(name, ((Int16DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Int32:
                {
                    return new IntMultiValueField(name, ((Int32DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Int64:
                {
                    return new LongMultiValueField(name, ((Int64DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Single:
                {
                    return new FloatMultiValueField(name, ((SingleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Double:
                {
                    return new DoubleMultiValueField(name, ((DoubleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Decimal:
                {
                    return new DecimalMultiValueField(name,
                        ((DecimalDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.String:
                {
                    return new StringMultiValueField(name,
                        ((StringDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.DateTime:
                {
                    return new DateTimeMultiValueField(name,
                        ((DateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Guid:
                {
                    return new GuidMultiValueField(name, ((GuidDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                default:
                {
                    // The message carries the column's runtime class name, not the unmatched enum
                    // value.
                    throw new NotSupportedException(dataColumn.GetType().FullName);
                }
            }
        }
        
        /// <summary>
        /// The declared field.Type picks the field class, but the column must still be the matching
        /// concrete class. For example, a field declared Int paired with an Int64DynamicDataColumn
        /// fails the cast with InvalidCastException.
        /// </summary>
        private static MultiValueField CreateFieldCore(string name, DynamicDataColumn dataColumn, int rowCount, FieldInfo field)
        {
            switch(field.Type)
            {
                case DataTypes.Bool:
                {
                    return new BoolMultiValueField(name, ((BooleanDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Byte:
                {
                    return new ByteMultiValueField(name, ((ByteDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Short:
                {
                    return new ShortMultiValueField(name, ((Int16DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Int:
                {
                    return new IntMultiValueField(name, ((Int32DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Long:
                {
                    return new LongMultiValueField(name, ((Int64DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Float:
                {
                    return new FloatMultiValueField(name, ((SingleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Double:
                {
                    return new DoubleMultiValueField(name, ((DoubleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Decimal:
                {
                    return new DecimalMultiValueField(name,
                        ((DecimalDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.String:
                {
                    return new StringMultiValueField(name,
                        ((StringDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.DateTime:
                {
                    return new DateTimeMultiValueField(name,
                        ((DateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                // Date and Time read the same DateTimeDynamicDataColumn values as the DateTime
                // case. Only the field class differs, and that choice is possible only when a
                // declared field type is supplied.
                case DataTypes.Date:
                {
                    return new DateMultiValueField(name,
                        ((DateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Time:
                {
                    return new TimeMultiValueField(name,
                        ((DateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Guid:
                {
                    return new GuidMultiValueField(name, ((GuidDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                default:
                {
                    // Declared types with no case here, including ByteArray on this non-array
                    // path, end in NotSupportedException.
                    throw new NotSupportedException(dataColumn.GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Nullable counterpart of the column-type switch: each case casts to the Nullable-prefixed
        /// column subclass and builds the Nullable-prefixed field class. A non-nullable column
        /// subclass reaching here fails the cast.
        /// </summary>
        private static MultiValueField CreateNullableFieldCore(string name, DynamicDataColumn dataColumn, int rowCount)
        {
            switch(dataColumn.Type)
            {
                case DynamicDataType.Boolean:
                {
                    return new NullableBoolMultiValueField(name,
                        ((NullableBooleanDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Byte:
                {
                    return new NullableByteMultiValueField(name,
                        ((NullableByteDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Int16:
                {
                    return new NullableShortMultiValueField(name,
                        ((NullableInt16DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Int32:
                {
                    return new NullableIntMultiValueField(name,
                        ((NullableInt32DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Int64:
                {
                    return new NullableLongMultiValueField(name,
                        ((NullableInt64DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Single:
                {
                    return new NullableFloatMultiValueField(name,
                        ((NullableSingleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Double:
                {
                    return new NullableDoubleMultiValueField(name,
                        ((NullableDoubleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Decimal:
                {
                    return new NullableDecimalMultiValueField(name,
                        ((NullableDecimalDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                // String builds the same StringMultiValueField as the plain path, but reads its
                // values from a NullableStringDynamicDataColumn.
                case DynamicDataType.String:
                {
                    return new StringMultiValueField(name,
                        ((NullableStringDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.DateTime:
                {
                    return new NullableDateTimeMultiValueField(name,
                        ((NullableDateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DynamicDataType.Guid:
                {
                    return new NullableGuidMultiValueField(name,
                        ((NullableGuidDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                default:
                {
                    throw new NotSupportedException(dataColumn.GetType().FullName);
                }
            }
        }
        
        /// <summary>
        /// Nullable counterpart of the declared-type switch. The column must be the nullable
        /// subclass matching field.Type, and the declared type alone decides between the DateTime,
        /// Date and Time field classes.
        /// </summary>
        private static MultiValueField CreateNullableFieldCore(string name, DynamicDataColumn dataColumn, int rowCount, FieldInfo field)
        {
            switch(field.Type)
            {
                case DataTypes.Bool:
                {
                    return new NullableBoolMultiValueField(name,
                        ((NullableBooleanDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Byte:
                {
                    return new NullableByteMultiValueField(name,
                        ((NullableByteDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Short:
                {
                    return new NullableShortMultiValueField(name,
                        ((NullableInt16DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Int:
                {
                    return new NullableIntMultiValueField(name,
                        ((NullableInt32DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Long:
                {
                    return new NullableLongMultiValueField(name,
                        ((NullableInt64DynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Float:
                {
                    return new NullableFloatMultiValueField(name,
                        ((NullableSingleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Double:
                {
                    return new NullableDoubleMultiValueField(name,
                        ((NullableDoubleDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Decimal:
                {
                    return new NullableDecimalMultiValueField(name,
                        ((NullableDecimalDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                // As in the column-type switch, the nullable String case still produces a plain
                // StringMultiValueField.
                case DataTypes.String:
                {
                    return new StringMultiValueField(name,
                        ((NullableStringDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.DateTime:
                {
                    return new NullableDateTimeMultiValueField(name,
                        ((NullableDateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                // Both Date and Time cast to NullableDateTimeDynamicDataColumn. The same column
                // values yield a nullable date or nullable time field depending only on the
                // declared type.
                case DataTypes.Date:
                {
                    return new NullableDateMultiValueField(name,
                        ((NullableDateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Time:
                {
                    return new NullableTimeMultiValueField(name,
                        ((NullableDateTimeDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                case DataTypes.Guid:
                {
                    return new NullableGuidMultiValueField(name,
                        ((NullableGuidDynamicDataColumn) dataColumn).GetValues(rowCount));
                }
                default:
                {
                    throw new NotSupportedException(dataColumn.GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Array path keyed on the column's element type. Only Byte is handled, producing a
        /// ByteArrayMultiValueField. The rowIndex parameter receives the rowCount that CreateField
        /// passes and forwards it to GetValues.
        /// </summary>
        private static MultiValueField CreateArrayFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex)
        {
            switch (dataColumn.Type)
            {
                case DynamicDataType.Byte:
                {
                    return new ByteArrayMultiValueField(name, ((ByteArrayDynamicDataColumn) dataColumn).GetValues(rowIndex));
                }
            }

            // Reached for any element type other than Byte, because the switch has no default
            // case.
            throw new NotSupportedException(dataColumn.GetType().FullName);
        }
        
        /// <summary>
        /// Array path keyed on the declared field type. Only DataTypes.ByteArray is accepted, so a
        /// byte array column mapped to a field declared with any other type throws here even though
        /// its element type is Byte.
        /// </summary>
        private static MultiValueField CreateArrayFieldCore(string name, DynamicDataColumn dataColumn, int rowIndex, FieldInfo field)
        {
            switch (field.Type)
            {
                case DataTypes.ByteArray:
                {
                    return new ByteArrayMultiValueField(name, ((ByteArrayDynamicDataColumn) dataColumn).GetValues(rowIndex));
                }
            }

            // The message names the column's runtime class, not the declared field type that
            // failed to match.
            throw new NotSupportedException(dataColumn.GetType().FullName);
        }
    }
}
