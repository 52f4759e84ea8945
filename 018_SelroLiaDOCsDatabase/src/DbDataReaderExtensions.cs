using System;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database
{
    public static class DbDataReaderExtensions
    {
        public static DateTime? GetNullableDateTime( this DbDataReader reader, int ordinal )
        {
            if ( !reader.IsDBNull( ordinal ) )
            {
                return reader.GetDateTime( ordinal );
            }

            return null;
        }

        public static string GetNullableStringAsNull( this DbDataReader reader, int ordinal )
        {
            if ( !reader.IsDBNull( ordinal ) )
            {
                return reader.GetString( ordinal );
            }

            return null;
        }

        /// <summary>
        /// The string of the column, or null for a database NULL.
        /// </summary>
        public static string GetNullableString( this DbDataReader reader, int ordinal )
        {
            return reader.IsDBNull( ordinal ) ? null : reader.GetString( ordinal );
        }

        public static string GetNullableStringAsEmpty( this DbDataReader reader, int ordinal )
        {
            if ( !reader.IsDBNull( ordinal ) )
            {
                return reader.GetString( ordinal );
            }

            return string.Empty;
        }

        public static string GetCastNullableStringAsNull( this DbDataReader reader, int ordinal )
        {
            if ( !reader.IsDBNull( ordinal ) )
            {
                // GetValue plus ToString lets non-string columns, such as numbers, be read as text
                // in the current culture's format.
                return reader.GetValue( ordinal ).ToString();
            }

            return null;
        }

        /// <summary>
        /// A database null becomes 0, which cannot be told apart from a stored zero.
        /// </summary>
        public static int GetInt32NullableAsZero( this DbDataReader reader, int columnIndex )
        {
            return GetInt32NullableAsValue( reader, columnIndex, 0 );
        }

        /// <summary>
        /// The value argument is returned only for a database null; a non-integer column still
        /// throws from GetInt32.
        /// </summary>
        public static int GetInt32NullableAsValue( this DbDataReader reader, int columnIndex, int value )
        {
            if ( !reader.IsDBNull( columnIndex ) )
            {
                return reader.GetInt32( columnIndex );
            }

            return value;
        }

        /// <summary>
        /// A database null becomes Guid.Empty, so an all-zero stored Guid reads the same as a
        /// missing one.
        /// </summary>
        public static Guid GetGuidNullableAsEmpty( this DbDataReader reader, int columnIndex )
        {
            if ( !reader.IsDBNull( columnIndex ) )
            {
                return reader.GetGuid( columnIndex );
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Возвращает дату со специальными свойствами, необходимыми для корректной работы с БД.
        /// </summary>
        /// <param name="ordinal">Порядковый номер столбца</param>
        /// <param name="serverType">Тип сервера, для которого следует использовать спец. свойства даты</param>
        /// <returns>Дата со спец. свойствами.</returns>
        /// <exception cref="NotSupportedException">Тип сервера не поддерживается.</exception>
        public static DateTime GetDateTimeWithTz( this DbDataReader reader, int ordinal, DatabaseServerType serverType )
        {
            // The result always has Kind Utc, so callers can compare or store dates from any
            // server type the same way; an unlisted server type throws instead of guessing.
            switch ( serverType )
            {
                case DatabaseServerType.SqlServer:
                {
                    // Используем Utc, чтобы пояс не конвертировался в локальное время клиента.
                    return DateTime.SpecifyKind( reader.GetDateTime( ordinal ), DateTimeKind.Utc ); ;
                }

                case DatabaseServerType.Oracle:
                {
                    // Oracle DateTime считает по utc, но как локальное время.
                    // Поэтому, мы читаем as is DateTime и потом конвертируем в utc DateTime.
                    return reader.GetDateTime( ordinal ).ToUniversalTime();
                }

                case DatabaseServerType.PostgreSql:
                {
                    // The value is read as DateTimeOffset so the stored offset is applied;
                    // UtcDateTime then yields a Utc-kind value, e.g. 10:00 at +03:00 becomes 07:00
                    // Utc.
                    return reader.GetFieldValue<DateTimeOffset>( ordinal ).UtcDateTime;
                }

                default:
                {
                    throw new NotSupportedException( string.Format( "Database server type = {0}", serverType ) );
                }
            }
        }

        /// <summary>
        /// Получает строку. Если строка отсутствует или равна "\0",
        /// то возвращает DBNull.Value, если nullable == true, иначе пустую строку.
        /// </summary>
        public static object GetNotNullTerminatedString( this DbDataReader reader, int ordinal, bool nullable )
        {
            string str = GetNullableStringAsNull( reader, ordinal );
            return ProcessNotNullTerminatedString( str, nullable );
        }

        public static object GetCastNotNullTerminatedString( this DbDataReader reader, int ordinal, bool nullable )
        {
            string str = GetCastNullableStringAsNull( reader, ordinal );
            return ProcessNotNullTerminatedString( str, nullable );
        }

        private static object ProcessNotNullTerminatedString( string stringValue, bool nullable )
        {
            // A string holding only the null character counts as missing, the same as a database
            // null; longer strings containing it are kept as they are.
            if ( stringValue == null || stringValue == "\0" )
            {
                // DBNull.Value is returned rather than null so the result can go straight into a
                // parameter or data row as a database null.
                if ( nullable )
                {
                    return DBNull.Value;
                }
                stringValue = string.Empty;
            }

            return stringValue;
        }

        /// <summary>
        /// Возвращает индекс колонки с именем equals <paramref name="searchFieldName"/>.
        /// Если колонка с таким именем не найдена, ищется первая колонка,
        /// совпадающая без учета регистра символов.
        /// </summary>
        /// <param name="reader"><see cref="DbDataReader"/>, в котором ищется колонка.</param>
        /// <param name="searchFieldName">Искомое имя колонки. <see cref="Enum"/>.
        /// Будет применен метод EnumToString.</param>
        /// <returns>Индекс колонки или -1, если колонка не найдена.</returns>
        public static int GetFieldIndex( this DbDataReader reader, Enum searchFieldName )
        {
            // The enum value is turned into a name by EnumToString, so the column must be named as
            // that method renders it.
            return GetFieldIndex( reader, searchFieldName.EnumToString() );
        }

        /// <summary>
        /// Возвращает индекс колонки с именем equals <paramref name="searchFieldName"/>.
        /// Если колонка с таким именем не найдена, ищется первая колонка,
        /// совпадающая без учета регистра символов.
        /// </summary>
        /// <param name="reader"><see cref="DbDataReader"/>, в котором ищется колонка.</param>
        /// <param name="searchFieldName">Искомое имя колонки.</param>
        /// <returns>Индекс колонки или -1, если колонка не найдена.</returns>
        public static int GetFieldIndex( this DbDataReader reader, string searchFieldName )
        {
            // Null or empty names never match, so -1 is returned without scanning the columns.
            if ( string.IsNullOrEmpty( searchFieldName ) )
            {
                return -1;
            }

            for ( int i = 0; i < reader.FieldCount; i++ )
            {
                if ( string.Equals( reader.GetName( i ), searchFieldName ) )
                {
                    return i;
                }
            }

            // The second pass runs only when no exact match exists, so an exact match always wins
            // over an earlier column that differs only in case.
            searchFieldName = searchFieldName.ToUpper();

            for ( int i = 0; i < reader.FieldCount; i++ )
            {
                // ToUpper uses the current culture, so the match can differ between cultures for
                // some letters.
                if ( string.Equals( reader.GetName( i ).ToUpper(), searchFieldName ) )
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
