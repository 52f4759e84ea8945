using System;
using System.Globalization;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.Database.Extensions
{
	public static class DbSystemObjectsNameFactory
	{
		#region Constants

		public const string Separator = "_";
		public const string NoTableRequiredPrefix = "NoTableRequired";

		private const string _prefixGroup = "g";
		private const string _prefixLink = "l";

		private const string _formatX2 = "X2";

		#endregion Constants

		#region Public Methods

		/// <summary>
		/// Заменяет длинные псевдонимы на кодовые имена.
		/// </summary>
		/// <param name="database">База данных.</param>
		/// <param name="alias">Псевдоним для замены.</param>
		/// <returns>Кодовый псевдоним.</returns>
		public static string GetPlatformAlias( DatabaseGateway database, string alias )
		{
			if ( database == null )
				throw new ArgumentNullException( nameof( database ) );

			return PlatformAliasesCache.Instance.GetPlatformAlias( database, alias );
		}

		/// <summary>
		/// Заменяет длинные псевдонимы на кодовые имена.
		/// </summary>
		/// <param name="schema">Схема данных</param>
		/// <param name="platform">Платформа</param>
		/// <param name="version">Версия платформы</param>
		/// <param name="alias">Псевдоним для замены.</param>
		/// <returns>Кодовый псевдоним.</returns>
		public static string GetPlatformAlias( string schema, DatabaseServerType platform, Version version, string alias )
		{
			//Игнорим пустые псевдонимы
			if ( string.IsNullOrEmpty( alias ) )
				return alias;

			// Stored procedure calls are never shortened, because rewriting them would break the
			// call.
			if ( CommonSqlExtensions.IsStoredProcedureCall( alias ) )
				return alias;

			int systemObjectMaxLen = DatabaseObjectMaxLengthExtensions.GetSystemObjectNameMaxLen( platform, version );

			if ( alias.Length <= systemObjectMaxLen )
				return platform == DatabaseServerType.Oracle ? alias.ToUpperInvariant() : alias;

			// Brackets, quotes and spaces are trimmed before hashing. This makes the same name,
			// quoted or not, give the same result.
			string tableName = alias.Trim( '[', ']', ' ', '"' );

			return GenerateUniqueName( schema, platform, tableName, systemObjectMaxLen );
		}

		/// <summary>
		/// Метод для заполения дополнительной информации по префиксу
		/// </summary>
		public static string PrepareDatabaseEntityNameWithSuffix( this DatabaseServerType platform, Version platformVersion,
			string name, string suffix = "" )
		{
			if ( platformVersion == null || string.IsNullOrEmpty( platformVersion.ToString() ) )
				throw new ArgumentNullException( nameof( platformVersion ) );

			int systemObjectNameMaxLen = platform.GetSystemObjectNameMaxLenUnsafe( platformVersion );

			if ( !string.IsNullOrEmpty( suffix ) )
				systemObjectNameMaxLen -= suffix.Length;

			return name?.Length > systemObjectNameMaxLen
				? name.Substring( 0, systemObjectNameMaxLen ) + suffix
				: name + suffix;
		}

		/// <summary>
		/// Same as above, but with an explicit limit. For example, a 50-char name with a 10-char
		/// suffix and a limit of 40 becomes the first 30 chars plus the suffix.
		/// </summary>
		public static string PrepareDatabaseEntityNameWithSuffix( string name, string suffix, int maxLength )
		{
			int systemObjectNameMaxLen = maxLength;

			if ( !string.IsNullOrEmpty( suffix ) )
				systemObjectNameMaxLen -= suffix.Length;

			return name?.Length > systemObjectNameMaxLen
				? name.Substring( 0, systemObjectNameMaxLen ) + suffix
				: name + suffix;
		}

		/// <summary>
		/// Ищет префикс объекта
		/// </summary>
		/// <param name="name">Название объекта</param>
		/// <returns>Префикс, размером не более 3 символов, или пустая строка, если префикса нет</returns>
		public static string FindSystemPrefix( string name )
		{
			if ( string.IsNullOrWhiteSpace( name ) )
				return string.Empty;

			// The first prefix in PrefixesList wins, compared case-insensitively. This is why the
			// list order matters.
			return (from prefix in SystemPrefixesConsts.PrefixesList where name.StartsWith( prefix, StringComparison.OrdinalIgnoreCase ) select prefix).FirstOrDefault() ?? string.Empty;
		}

		/// <summary>
		/// Удаляет префикс объекта. Если префикс не задан - будет приза обнаружен автоматически
		/// </summary>
		public static string RemoveSystemPrefix( this string name, string prefix = null )
		{
			if ( string.IsNullOrWhiteSpace( name ) )
				return name;

			// An explicit prefix that the name does not start with leaves the name unchanged. An
			// empty prefix triggers auto-detection.
			prefix = (prefix ?? string.Empty).Trim();

			if ( string.IsNullOrEmpty( prefix ) )
				prefix = FindSystemPrefix( name );
			else if ( !name.StartsWith( prefix, StringComparison.OrdinalIgnoreCase ) )
				prefix = null;

			if ( string.IsNullOrWhiteSpace( prefix ) )
				return name;

			return name.Substring( prefix.Length );
		}

		/// <summary>
		/// Вычисляет контрольную сумму CRC32 для передаваемой строки
		/// </summary>
		public static string GetItemNameCrc32( string itemName )
		{
			if ( string.IsNullOrEmpty( itemName ) )
				throw new ArgumentNullException( nameof( itemName ) );

			// Hex of the 32-bit hash gives up to 8 characters. X2 only pads to 2 digits, so
			// shorter hashes give shorter strings.
			UInt32 ui32Hash = Crc32.Compute( itemName );
			return ui32Hash.ToString( _formatX2, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// The GUID is upper-cased so that the hash does not depend on letter case.
		/// </summary>
		public static string GetItemGuidCrc64( Guid guid ) => GetItemNameCrc64( guid.ToString().ToUpper( CultureInfo.InvariantCulture ) );

		/// <summary>
		/// Вычисляет контрольную сумму CRC64(ISO) для передаваемой строки
		/// </summary>
		/// <param name="itemName">Строка, от которой необходимо получить контрольную сумму</param>
		/// <returns>Контрольная сумма строки</returns>
		public static string GetItemNameCrc64( string itemName )
		{
			if ( string.IsNullOrEmpty( itemName ) )
				throw new ArgumentNullException( nameof( itemName ) );

			UInt64 ui64Hash = Crc64Iso.Compute( itemName );
			// Gives up to 16 hex characters, with no leading-zero padding beyond 2 digits.
			return ui64Hash.ToString( _formatX2, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Метод для получения уникального имени объекта для базы данных с провераой на статистические объекты
		/// </summary>
		public static string NormalizeUniqueName( string schema, DatabaseServerType platform, string name )
		{
			if ( string.IsNullOrEmpty( schema ) )
				throw new ArgumentNullException( nameof( schema ) );

			if ( string.IsNullOrEmpty( name ) )
				return name;

			// Only the part after the last dot is kept, which drops any schema or owner qualifier.
			name = name.Split( '.' ).Last();
			string systemPrefix = FindSystemPrefix( name );

			// Known prefixes are stripped repeatedly, for example a name starting "PK_FK_" loses
			// both. "s_" is the one prefix that is swapped for "c_", and the loop stops after the
			// swap so the new prefix is not stripped again.
			while ( !string.IsNullOrEmpty( systemPrefix ) )
			{
				name = name.RemoveSystemPrefix( systemPrefix );
				string replacePrefix = SystemPrefixesConsts.GetSystemPrefixReplacer( systemPrefix );
				if ( !String.IsNullOrEmpty( replacePrefix ) )
				{
					name = replacePrefix + name;
					break;
				}

				systemPrefix = FindSystemPrefix( name );
			}

			// Special symbols are removed after prefix stripping. A name made only of such symbols
			// becomes empty here.
			name = DbSystemObjectConsts.RxSpecSymbols.Replace( name, string.Empty );

			if ( platform == DatabaseServerType.Oracle )
			{
				// В Oracle очень странное поведение со сравнением строк (имен объектов БД и пр.). При этом происходит следующее - в выражениях alter и drop регистр приводится к верхнему
				// независимо от регистра в << = 11 БД Oracle. В версии 12 и выше исполнение алтера для таблицы с именем верхним или нижним регистрами дает и создание одну и ту же таблицу в
				// верхнем регистре, а в дроп таблице, выполненном в условиях отсутствия имени таблицы регистрозависимо, происходит дроп несуществующей таблицы (то есть обратная ситуация -
				// таблицу нельзя удалить, если сформирована на момент написания запроса)
				name = name.ToUpperInvariant();
			}

			name = CommonSqlExtensions.GetTableNameOnly( schema, platform, name );

			return name;
		}

		/// <summary>
		/// Возвращает уникальное имя объекта (должно использоваться при формировании имен таблиц, первичных и внешних ключей,
		/// индексов и т.п.) с учетом ограничений длины названий объектов в БД
		/// </summary>
		public static string GenerateUniqueName( string schema, DatabaseServerType platform, string name, int maxLength )
		{
			string normalized = NormalizeUniqueName( schema, platform, name );

			// Если после нормализации строки оказалось, что символов не осталось (это возможно), сгенерируем новую CRC64 на основе GUID.
			if ( string.IsNullOrEmpty( normalized ) )
			{
				normalized = GetItemNameCrc64( Guid.NewGuid().ToString() );
				return normalized;
			}

			// Если длина строки корректна - возворащем строку и не генерируем CRC64.
			if ( normalized.Length <= maxLength )
				return normalized;

			// The hash is taken over the upper-cased name, so names differing only in case get the
			// same tail.
			string crc64 = GetItemNameCrc64( normalized.ToUpperInvariant() );

			// Обрезаем строку так, чтоб добавить ровно одну точку и CRC64.
			int substrCount = maxLength - crc64.Length - 1;

			// На случай, если часть имени таблицы будет меньше 1 символа (что маловероятно и аномально).
			if ( substrCount <= 0 )
				return crc64;

			// Получаем результирующую строку.
			normalized = normalized.Substring( 0, substrCount ) + Separator + crc64;

			return normalized;
		}

		/// <summary>
		/// Создает имя индекса для группы параметров
		/// </summary>
		/// <param name="database">База данных</param>
		/// <param name="tableInfo">Группа параметров</param>
		/// <param name="indexInfo">Информация об индексе</param>
		public static string GenerateIndexName( DatabaseGateway database, TableInfo tableInfo, IndexInfo indexInfo,
			bool normalizeName = true, string indexPrefix = "IX_" )
		{
			// Each field becomes name_A or name_D. A missing sort order falls back to the first
			// letter of SortOrder.Ascending.
			var indexFields = indexInfo.Fields.Select( x => $"{x.FieldName}_{char.ToUpper( string.IsNullOrEmpty( x.SortOrder ) ? SortOrder.Ascending.EnumToString()[ 0 ] : x.SortOrder[ 0 ] )}" );
			string fieldPart = string.Join( "_", indexFields );

			return GenerateIndexName( database.Schema, database.DatabaseServer, database.ServerVersion, tableInfo.Name, fieldPart, normalizeName, indexPrefix );
		}

		/// <summary>
		/// Создает имя индекса для группы параметров
		/// </summary>
		public static string GenerateIndexName( DatabaseGateway database, ParameterGroup parameterGroup, string fieldName,
			bool normalizeName = true, string indexPrefix = "IX_" )
		{
			if ( database == null )
				throw new ArgumentNullException( nameof( database ) );

			if ( parameterGroup == null )
				throw new ArgumentNullException( nameof( parameterGroup ) );

			if ( string.IsNullOrEmpty( fieldName ) )
				throw new ArgumentNullException( nameof( fieldName ) );

			var version = database.ServerVersion;
			// The group id is folded into the prefix, so the prefix length is subtracted from the
			// limit along with it.
			indexPrefix += parameterGroup.Key.Id + "_";

			return GenerateIndexName( database.Schema, database.DatabaseServer, version, parameterGroup.TableName, fieldName, normalizeName, indexPrefix );
		}

		public static string GenerateIndexName( string schema, DatabaseServerType platform, Version version, string tableName, string fieldName,
			bool normalizeName = true, string indexPrefix = "" )
		{
			if ( version == null )
				throw new ArgumentNullException( nameof( version ) );

			if ( string.IsNullOrEmpty( schema ) )
				throw new ArgumentNullException( nameof( schema ) );

			if ( string.IsNullOrEmpty( tableName ) )
				throw new ArgumentNullException( nameof( tableName ) );

			if ( string.IsNullOrEmpty( fieldName ) )
				throw new ArgumentNullException( nameof( fieldName ) );

			const string charsDelimeter = "_";
			// maxLen is the room left after the prefix. Every later length check is relative to
			// it.
			int maxLen = platform.GetSystemObjectNameMaxLenUnsafe( version ) - indexPrefix.Length;

			string processedFieldName = NormalizeUniqueName( schema, platform, fieldName );
			string processedTableName = NormalizeUniqueName( schema, platform, tableName );

			int fieldNameLength = processedFieldName.Length;
			int tableNameLength = processedTableName.Length;

			string result = indexPrefix + processedTableName;

			int maxIndexLen = maxLen - fieldNameLength - tableNameLength - charsDelimeter.Length;

			// With normalizeName false, the full name is returned even when it exceeds the
			// platform limit.
			if ( maxIndexLen >= 0 || !normalizeName )
			{
				return result + charsDelimeter + processedFieldName;
			}

			// The field name is cut only if at least 8 of its characters still fit after the table
			// name.
			int shortedFieldNameLen = maxLen - tableNameLength - charsDelimeter.Length;

			// Если мы не можем создать даже индекс длиной 8 символов (иначе это практически бесполезная конструкция), то генерируем cr32 для имени индекса
			if ( shortedFieldNameLen >= 8 )
			{
				return result + charsDelimeter +
					   processedFieldName.Substring( 0, Math.Min( processedFieldName.Length, shortedFieldNameLen ) );
			}

			// Для уникальности имени объединяем имя поля и имя таблицы на случай, если имя поля не уникально для сервера (скорее всего для таблицы)
			string crc32 = GetItemNameCrc32( processedFieldName );

			// Otherwise the table name is kept, cut to fit with the field name's CRC32. The check
			// requires at least 8 table characters.
			shortedFieldNameLen = maxLen - crc32.Length - charsDelimeter.Length;

			if ( shortedFieldNameLen >= 8 )
			{
				return indexPrefix + processedTableName.Substring( 0, Math.Min( processedTableName.Length, shortedFieldNameLen ) ) +
					   charsDelimeter + crc32;
			}

			// если даже CRC32 нам не помогает, используем CRC64 на полное имя (напомню: если имя стало меньше допустимой длины имени, то функция его вернет как есть)
			crc32 = GetItemNameCrc64( processedFieldName + processedTableName );

			// The last fallback is the prefix plus the CRC64 of field name plus table name. This
			// name is not readable but is short enough, up to 16 hex chars.
			return indexPrefix + crc32;
		}

		#endregion Public Methods

		#region Generating names

		/// <summary>
		/// Создает системное имя объекта для базы данных
		/// </summary>
		public static string GenerateSystemName( DatabaseGateway database, string name, string prefix = "" )
		{
			return GenerateSystemName( database.Schema, database.DatabaseServer, database.ServerVersion, name, prefix );
		}

		/// <summary>
		/// Создает имя последовательности
		/// </summary>
		public static string GenerateSequenceName( this string schema, DatabaseServerType platform, Version platformVersion,
			string name, string prefix = "SQ_" )
		{
			return GenerateSystemName( schema, platform, platformVersion, name, prefix );
		}

		/// <summary>
		/// Создает имя тригера после вставки
		/// </summary>
		public static string GenerateBiTriggerName( string schema, DatabaseServerType platform, Version platformVersion, string name,
			string prefix = "BI_" ) => GenerateSystemName( schema, platform, platformVersion, name, prefix );

		/// <summary>
		/// Создает имя тригера после обновления
		/// </summary>
		public static string GenerateBuTriggerName( this string schema, DatabaseServerType platform, Version platformVersion, string name,
			string prefix = "BU_" ) => GenerateSystemName( schema, platform, platformVersion, name, prefix );

		/// <summary>
		/// Создает имя тригера после обновления
		/// </summary>
		public static string GenerateBuTriggerName( string schema, DatabaseServerType platform, Version version, ParameterGroup linkGroup, string tableName, int masterGroupId )
		{
			if ( version == null )
				throw new ArgumentNullException( nameof( version ) );

			if ( linkGroup == null )
				throw new ArgumentNullException( nameof( linkGroup ) );

			if ( string.IsNullOrEmpty( tableName ) )
				throw new ArgumentNullException( nameof( tableName ) );

			string uniqueString = $"{tableName}{Separator}{linkGroup.Key.Id}{Separator}{masterGroupId}";

			return GenerateSystemName( schema, platform, version, uniqueString, "BU_" );
		}

		/// <summary>
		/// Создает имя первичного ключа
		/// </summary>
		public static string GeneratePkConstraintName( string schema, DatabaseServerType platform, Version platformVersion,
			string name, string prefix = "PK_" )
		{
			return GenerateSystemName( schema, platform, platformVersion, name, prefix );
		}

		/// <summary>
		/// Создает имя ограничения для поля со значением по умолчанию.
		/// </summary>
		public static string GenerateDefaultConstraintName( DatabaseGateway database, string tableName, string columnName,
			string prefix = "DF_" )
		{
			return GenerateDefaultConstraintName( database.Schema, database.DatabaseServer, database.ServerVersion, tableName, columnName, prefix );
		}

		/// <summary>
		/// Создает имя ограничения для поля со значением по умолчанию.
		/// </summary>
		public static string GenerateDefaultConstraintName( string schema, DatabaseServerType platform, Version platformVersion,
			string tableName, string columnName, string prefix = "DF_" )
		{
			if ( platformVersion == null || string.IsNullOrEmpty( platformVersion.ToString() ) )
				throw new ArgumentNullException( nameof( platformVersion ) );

			string name = tableName + "_" + columnName;
			return GenerateSystemName( schema, platform, platformVersion, name, prefix );
		}

		/// <summary>
		/// The prefix is removed from the name when already present, so it is never doubled. The
		/// limit excludes the prefix, and the result is bracketed for the platform.
		/// </summary>
		private static string GenerateSystemName( string schema, DatabaseServerType platform, Version platformVersion,
			string name, string prefix )
		{
			if ( platformVersion == null || string.IsNullOrEmpty( platformVersion.ToString() ) )
				throw new ArgumentNullException( nameof( platformVersion ) );

			prefix = prefix ?? string.Empty;
			// A prefix longer than the platform limit makes maxLength negative. The result is then
			// the hash only.
			int maxLength = platform.GetSystemObjectNameMaxLenUnsafe( platformVersion ) - prefix.Length;

			if ( !string.IsNullOrEmpty( name ) )
			{
				name = name.Trim( ' ' ).RemoveParentheses().Trim( ' ' );
				if ( name.StartsWith( prefix, StringComparison.OrdinalIgnoreCase ) )
					name = name.Substring( prefix.Length );
			}

			string sysName = GenerateUniqueName( schema, platform, name, maxLength );
			return CommonSqlExtensions.AddBrackets( schema, platform, platformVersion, prefix + sysName );
		}

		#endregion Generating names

		#region Predefined names

		/// <summary>
		/// Создает имя первичного ключа
		/// </summary>
		public static string PrimaryKey( DatabaseServerType platform, Version platformVersion,
			string tableName, int groupID, string prefix = "PK_" )
		{
			if ( platformVersion == null || string.IsNullOrEmpty( platformVersion.ToString() ) )
				throw new ArgumentNullException( nameof( platformVersion ) );

			if ( string.IsNullOrEmpty( tableName ) )
				throw new ArgumentNullException( nameof( tableName ) );

			string groupIdStr = groupID.ToString();
			// The group id is appended only when the table name does not already end with it. The
			// suffix is never truncated.
			return tableName.EndsWith( groupIdStr, StringComparison.CurrentCultureIgnoreCase )
				? PrepareDatabaseEntityNameWithSuffix( platform, platformVersion, prefix + Separator + tableName, "" )
				: PrepareDatabaseEntityNameWithSuffix( platform, platformVersion, prefix + Separator + tableName + Separator, groupIdStr );
		}

		/// <summary>
		/// Создает имя внешнего ключа
		/// </summary>
		public static string ForeignKey( string schema, DatabaseServerType platform, Version version,
			ParameterGroup linkGroup, int masterGroupId, string prefix = "FK_" )
		{
			if ( version == null )
				throw new ArgumentNullException( nameof( version ) );

			if ( linkGroup == null )
				throw new ArgumentNullException( nameof( linkGroup ) );

			// The link id and master group id form the field part, so each link and master pair
			// gets a distinct FK name.
			string uniqueFieldName = $"{linkGroup.Key.Id}{Separator}{masterGroupId}";

			return GenerateIndexName( schema, platform, version, linkGroup.TableName, uniqueFieldName, true, prefix );
		}

		/// <summary>
		/// Формирует псевдоним для системной таблицы
		/// </summary>
		public static string Alias<TEnum>( this string tableAlias, TEnum fieldName )
			where TEnum : Enum
		{
			return tableAlias + Separator + fieldName.EnumToString();
		}

		/// <summary>
		/// Формирует псевдоним для группы параметров
		/// </summary>
		public static string Alias( ParameterGroup table )
		{
			if ( table == null )
				throw new ArgumentNullException( nameof( table ) );

			// "l" plus id is used for links and "g" plus id for groups, so aliases of different
			// kinds never collide on the same id.
			return (table.IsLink ? _prefixLink : _prefixGroup) + table.Key.Id;
		}

		/// <summary>
		/// Формирует псевдоним для внутренней структуры ссылки
		/// </summary>
		public static string Alias<TEnum>( ParameterGroup link, TEnum table )
			where TEnum : Enum
		{
			if ( link != null )
				return _prefixLink + link.Key.Id + _prefixGroup + table.EnumToString();

			return _prefixLink + table.EnumToString();
		}

		/// <summary>
		/// Формирует псевдоним для группы параметров или параметра группы параметров
		/// </summary>
		public static string Alias( ParameterGroup link, ParameterGroup table )
		{
			if ( table == null )
				throw new ArgumentNullException( nameof( table ) );

			if ( link != null )
				return _prefixLink + link.Key.Id + _prefixGroup + table.Key.Id;

			return Alias( table );
		}

		/// <summary>
		/// Формирует псевдоним для значения параметра
		/// </summary>
		public static string Alias( ParameterGroup link, ParameterGroup table, ParameterInfo field )
		{
			if ( field == null )
				throw new ArgumentNullException( nameof( field ) );

			return Alias( link, table, field.FieldName );
		}

		/// <summary>
		/// Формирует псевдоним внешнего значения
		/// </summary>
		public static string Alias( this string joinAlias, ExtendedParameterInfo field )
		{
			if ( field == null )
				throw new ArgumentNullException( nameof( field ) );

			return joinAlias + Separator + field.Key.Id;
		}

		/// <summary>
		/// Формирует псевдоним для значения параметра
		/// </summary>
		public static string Alias<TEnum>( ParameterGroup link, ParameterGroup table, TEnum field )
			where TEnum : Enum
		{
			return Alias( link, table, field.EnumToString() );
		}

		/// <summary>
		/// Формирует псевдоним для значения параметра
		/// </summary>
		public static string Alias( ParameterGroup link, ParameterGroup table, string field )
		{
			return Alias( link, table ) + Separator + field;
		}

		/// <summary>
		/// Возвращает имя, использующееся для формирования имени заглушки таблицы для ссылок любых объектов с условием.
		/// </summary>
		public static string GetStubTableNameForAnyReferencesLink( ParameterGroup parameterGroup )
		{
			if ( parameterGroup == null )
				throw new ArgumentNullException( nameof( parameterGroup ) );

			// Only AnyReference links with a non-empty GUID are accepted. The GUID is what makes
			// the stub name unique.
			if ( parameterGroup.LinkType != LinkType.AnyReference )
				throw new ArgumentException( $"{nameof( parameterGroup.LinkType )}" );

			if ( parameterGroup.Key.Guid == Guid.Empty )
				throw new ArgumentException( $"{nameof( parameterGroup.Key.Guid )}" );

			string customTableName = parameterGroup.TableName;
			string stubTableName = NoTableRequiredPrefix;

			// Если нам задана таблица, которая существует в БД, используем ее как префикс для таблицы заглушки
			if ( !string.IsNullOrEmpty( customTableName ) )
			{
				// A table name that is already a stub is returned as is, so the stub prefix is not
				// applied twice.
				if ( customTableName.StartsWith( NoTableRequiredPrefix, StringComparison.OrdinalIgnoreCase ) )
					return customTableName;

				stubTableName += Separator + customTableName;
			}

			string uniqueString = $"{Separator}{parameterGroup.Key.Guid}";

			// The SQL Server limit of 128 is always used here, whatever the platform. The GUID
			// suffix of 37 chars is preserved and the front part is cut.
			return PrepareDatabaseEntityNameWithSuffix( stubTableName, uniqueString, DbSystemObjectConsts.NameMaxLength.SqlServer );
		}
		#endregion Predefined names
	}
}
