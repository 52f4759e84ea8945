using System;
using System.Collections.Generic;
using System.Globalization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	/// <summary>
	/// Предоставляет доступ к свойствам, описывающим тип данных параметра.
	/// </summary>
	public abstract class ParameterType : IEquatable<ParameterType>
    {
        /// <summary>
        /// Gets the name of the data type.
        /// </summary>
        /// <value>The name, using underscore notation.</value>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the full name of the type.
        /// </summary>
        /// <value>The full name.</value>
        public virtual string FullName => Name;

        /// <summary>
        /// Gets the maximum supported data size in bytes.
        /// </summary>
        /// <value>The maximum supported data size in bytes.</value>
        public abstract int MaxSize { get; }

        /// <summary>
        /// Gets a value indicating whether values of this type can be null.
        /// </summary>
        /// <value><b>true</b> if null values are supported; otherwise, <b>false</b>.</value>
        public abstract bool SupportsNullable { get; }

        /// <summary>
        /// Gets the language type that represents values of this type.
        /// </summary>
        /// <value>The language type.</value>
        public abstract Type LanguageType { get; }

        /// <summary>
        /// Gets a value indicating whether data size varies depending on its value.
        /// </summary>
        /// <value><b>true</b> if data size varies; otherwise, <b>false</b>.</value>
        public virtual bool IsVariantSize => false;

        /// <summary>
        /// Gets a value indicating whether the parameter value can have a minus.
        /// </summary>
        /// <value>
        /// <b>true</b> if the parameter value can have a minus; otherwise, <b>false</b>.
        /// </value>
        public virtual bool IsSigned => false;

        /// <summary>
        /// Gets a value indicating whether this instance is string.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is string; otherwise, <b>false</b>.
        /// </value>
        public virtual bool IsString => false;

        /// <summary>
        /// Gets a value indicating whether this instance is int.
        /// </summary>
        /// <value><b>true</b> if this instance is int; otherwise, <b>false</b>.</value>
        public virtual bool IsInt => false;

        /// <summary>
        /// Gets a value indicating whether this instance is float.
        /// </summary>
        /// <value><b>true</b> if this instance is float; otherwise, <b>false</b>.</value>
        public virtual bool IsFloat => false;

        /// <summary>
        /// Gets a value indicating whether this instance is money.
        /// </summary>
        /// <value><b>true</b> if this instance is money; otherwise, <b>false</b>.</value>
        public virtual bool IsMoney => false;

        /// <summary>
        /// Gets a value indicating whether this instance is number.
        /// </summary>
        /// <value><b>true</b> if this instance is number; otherwise, <b>false</b>.</value>
        public bool IsNumber => IsInt || IsFloat;

        /// <summary>
        /// Gets a value indicating whether this instance is date time.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is date time; otherwise, <b>false</b>.
        /// </value>
        public virtual bool IsDateTime => false;

        /// <summary>
        /// Gets a value indicating whether this instance is boolean.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is boolean; otherwise, <b>false</b>.
        /// </value>
        public virtual bool IsBoolean => false;

        /// <summary>
        /// Gets a value indicating whether this instance is a variable length binary block.
        /// </summary>
        /// <value><b>true</b> if this instance is blob; otherwise, <b>false</b>.</value>
        public virtual bool IsBlob => false;

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance is supported; otherwise, <b>false</b>.
        /// </value>
        public virtual bool IsSupported => true;

        /// <summary>
        /// Gets a value indicating whether instances of this type can be encrypted.
        /// </summary>
        /// <value><b>true</b> if can be encrypted; otherwise, <b>false</b>.</value>
        public virtual bool CanBeEncrypted => ParameterTypeInfo.CanBeEncrypted(TypeId);

        /// <summary>
        /// Gets a value indicating whether this instance can be indexed.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance can be indexed; otherwise, <b>false</b>.
        /// </value>
        public virtual bool CanBeIndexed => true;

        /// <summary>
        /// Gets a value indicating whether this instance can be full text search enabled.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance can be full text search enabled; otherwise, <b>false</b>.
        /// </value>
        public virtual bool CanBeFullTextSearchEnabled => false;

        /// <summary>
        /// Gets a value indicating whether this instance can use in unique index.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance can use in unique index; otherwise, <b>false</b>.
        /// </value>
        public virtual bool CanUseInUniqueIndex => true;

        /// <summary>
        /// Gets a value indicating whether instances of this type always have a null value.
        /// </summary>
        /// <value><b>true</b> if always nullable; otherwise, <b>false</b>.</value>
        public virtual bool AlwaysNullable => false;

        /// <summary>
        /// Parameters of always-nullable types default to nullable. Other types default to
        /// non-nullable unless overridden.
        /// </summary>
        internal virtual bool DefaultNullable => AlwaysNullable;

        /// <summary>
        /// Gets a value indicating whether this instance supports size.
        /// </summary>
        /// <value><b>true</b> if this instance supports size; otherwise, <b>false</b>.</value>
        public virtual bool SupportsSize => false;

        /// <summary>
        /// Gets a value indicating whether this instance supports "Max" size.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance supports "Max" size; otherwise, <b>false</b>.
        /// </value>
        public virtual bool SupportsMaxSize => AlwaysMaxSize;

        /// <summary>
        /// Gets a value indicating whether instances of this type always have a "Max" size.
        /// </summary>
        /// <value><b>true</b> if always has "Max" size; otherwise, <b>false</b>.</value>
        public virtual bool AlwaysMaxSize => false;

        /// <summary>
        /// Gets a value indicating whether this instance supports value list.
        /// </summary>
        /// <value>
        /// <b>true</b> if this instance supports value list; otherwise, <b>false</b>.
        /// </value>
        public virtual bool SupportsValueList => true;

        /// <summary>
        /// Gets a value indicating whether the maximum and minimum values are specified.
        /// </summary>
        /// <value><b>true</b> if supports range; otherwise, <b>false</b>.</value>
        public virtual bool SupportsRange => false;

        /// <summary>
        /// Gets the custom formatter that describes how the parameter is represented
        /// in a language-specific type.
        /// </summary>
        /// <value>The custom formatter.</value>
        public ICustomFormatter ParameterFormatter { get; private set; }

        /// <summary>
        /// Gets the minimum value of the range.
        /// </summary>
        /// <value>The minimum value.</value>
        public virtual object MinValue => throw new NotSupportedException();

        /// <summary>
        /// Gets the maximum value of the range.
        /// </summary>
        /// <value>The maximum value.</value>
        public virtual object MaxValue => throw new NotSupportedException();
		/// <summary>
		/// Gets the default value.
		/// </summary>
		/// <value>The default value.</value>
		public abstract object DefaultValue { get; }

        /// <summary>
        /// Gets the default mantissa length.
        /// </summary>
        /// <value>The default mantissa length.</value>
        public static int DefaultMantissaLength => 4;

        /// <summary>
        /// Lists the types this type can convert to. SupportsConversionTo also accepts the type
        /// itself even if it is absent from this list.
        /// </summary>
        public abstract List<ParameterType> GetConversionList();
        /// <summary>
        /// An unknown code throws from GetType rather than returning false.
        /// </summary>
        public bool SupportsConversionTo(int typeId)
        {
            return SupportsConversionTo(GetType(typeId));
        }

        public bool SupportsConversionTo(ParameterType type)
        {
            // The object cast makes this a plain reference check that bypasses the overloaded ==
            // operator.
            if ((object)type == null)
                return false;

            // A type always converts to itself, even when its own conversion list leaves it out.
            // Contains matches by TypeId through Equals, not by reference.
            return (TypeId == type.TypeId) || GetConversionList().Contains(type);
        }

        /// <summary>
        /// Получает список операторов сравнения, поддерживаемых типом.
        /// </summary>
        /// <returns>Список операторов сравнения, поддерживаемых типом.</returns>
        public abstract List<ComparisonOperator> GetComparisonOperators();

        #region Predefined types

        /// <summary>
        /// Contains information on a date and time value between January 1, 1753 through December 31, 9999 with an accuracy of three hundredths of a second.
        /// </summary>
        public static readonly ParameterType Date = new DateParameterType();

        /// <summary>
        /// Contains character strings that are either a variable length.
        /// </summary>
        /// <b>Size:</b> 1 to 8,000 characters;
        /// <b>Max Value:</b> 255 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType VarChar = new VarCharParameterType();

        /// <summary>
        /// Contains integer (whole number) data from -2,147,483,648 through 2,147,483,647.
        /// </summary>
        /// <b>Size:</b> 4 bytes;
        /// <b>Max Value:</b> 2147483647;
        /// <b>Min Value:</b> -2147483648.
        public static readonly ParameterType Int = new IntParameterType();

        /// <summary>
        /// Enables the reading and writing of a floating-point value.
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 1.79769313486233E+308;
        /// <b>Min Value:</b> -1.79769313486232E+308.
        public static readonly ParameterType Float = new FloatParameterType();

        /// <summary>
        /// Represents a value that is true or false.
        /// </summary>
        /// <b>Size:</b> 1 bit;
        /// <b>Max Value:</b> -;
        /// <b>Min Value:</b> -.
        public static readonly ParameterType Boolean = new BooleanParameterType();

        /// <summary>
        /// Contains a single character.
        /// </summary>
        /// <b>Size:</b> 1 characters;
        /// <b>Max Value:</b> 1 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType Char = new CharParameterType();

        /// <summary>
        /// Contains a maximum of 2,147,483,647 bytes of data, or a maximum string length of 1,073,741,823 Unicode characters if you use the max constant. 
        /// </summary>
        /// <b>Size:</b> 1 to 2,147,483,647 characters;
        /// <b>Max Value:</b> 2,147,483,647 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType Text = new TextParameterType();

        /// <summary>
        /// Contains integer (whole number) data from 0 through 255.
        /// </summary>
        public static readonly ParameterType TinyInt = new TinyIntParameterType();

        /// <summary>
        /// Fractional seconds will be stored to 3 decimal places, for example .001 (millisecond).
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 23:59:59.999;
        /// <b>Min Value:</b> -.
        public static readonly ParameterType Time = new TimeParameterType();

        /// <summary>
        /// Represents a floating point number.
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 1.79769313486233E+308;
        /// <b>Min Value:</b> -1.79769313486232E+308.
        public static readonly ParameterType Real = new RealParameterType();

        /// <summary>
        /// Contains a currency value from -922,337,203,685,477.5808 through +922,337,203,685,477.5807, with four decimal places.
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 922337203685477.5807;
        /// <b>Min Value:</b> -922337203685477.5808.
        public static readonly ParameterType Money = new MoneyParameterType();

        /// <summary>
        /// Monetary or currency values from -214,748.3648 through +214,748.3647, with four decimal places.
        /// </summary>
        /// <b>Size:</b> 4 bytes;
        /// <b>Max Value:</b> 214748.3647;
        /// <b>Min Value:</b> -214748.3648.
        public static readonly ParameterType SmallMoney = new SmallMoneyParameterType();

        /// <summary>
        /// Contains a date/time value from January 1, 1753, through December 31, 9999.
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 9999-12-31;
        /// <b>Min Value:</b> 1753-01-01.
        public static readonly ParameterType DateTime = new DateTimeParameterType();

        /// <summary>
        /// Contains Windows icon and/or cursor images in either .ico or .cur formats.
        /// </summary>
        /// <b>Size:</b> 2,147,483,647 bytes;
        /// <b>Max Value:</b> -;
        /// <b>Min Value:</b> -.
        public static readonly ParameterType Icon = new IconParameterType();

        /// <summary>
        /// Contains a maximum of 2,147,483,647 bytes of data, or a maximum string length of 2,147,483,647 bytes if you use max constant. 
        /// </summary>
        /// <b>Size:</b> 1 to 2,147,483,647 bytes;
        /// <b>Max Value:</b> 2,147,483,647 bytes;
        /// <b>Min Value:</b> 1 bytes.
        public static readonly ParameterType VarBinary = new VarBinaryParameterType();

        /// <summary>
        /// Contains fixed-length binary data.
        /// </summary>
        /// <b>Size:</b> 8,000 bytes;
        /// <b>Max Value:</b> 8000 bytes;
        /// <b>Min Value:</b> 1 bytes.
        public static readonly ParameterType Binary = new BinaryParameterType();

        /// <summary>
        /// Represents a floating point number.
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 1.79769313486233E+308;
        /// <b>Min Value:</b> -1.79769313486232E+308;
        /// <b>Mantissa Length:</b> 4.
        public static readonly ParameterType Percent = new PercentParameterType();

        /// <summary>
        /// Contains variable-length Unicode character data. 
        /// </summary>
        /// <b>Size:</b> 1 to 4,000 characters;
        /// <b>Max Value:</b> 255 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType NVarChar = new NVarCharParameterType();

        /// <summary>
        /// Undocumented parameter type.
        /// </summary>
        /// <b>Size:</b> 255 characters;
        /// <b>Max Value:</b> 255 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType Password = new PasswordParameterType();

        /// <summary>
        /// Contains fixed-length Unicode character data.
        /// </summary>
        /// <b>Size:</b> 4,000 characters;
        /// <b>Max Value:</b> 4000 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType NChar = new NCharParameterType();

        /// <summary>
        /// Contains a maximum of 2,147,483,647 bytes of data, or a maximum string length of 1,073,741,823 Unicode characters if you use max constant. 
        /// </summary>
        /// <b>Size:</b> 1 to 1,073,741,823 characters;
        /// <b>Max Value:</b> 1,073,741,823 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType NText = new NTextParameterType();

        /// <summary>
        /// Gets a unique identification number value.
        /// </summary>
        /// <b>Size:</b> 16 bytes;
        /// <b>Max Value:</b> -;
        /// <b>Min Value:</b> -.
        public static readonly ParameterType UniqueIdentifier = new UniqueIdentifierParameterType();

        /// <summary>
        /// Contains integer (whole number) data from -10^38 +1 through 10^38 -1.
        /// </summary>
        /// <b>Size:</b> 17 bytes;
        /// <b>Max Value:</b> 99999999999999999999999999999999999999;
        /// <b>Min Value:</b> -99999999999999999999999999999999999999.
        public static readonly ParameterType Decimal = new DecimalParameterType();

        /// <summary>
        /// Contains integer (whole number) data from -2^63 (-9,223,372,036,854,775,808) through 2^63-1 (9,223,372,036,854,775,807).
        /// </summary>
        /// <b>Size:</b> 8 bytes;
        /// <b>Max Value:</b> 9223372036854775807;
        /// <b>Min Value:</b> -9223372036854775808.
        public static readonly ParameterType BigInt = new BigIntParameterType();

        /// <summary>
        /// Contains integer (whole number) data from -32,768 through 32,767.
        /// </summary>
        /// <b>Size:</b> 2 bytes;
        /// <b>Max Value:</b> 32767;
        /// <b>Min Value:</b> -32768.
        public static readonly ParameterType SmallInt = new SmallIntParameterType();

        /// <summary>
        /// Contains a variable-length stream of binary data ranging between 0 and 2,147,483,647 bytes.
        /// </summary>
        /// <b>Size:</b> 0 to 2,147,483,647 bytes;
        /// <b>Max Value:</b> 2,147,483,647 bytes;
        /// <b>Min Value:</b> 0 bytes.
        public static readonly ParameterType Image = new ImageParameterType();

        /// <summary>
        /// Contains variable-length HTML markup data.
        /// </summary>
        /// <b>Size:</b> 1 to 2,147,483,647 characters;
        /// <b>Max Value:</b> 2,147,483,647 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType Html = new HtmlParameterType();

        /// <summary>
        /// Contains variable-length RTF markup data.
        /// </summary>
        /// <b>Size:</b> 1 to 2,147,483,647 characters;
        /// <b>Max Value:</b> 2,147,483,647 characters;
        /// <b>Min Value:</b> 1 characters.
        public static readonly ParameterType Rtf = new RtfParameterType();

        /// <summary>
        /// Contains variable-length таблицы данных.
        /// </summary>
        /// <b>Size:</b> 0 to 2,147,483,647 characters;
        /// <b>Max Value:</b> 2,147,483,647 characters;
        /// <b>Min Value:</b> 0 characters.
        public static readonly ParameterType DataDable = new DataTableParameterType();

        /// <summary>
        /// A shared instance returned by GetType for its code.
        /// </summary>
        public static readonly ParameterType XMLParameterTypeInstance = new XmlParameterType();

        /// <summary>
        /// A shared instance returned by GetType for its code.
        /// </summary>
        public static readonly ParameterType DateTimeWithOffsetTypeInstance = new DateTimeWithOffsetParameterType();

        #endregion

        #region Фабричные методы

        /// <summary>
        /// Every ParameterTypeId value needs a case here. GetTypeList walks all enum values, so a
        /// value without a case makes it throw instead of skipping that value.
        /// </summary>
        internal static ParameterType GetType(ParameterTypeId id)
        {
            switch (id)
            {
                case ParameterTypeId.Date:
                    return Date;
                case ParameterTypeId.VarChar:
                    return VarChar;
                case ParameterTypeId.Int:
                    return Int;
                case ParameterTypeId.Float:
                    return Float;
                case ParameterTypeId.Boolean:
                    return Boolean;
                case ParameterTypeId.Char:
                    return Char;
                case ParameterTypeId.Text:
                    return Text;
                case ParameterTypeId.TinyInt:
                    return TinyInt;
                case ParameterTypeId.Time:
                    return Time;
                case ParameterTypeId.Real:
                    return Real;
                case ParameterTypeId.Money:
                    return Money;
                case ParameterTypeId.SmallMoney:
                    return SmallMoney;
                case ParameterTypeId.DateTime:
                    return DateTime;
                case ParameterTypeId.Icon:
                    return Icon;
                case ParameterTypeId.VarBinary:
                    return VarBinary;
                case ParameterTypeId.Binary:
                    return Binary;
                case ParameterTypeId.Percent:
                    return Percent;
                case ParameterTypeId.NVarChar:
                    return NVarChar;
                case ParameterTypeId.Password:
                    return Password;
                case ParameterTypeId.NChar:
                    return NChar;
                case ParameterTypeId.NText:
                    return NText;
                case ParameterTypeId.UniqueIdentifier:
                    return UniqueIdentifier;
                case ParameterTypeId.Decimal:
                    return Decimal;
                case ParameterTypeId.BigInt:
                    return BigInt;
                case ParameterTypeId.SmallInt:
                    return SmallInt;
                case ParameterTypeId.Image:
                    return Image;
                case ParameterTypeId.Html:
                    return Html;
                case ParameterTypeId.Rtf:
                    return Rtf;
                case ParameterTypeId.XML:
                    return XMLParameterTypeInstance;
                case ParameterTypeId.DateTimeWithOffset:
                    return DateTimeWithOffsetTypeInstance;
                case ParameterTypeId.DataTable:
                    return DataDable;
                default:
                    // The message carries both the enum name and its numeric code, because ids
                    // cast from int may not match any named value.
                    throw new ArgumentException($"{Strings.Messages.UnknownDataTypeError} = {id.EnumToString()} (code = {(int)id})", nameof(id));
            }
        }

        /// <summary>
        /// Matches exact runtime types only. A derived class such as System.Drawing.Bitmap, or a
        /// nullable type such as int?, gets no match and yields null. Strings map to NVarChar,
        /// double maps to Float and float maps to Real, so types such as VarChar, Money or Text are
        /// never returned from here.
        /// </summary>
        public static ParameterType GetType(Type languageType)
        {
            if (languageType == typeof(int))
                return Int;
            else if (languageType == typeof(System.DateTime))
                return DateTime;
            else if (languageType == typeof(string))
                return NVarChar;
            else if (languageType == typeof(byte))
                return TinyInt;
            else if (languageType == typeof(double))
                return Float;
            else if (languageType == typeof(bool))
                return Boolean;
            else if (languageType == typeof(float))
                return Real;
            else if (languageType == typeof(decimal))
                return Decimal;
            else if (languageType == typeof(byte[]))
                return VarBinary;
            else if (languageType == typeof(Guid))
                return UniqueIdentifier;
            else if (languageType == typeof(long))
                return BigInt;
            else if (languageType == typeof(short))
                return SmallInt;
            else if (languageType == typeof(IconImage) || languageType == typeof(System.Drawing.Icon))
                return Icon;
            else if (languageType == typeof(System.Drawing.Image))
                return Image;
            else if (languageType == typeof(System.Data.DataTable))
                return DataDable;

            // Callers must handle null for any unmapped type, including a null argument.
            return null;
        }

        /// <summary>
        /// The int is cast without a range check. An undefined code reaches the default branch and
        /// throws ArgumentException rather than returning null.
        /// </summary>
        public static ParameterType GetType(int id)
        {
            return GetType((ParameterTypeId)id);
        }

        /// <summary>
        /// The result follows the order of the ParameterTypeId values. The capacity is sized for
        /// all values even when unsupported types are filtered out.
        /// </summary>
        public static List<ParameterType> GetTypeList(bool supportedOnly)
        {
            var list = new List<ParameterType>(AdvancedEnumsExtensions.EnumHelper<ParameterTypeId>.AllValues.Length);
            foreach (var value in AdvancedEnumsExtensions.EnumHelper<ParameterTypeId>.AllValues)
            {
                var type = GetType(value);
                // When supportedOnly is false, every type is listed regardless of IsSupported.
                if (type.IsSupported || !supportedOnly)
                    list.Add(type);
            }
            
            return list;
        }

        #endregion

        /// <summary>
        /// Called from the base constructor, before any derived constructor body has run. Overrides
        /// may read TypeId, but must not rely on fields that a derived constructor sets.
        /// </summary>
        internal virtual ParameterFormatter GetParameterFormatter()
        {
            return new ParameterFormatter();
        }

        /// <summary>
        /// Appends to the caller's list without clearing or removing duplicates. Calling it twice
        /// on the same list adds every string type twice.
        /// </summary>
        internal static void AddStringTypes(List<ParameterType> types)
        {
            types.AddRange(new ParameterType[]
            {
                VarChar,
                Char,
                NVarChar,
                NChar,
                Text,
                NText,
                Html,
                Rtf,
                Password,
            });
        }

        /// <summary>
        /// Creates a parameter of this type that belongs to the given collection.
        /// </summary>
        internal abstract Parameters.Parameter CreateParameter(ParameterCollection owner, ParameterInfo info);

        /// <summary>
        /// TypeId is assigned before the formatter is created, so a GetParameterFormatter override
        /// can already see the type code.
        /// </summary>
        internal ParameterType(ParameterTypeId id)
        {
            TypeId = id;
            ParameterFormatter = GetParameterFormatter();
        }

        internal ParameterTypeId TypeId { get; private set; }

        /// <summary>
        /// The numeric form of TypeId. GetType(int) maps it back to the same shared instance.
        /// </summary>
        public int Id => (int)TypeId;

        /// <summary>
        /// Метод, отвечающий за парсинг типа данных
        /// </summary>
        /// <param name="s">Строка, которую необходимо преобразовать в определённый тип данных</param>
        /// <param name="operator">Оператор сравнения/фильтрации.</param>
        /// <returns>Результат попытки парсинга. Возможны вернуть null</returns>
        public object Parse(string s, ComparisonOperator @operator = null)
        {
            // A null provider lets the type override choose its own culture.
            return Parse(s, null, @operator);
        }

        /// <summary>
        /// Метод, отвечающий за парсинг типа данных
        /// </summary>
        /// <param name="s">Строка, которую необходимо преобразовать в определённый тип данных</param>
        /// <param name="provider">Реализация интерфейса System.IFormatProvider, который предоставляет информацию для форматирования данных</param>
        /// <param name="operator">Оператор сравнения/фильтрации</param>        
        /// <returns>Результат попытки парсинга. Возможны вернуть null</returns>
        public object Parse(string s, IFormatProvider provider, ComparisonOperator @operator)
        {
            // Null and empty input both give null, so ParseString overrides never see an empty or
            // null string.
            if (string.IsNullOrEmpty(s))
                return null;
            
	        return ParseString(s, provider, @operator);
        }
        
        /// <summary>
        /// By default the input string itself is the parsed value. Types that need a real
        /// conversion override this.
        /// </summary>
        internal virtual object ParseString(string s, IFormatProvider provider, ComparisonOperator @operator)
        {
            return s;
        }

        /// <summary>
        /// A null provider selects the culture rules in the overload below.
        /// </summary>
        public bool TryParse(string s, out object result)
        {
            return TryParse(s, null, out result);
        }

        public bool TryParse(string s, IFormatProvider provider, out object result)
        {
            result = null;

            // Only null gives an early success with a null result. An empty string still goes to
            // TryParseString, unlike Parse, which maps empty to null.
            if (s == null)
                return true;
            
            // With no provider, the culture depends on the kind of type. Float types use the
            // invariant culture, date/time types keep a null provider for the override to resolve,
            // and all others use the current culture.
            if (provider == null)
            {
                if (IsFloat)
                {
                    provider = CultureInfo.InvariantCulture;
                    // Commas are turned into dots, so "3,5" and "3.5" both read as 3.5. This also
                    // means a comma can never act as a group separator here.
                    s = s.Replace(",", ".");
                }
                else if (!IsDateTime)
                    provider = CultureInfo.CurrentCulture;
            }

	        // Receives s after any comma replacement, with the resolved provider.
	        return TryParseString(s, provider, out result);
        }

        /// <summary>
        /// By default any string is accepted unchanged, so parsing never fails for types that keep
        /// this.
        /// </summary>
        internal virtual bool TryParseString(string s, IFormatProvider provider, out object result)
        {
            result = s;
            return true;
        }

        public object ParseDefaultValue(string s)
        {
            return ParseDefaultValue(s, null);
        }

        public object ParseDefaultValue(string s, IFormatProvider provider)
        {
            // Null and empty input both give null without reaching ParseDefaultValueString.
            if (string.IsNullOrEmpty(s))
                return null;

	        return ParseDefaultValueString(s, provider);
        }

        /// <summary>
        /// By default a default value is parsed like a search value, with no comparison operator.
        /// </summary>
        internal virtual object ParseDefaultValueString(string s, IFormatProvider provider, ComparisonOperator @operator = null)
        {
            return ParseString(s, provider, @operator);
        }

        public bool TryParseDefaultValue(string s, out object result)
        {
            return TryParseDefaultValue(s, null, out result);
        }

        public bool TryParseDefaultValue(string s, IFormatProvider provider, out object result)
        {
            result = null;

            // Null gives success with a null result. An empty string is passed on to
            // TryParseDefaultValueString.
            if (s == null)
                return true;

            // Unlike TryParse, this always falls back to the current culture and does no comma
            // handling for float types. As a result, a default value and a search value can be
            // read under different cultures.
            if (provider == null)
            {
                provider = CultureInfo.CurrentCulture;
            }

            return TryParseDefaultValueString(s, provider, out result);
        }

        /// <summary>
        /// By default this follows the same rules as TryParseString, after the culture has been
        /// resolved.
        /// </summary>
        internal virtual bool TryParseDefaultValueString(string s, IFormatProvider provider, out object result)
        {
            return TryParseString(s, provider, out result);
        }

        public string ConvertToString(object value)
        {
            // Booleans are written as 1 or 0 rather than True or False.
            if (value is bool)
            {
                var booleanValue = (bool)value;
                value = booleanValue ? 1 : 0;
            }
            // The invariant culture keeps the output culture-neutral; for example, 3.5 always
            // becomes "3.5", never "3,5".
            if (value != null)
                return Convert.ToString(value, CultureInfo.InvariantCulture);

            // Null becomes an empty string. Parse and ParseDefaultValue turn an empty string back
            // into null, so null round-trips.
            return string.Empty;
        }

        public override bool Equals(object obj)
        {
            // A non-ParameterType argument falls back to reference equality, which is always false
            // for a ParameterType instance.
            if (!(obj is ParameterType other))
                return base.Equals(obj);

            return Equals(other);
        }

        public override int GetHashCode()
        {
            // The hash comes from TypeId alone, matching Equals. Two instances with the same code
            // hash and compare as equal.
            return TypeId.GetHashCode();
        }

        public bool Equals(ParameterType other)
        {
            // The object cast keeps the null test a reference check and avoids the overloaded
            // operators.
            return (object)other != null && TypeId == other.TypeId;
        }

        public static bool operator ==(ParameterType obj1, ParameterType obj2)
        {
            // object.Equals returns true when both are null and false when only one is. Otherwise
            // it compares by TypeId through the virtual Equals.
            return object.Equals(obj1, obj2);
        }

        public static bool operator !=(ParameterType obj1, ParameterType obj2)
        {
            // Defined through == so that both operators always agree.
            return !(obj1 == obj2);
        }

        public override string ToString()
        {
            // Returns the type name in underscore notation.
            return Name;
        }

        /// <summary>
        /// Each concrete type supplies its own object parameter type.
        /// </summary>
        public abstract Type GetObjectParameterType();
    }
}
