// ReSharper disable MemberHidesStaticFromOuterClass

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SelroLia.DOCs.Common.TextSerializers
{
    /// <summary>
    /// Abstract reader that walks XML or JSON text from a stream and hands typed values to callers.
    /// Subclasses supply navigation over objects, arrays and elements, plus the primitive and
    /// outer-value readers and the raw string readers for attributes and elements. This base class
    /// builds every typed attribute reader on ReadStringAttribute. It builds ReadBytesElement on
    /// ReadStringElement. Each attribute reader turns a missing or empty string into a default or
    /// null, and turns text it cannot parse into a zero-like value. The constructor refuses a null
    /// stream and exposes it as Input for subclasses to read from.
    /// </summary>
    public abstract class TextDataReader : IDisposable
    {
        /// <summary>
        /// Возвращает True, если текущий Reader читает XML-данные, или False, если текущий
        /// Reader читает JSON-данные.
        /// </summary>
        public abstract bool IsXml { get; }

        /// <summary>
        /// Возвращает True, если текущий Reader читает JSON-данные, или False, если текущий
        /// Reader читает XML-данные.
        /// </summary>
        public abstract bool IsJson { get; }

        /// <summary>
        /// Возвращает True, если текущим является элемент или объект.
        /// </summary>
        public abstract bool IsElement { get; }

        /// <summary>
        /// Возвращает имя текущего элемента или атрибута.
        /// </summary>
        public abstract string GetName();

        /// <summary>
        /// Возвращает имя текущего элемента или атрибута и переходит к следующему элементу.
        /// </summary>
        public abstract string GetNextName();

        /// <summary>
        /// Переходит в следующий элемент или к следующему атрибуту текущего объекта.
        /// </summary>
        public abstract void Read();

        /// <summary>
        /// Считывает начало данных и переходит к первому элементу или объекту.
        /// </summary>
        public abstract void ReadStartDocument();

        /// <summary>
        /// Считывает начало массива.
        /// </summary>
        /// <param name="name">
        /// Имя считываемого массива или null, если данные представлены в JSON-формате.
        /// </param>
        /// <returns>True, если операция закончилась успешно.</returns>
        public abstract bool ReadStartArray(string name);

        /// <summary>
        /// Считывает конец массива.
        /// </summary>
        public abstract void ReadEndArray();

        /// <summary>
        /// Считывает начало объекта.
        /// </summary>
        /// <param name="name">
        /// Имя считываемого объекта или null, если данные представлены в JSON-формате.
        /// </param>
        /// <returns>True, если операция закончилась успешно.</returns>
        public abstract bool ReadStartObject(string name);

        /// <summary>
        /// Считывает начало объекта.
        /// </summary>
        /// <param name="name">
        /// Имя считываемого объекта или null, если данные представлены в JSON-формате.
        /// </param>
        /// <param name="readAttrubutes">
        /// Метод, который будет вызван после перехода на объект, но перед чтением данных
        /// объекта. В данном методе можно считать атрибуты объекта.
        /// </param>
        /// <returns>True, если операция закончилась успешно.</returns>
        public abstract bool ReadStartObject(string name, Action readAttrubutes);

        /// <summary>
        /// Считывает начало принудительно-нового объекта.
        /// </summary>
        /// <param name="name">
        /// Имя считываемого объекта или null, если данные представлены в JSON-формате.
        /// </param>
        /// <returns>True, если операция закончилась успешно.</returns>
        public abstract bool ReadForcedStartObject(string name);

        /// <summary>
        /// Считывает начало принудительно-нового объекта.
        /// </summary>
        /// <param name="name">
        /// Имя считываемого объекта или null, если данные представлены в JSON-формате.
        /// </param>
        /// <param name="readAttrubutes">
        /// Метод, который будет вызван после перехода на объект, но перед чтением данных
        /// объекта. В данном методе можно считать атрибуты объекта.
        /// </param>
        /// <returns>True, если операция закончилась успешно.</returns>
        public abstract bool ReadForcedStartObject(string name, Action readAttrubutes);

        /// <summary>
        /// Считывает имя начала принудительно-нового объекта.
        /// </summary>
        public abstract string ReadForcedStartObjectName();

        /// <summary>
        /// Считывает конец объекта.
        /// </summary>
        public abstract void ReadEndObject();

        /// <summary>
        /// Возвращает True, если текущим элементом или атрибутом является объект с заданным именем.
        /// </summary>
        public abstract bool IsObject(string name);

        /// <summary>
        /// Считывает начало элемента.
        /// </summary>
        /// <param name="name">Имя считываемого элемента.</param>
        /// <returns>True, если операция закончилась успешно.</returns>
        public abstract bool ReadStartElement(string name);

        /// <summary>
        /// Возвращает True, если текущим элементом является конец элемента с заданным именем.
        /// </summary>
        public abstract bool IsEndElement(string name);

        /// <summary>
        /// Считывает конец элемента.
        /// </summary>
        public abstract void ReadEndElement();

        /// <summary>
        /// Метод считывает все значения объекта или элемента.
        /// </summary>
        public abstract T Deserialize<T>();

        /// <summary>
        /// Пропускает все данные объекта, массива или элемента.
        /// </summary>
        public abstract void Skip();

        /// <summary>
        /// Закрывает текущий TextDataReader и базовый объект Stream.
        /// </summary>
        public abstract void Close();

        #region Read simple values

        /// <summary>
        /// Readers of the current value, one per primitive type; how the text is converted and how
        /// far the position moves afterwards is left entirely to each subclass.
        /// </summary>
        public abstract bool ReadBoolValue();
        public abstract char ReadCharValue();
        public abstract sbyte ReadSByteValue();
        public abstract byte ReadByteValue();
        public abstract short ReadShortValue();
        public abstract ushort ReadUShortValue();
        public abstract int ReadIntValue();
        public abstract uint ReadUIntValue();
        public abstract long ReadLongValue();
        public abstract ulong ReadULongValue();
        public abstract float ReadFloatValue();
        public abstract double ReadDoubleValue();
        public abstract decimal ReadDecimalValue();
        public abstract string ReadStringValue();
        public abstract Guid ReadGuidValue();
        public abstract DateTime ReadDateTimeValue();
        public abstract TimeSpan ReadTimeSpanValue();

        #region Read values from outer object

        /// <summary>
        /// Counterparts of the simple value readers for values held by an outer object; the meaning
        /// of "outer" and the resulting reader position are defined by each subclass.
        /// </summary>
        public abstract bool ReadBoolOuterValue();
        public abstract char ReadCharOuterValue();
        public abstract sbyte ReadSByteOuterValue();
        public abstract byte ReadByteOuterValue();
        public abstract short ReadShortOuterValue();
        public abstract ushort ReadUShortOuterValue();
        public abstract int ReadIntOuterValue();
        public abstract uint ReadUIntOuterValue();
        public abstract long ReadLongOuterValue();
        public abstract ulong ReadULongOuterValue();
        public abstract float ReadFloatOuterValue();
        public abstract double ReadDoubleOuterValue();
        public abstract decimal ReadDecimalOuterValue();
        public abstract string ReadStringOuterValue();
        public abstract Guid ReadGuidOuterValue();
        public abstract DateTime ReadDateTimeOuterValue();
        public abstract TimeSpan ReadTimeSpanOuterValue();

        #endregion

        #region Read typed values

        /// <summary>
        /// Each overload takes the array name and a caller-owned collection that receives the
        /// items; element conversion, and whether the collection is touched when the array is
        /// absent, are up to the subclass.
        /// </summary>
        public abstract void ReadArray(string name, ICollection<bool> values);
        public abstract void ReadArray(string name, ICollection<char> values);
        public abstract void ReadArray(string name, ICollection<sbyte> values);
        public abstract void ReadArray(string name, ICollection<byte> values);
        public abstract void ReadArray(string name, ICollection<short> values);
        public abstract void ReadArray(string name, ICollection<ushort> values);
        public abstract void ReadArray(string name, ICollection<int> values);
        public abstract void ReadArray(string name, ICollection<uint> values);
        public abstract void ReadArray(string name, ICollection<long> values);
        public abstract void ReadArray(string name, ICollection<ulong> values);
        public abstract void ReadArray(string name, ICollection<float> values);
        public abstract void ReadArray(string name, ICollection<double> values);
        public abstract void ReadArray(string name, ICollection<decimal> values);
        public abstract void ReadArray(string name, ICollection<string> values);
        public abstract void ReadArray(string name, ICollection<Guid> values);
        public abstract void ReadArray(string name, ICollection<DateTime> values);
        public abstract void ReadArray(string name, ICollection<TimeSpan> values);

        #endregion

        #endregion

        #region Read attributes

        /// <summary>
        /// Метод возвращает имя текущего атрибута и переходит к следующему атрибуту.
        /// Если не осталось атрибутов для считывания, возвращает null.
        /// </summary>
        public abstract string ReadNextAttributeName();

        /// <summary>
        /// Метод считывает значение атрибута с указанным именем, преобразовав его в String.
        /// </summary>
        /// <param name="name">Имя считываемого атрибута.</param>
        public abstract string ReadStringAttribute(string name);

        /// <summary>
        /// Returns false both when the attribute is null or empty and when its text is not a
        /// boolean. bool.TryParse ignores case and surrounding whitespace, so " TRUE " gives true,
        /// while "1" or "yes" give false.
        /// </summary>
        public bool ReadBoolAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && bool.TryParse(value, out var b) && b;
        }

        /// <summary>
        /// Null comes back only for a null or empty attribute. Non-empty text that fails to parse
        /// gives false rather than null, so "yes" yields false, not null.
        /// </summary>
        public bool? ReadNullableBoolAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? bool.TryParse(value, out var b) && b : default(bool?);
        }

        /// <summary>
        /// char.TryParse succeeds only for a string of exactly one character; "ab" falls back to
        /// '\0', the same value returned for a missing attribute.
        /// </summary>
        public char ReadCharAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && char.TryParse(value, out var c) ? c : '\0';
        }

        /// <summary>
        /// Null only for a null or empty attribute; text longer than one character gives '\0', not
        /// null.
        /// </summary>
        public char? ReadNullableCharAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? char.TryParse(value, out var c) ? c : '\0' : default(char?);
        }

        /// <summary>
        /// NumberStyles.Number with the invariant culture allows surrounding whitespace, a leading
        /// or trailing sign, "," group separators and a "." point. "-5" parses, while "200"
        /// overflows sbyte, makes TryParse fail, and yields 0.
        /// </summary>
        public sbyte ReadSByteAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && sbyte.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var sb)
                ? sb
                : (sbyte)0;
        }

        /// <summary>
        /// A missing or empty attribute gives null, but out-of-range or malformed text gives 0, so
        /// 0 cannot distinguish "0" from "abc".
        /// </summary>
        public sbyte? ReadNullableSByteAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? sbyte.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var sb) ? sb : (sbyte)0 : default(sbyte?);
        }

        /// <summary>
        /// Same parsing rules as the sbyte reader; negative text such as "-1" is out of range for
        /// byte and yields 0.
        /// </summary>
        public byte ReadByteAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && byte.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var b)
                ? b
                : (byte)0;
        }

        /// <summary>
        /// Null only for a null or empty attribute; unparsable or out-of-range text gives 0.
        /// </summary>
        public byte? ReadNullableByteAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? byte.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var b) ? b : (byte)0 : default(byte?);
        }

        /// <summary>
        /// Invariant NumberStyles.Number parsing: "1,000" gives 1000 because "," is the invariant
        /// group separator, while "40000" overflows short and yields 0.
        /// </summary>
        public short ReadShortAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && short.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var s)
                ? s
                : (short)0;
        }

        /// <summary>
        /// Null for a null or empty attribute, 0 for any text that short.TryParse rejects.
        /// </summary>
        public short? ReadNullableShortAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? short.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var s) ? s : (short)0 : default(short?);
        }

        /// <summary>
        /// Same rules for ushort; "65536" or "-3" fail and yield 0.
        /// </summary>
        public ushort ReadUShortAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && ushort.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var u)
                ? u
                : (ushort)0;
        }

        /// <summary>
        /// The nested conditional keeps the failed-parse result at 0 and reserves null for a null
        /// or empty attribute.
        /// </summary>
        public ushort? ReadNullableUShortAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ?
                ushort.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var u)
                ? u : (ushort)0 :
                default(ushort?);
        }

        /// <summary>
        /// Because NumberStyles.Number allows a decimal point, text such as "12.00" parses as 12
        /// when the fractional digits are zero, but "12.5" fails and yields 0.
        /// </summary>
        public int ReadIntAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && int.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var i)
                ? i
                : 0;
        }

        /// <summary>
        /// Null only when the attribute is null or empty; any parse failure gives 0.
        /// </summary>
        public int? ReadNullableIntAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? int.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var i) ? i : 0 : default(int?);
        }

        /// <summary>
        /// Invariant NumberStyles.Number parsing into uint; "-1" is rejected and yields 0.
        /// </summary>
        public uint ReadUIntAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && uint.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var ui)
                ? ui
                : 0;
        }

        /// <summary>
        /// The explicit uint? cast gives both branches of the outer conditional the same nullable
        /// type, so 0 is returned on a failed parse and null on a missing value.
        /// </summary>
        public uint? ReadNullableUIntAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? (uint?)(uint.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var ui) ? ui : 0) : default(uint?);
        }

        /// <summary>
        /// Invariant NumberStyles.Number parsing into long; overflow or malformed text yields 0L.
        /// </summary>
        public long ReadLongAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && long.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var l)
                ? l
                : 0L;
        }

        /// <summary>
        /// Null for a null or empty attribute, 0L for text long.TryParse rejects.
        /// </summary>
        public long? ReadNullableLongAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? long.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var l) ? l : 0L : default(long?);
        }

        /// <summary>
        /// Invariant NumberStyles.Number parsing into ulong; any sign other than a zero value, such
        /// as "-2", fails and yields 0UL.
        /// </summary>
        public ulong ReadULongAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && ulong.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var ul)
                ? ul
                : 0UL;
        }

        /// <summary>
        /// The ulong? cast lines up the branch types; a failed parse gives 0UL, and a null or empty
        /// attribute gives null.
        /// </summary>
        public ulong? ReadNullableULongAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? (ulong?)(ulong.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out var ul) ? ul : 0UL) : default(ulong?);
        }

        /// <summary>
        /// Floating types use NumberStyles.Float with the invariant culture: whitespace, a leading
        /// sign, "." and an exponent are allowed, but no group separators. "1.5e3" gives 1500, and
        /// "1,5" fails and yields 0.
        /// </summary>
        public float ReadFloatAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && float.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var f)
                ? f
                : 0F;
        }

        /// <summary>
        /// Null only for a null or empty attribute; text rejected by float.TryParse gives 0F.
        /// </summary>
        public float? ReadNullableFloatAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? float.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var f) ? f : 0F : default(float?);
        }

        /// <summary>
        /// Same NumberStyles.Float rules as the float reader, so the result does not depend on the
        /// thread culture; "2.5" is always two and a half.
        /// </summary>
        public double ReadDoubleAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && double.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d)
                ? d
                : 0D;
        }

        /// <summary>
        /// Null for a null or empty attribute, 0D for unparsable text.
        /// </summary>
        public double? ReadNullableDoubleAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? double.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d) ? d : 0D : default(double?);
        }

        /// <summary>
        /// Decimal is parsed with NumberStyles.Float rather than Number, so exponents are accepted
        /// ("1e2" gives 100) but "1,000" is rejected and yields decimal.Zero.
        /// </summary>
        public decimal ReadDecimalAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && decimal.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d)
                ? d
                : decimal.Zero;
        }

        /// <summary>
        /// Null only when the attribute is null or empty; rejected text gives decimal.Zero.
        /// </summary>
        public decimal? ReadNullableDecimalAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? decimal.TryParse(value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out var d) ? d : decimal.Zero : default(decimal?);
        }

        /// <summary>
        /// Guid.TryParse accepts its standard textual layouts; anything else, like a missing
        /// attribute, gives Guid.Empty.
        /// </summary>
        public Guid ReadGuidAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && Guid.TryParse(value, out var g)
                ? g
                : default;
        }

        /// <summary>
        /// The Guid? cast unifies the branches; a malformed value returns Guid.Empty, not null.
        /// </summary>
        public Guid? ReadNullableGuidAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? (Guid?)(Guid.TryParse(value, out var g) ? g : default(Guid)) : default(Guid?);
        }

        /// <summary>
        /// Unlike the numeric readers, DateTime.TryParse is called without a format provider, so
        /// the current culture decides how text like "03/04/2020" is read. Failure gives
        /// default(DateTime).
        /// </summary>
        public DateTime ReadDateTimeAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && DateTime.TryParse(value, out var dt)
                ? dt
                : default;
        }

        /// <summary>
        /// Null only for a null or empty attribute; text that does not parse gives
        /// default(DateTime), culture-dependent as in the non-nullable reader.
        /// </summary>
        public DateTime? ReadNullableDateTimeAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? (DateTime?)(DateTime.TryParse(value, out var dt) ? dt : default(DateTime)) : default(DateTime?);
        }

        /// <summary>
        /// TimeSpan.TryParse also uses the current culture here; "01:30:00" gives one hour thirty
        /// minutes, and failure gives TimeSpan.Zero.
        /// </summary>
        public TimeSpan ReadTimeSpanAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && TimeSpan.TryParse(value, out var dt)
                ? dt
                : default;
        }

        /// <summary>
        /// A missing or empty attribute gives null; unparsable text gives TimeSpan.Zero.
        /// </summary>
        public TimeSpan? ReadNullableTimeSpanAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) ? (TimeSpan?)(TimeSpan.TryParse(value, out var dt) ? dt : default(TimeSpan)) : default(TimeSpan?);
        }

        /// <summary>
        /// Keeps three cases apart: a null string gives null, an empty string gives an empty array,
        /// and any other text is decoded as Base64. Convert.FromBase64String throws FormatException
        /// on invalid text instead of falling back to a default.
        /// </summary>
        public byte[] ReadBytesAttribute(string name)
        {
            var value = ReadStringAttribute(name);
            return value != null && value.Length > 0
                ? Convert.FromBase64String(value)
                : value != null && value.Length == 0
                    ? Array.Empty<byte>()
                    : (byte[])null;
        }

        /// <summary>
        /// T must be an enum type, or Enum.TryParse throws ArgumentException. Names are matched
        /// case-sensitively, numeric text such as "7" converts even if no member has that value,
        /// and comma-separated names combine. A missing attribute or a failed parse returns
        /// defaultValue.
        /// </summary>
        public T ReadAttribute<T>(string name, T defaultValue)
            where T : struct
        {
            var value = ReadStringAttribute(name);
            return !string.IsNullOrEmpty(value) && Enum.TryParse(value, out T result) ? result : defaultValue;
        }

        /// <summary>
        /// Passes this reader and the name to TextDataAction&lt;T&gt;.Instance, which decides which
        /// typed read runs for T; nothing is parsed in this class.
        /// </summary>
        public T ReadAttribute<T>(string name) => TextDataAction<T>.Instance.Read(this, name);

        #endregion

        #region Read typed elements

        /// <summary>
        /// Element readers are all abstract; unlike the attribute readers above, their fallback
        /// values for missing or malformed text are chosen by each subclass.
        /// </summary>
        public abstract bool ReadBoolElement(string name);
        public abstract bool? ReadNullableBoolElement(string name);
        public abstract char ReadCharElement(string name);
        public abstract char? ReadNullableCharElement(string name);
        public abstract sbyte ReadSByteElement(string name);
        public abstract sbyte? ReadNullableSByteElement(string name);
        public abstract byte ReadByteElement(string name);
        public abstract byte? ReadNullableByteElement(string name);
        public abstract short ReadShortElement(string name);
        public abstract short? ReadNullableShortElement(string name);
        public abstract ushort ReadUShortElement(string name);
        public abstract ushort? ReadNullableUShortElement(string name);
        public abstract int ReadIntElement(string name);
        public abstract int? ReadNullableIntElement(string name);
        public abstract uint ReadUIntElement(string name);
        public abstract uint? ReadNullableUIntElement(string name);
        public abstract long ReadLongElement(string name);
        public abstract long? ReadNullableLongElement(string name);
        public abstract ulong ReadULongElement(string name);
        public abstract ulong? ReadNullableULongElement(string name);
        public abstract float ReadFloatElement(string name);
        public abstract float? ReadNullableFloatElement(string name);
        public abstract double ReadDoubleElement(string name);
        public abstract double? ReadNullableDoubleElement(string name);
        public abstract decimal ReadDecimalElement(string name);
        public abstract decimal? ReadNullableDecimalElement(string name);
        public abstract string ReadStringElement(string name);
        public abstract Guid ReadGuidElement(string name);
        public abstract Guid? ReadNullableGuidElement(string name);
        public abstract DateTime ReadDateTimeElement(string name);
        public abstract DateTime? ReadNullableDateTimeElement(string name);
        public abstract TimeSpan ReadTimeSpanElement(string name);
        public abstract TimeSpan? ReadNullableTimeSpanElement(string name);

        /// <summary>
        /// Mirrors ReadBytesAttribute over ReadStringElement: null stays null, empty becomes an
        /// empty array, and other text is Base64-decoded, throwing FormatException when invalid.
        /// </summary>
        public byte[] ReadBytesElement(string name)
        {
            var value = ReadStringElement(name);
            return value != null && value.Length > 0
                ? Convert.FromBase64String(value)
                : value != null && value.Length == 0
                    ? Array.Empty<byte>()
                    : null;
        }

        /// <summary>
        /// Element counterpart of ReadAttribute&lt;T&gt;(name, defaultValue) with the same struct
        /// constraint; conversion and the fallback to defaultValue are implemented by subclasses.
        /// </summary>
        public abstract T ReadElement<T>(string name, T defaultValue)
            where T : struct;

        #endregion

        /// <summary>
        /// The stream passed to the constructor; it is never null, and subclasses read their text
        /// from it.
        /// </summary>
        public Stream Input { get; }

        /// <summary>
        /// Rejects a null stream at construction, so later code can use Input without a null check.
        /// </summary>
        protected TextDataReader(Stream input) => Input = input ?? throw new ArgumentNullException(nameof(input));

        /// <summary>
        /// The base implementation only suppresses finalization; it neither calls Close nor
        /// disposes Input, so subclasses that own resources must override it.
        /// </summary>
        public virtual void Dispose() => GC.SuppressFinalize(this);
    }
}
