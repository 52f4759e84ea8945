using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SelroLia.DOCs.Common.TextSerializers
{
    /// <summary>
    /// Counterpart of TextDataReader: writes objects, arrays, elements and attributes in one
    /// format (XML or JSON, by the concrete writer). Values are written as text the reader's typed
    /// readers parse back: numbers with invariant info, dates in round-trip form, Guids in the
    /// hyphenated form, byte arrays as Base64, enums by name. WriteAttribute and WriteElement skip
    /// a value equal to its default (or to the given default); the Forced variants always write.
    /// </summary>
    public abstract class TextDataWriter : IDisposable
    {
        /// <summary>
        /// True, если текущий Writer пишет XML-данные.
        /// </summary>
        public abstract bool IsXml { get; }

        /// <summary>
        /// True, если текущий Writer пишет JSON-данные.
        /// </summary>
        public abstract bool IsJson { get; }

        public abstract void WriteStartDocument();
        public abstract void WriteEndDocument();

        /// <summary>
        /// Начинает объект; в JSON внутри массива имя не пишется.
        /// </summary>
        public abstract void WriteStartObject(string name);

        /// <summary>
        /// Начинает принудительно-новый объект (в JSON объект получает своё имя и внутри массива).
        /// </summary>
        public abstract void WriteForcedStartObject(string name);
        public abstract void WriteEndObject();

        public abstract void WriteStartArray(string name);
        public abstract void WriteEndArray();

        public abstract void WriteStartElement(string name);
        public abstract void WriteEndElement();

        /// <summary>
        /// Пишет атрибут с текстовым значением (null не пишется).
        /// </summary>
        public abstract void WriteAttributeString(string name, string value);

        /// <summary>
        /// Пишет атрибут с префиксом пространства имён (в JSON префикс не пишется).
        /// </summary>
        public abstract void WriteAttributeString(string name, string value, string prefix, string ns);

        /// <summary>
        /// Пишет элемент с текстовым значением.
        /// </summary>
        public abstract void WriteElementString(string name, string value);

        /// <summary>
        /// Пишет значение текущего элемента.
        /// </summary>
        public abstract void WriteValueString(string value);

        /// <summary>
        /// Пишет готовые данные (XML или JSON) как есть внутрь текущего элемента.
        /// </summary>
        public abstract void WriteRaw(string data);

        public abstract void WriteComment(string text);

        /// <summary>
        /// Stream the writer writes to.
        /// </summary>
        public abstract Stream Output { get; }

        /// <summary>
        /// Writes the whole object in the writer's format (XML: through the type's registered XmlSerializer).
        /// </summary>
        public abstract void Serialize<T>(T value);
        public abstract void Flush();
        public abstract void Close();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }

        #region Typed writing

        public void WriteAttribute<T>(string name, T value)
        {
            if (!IsDefault(value))
                WriteAttributeString(name, ToText(value));
        }

        public void WriteAttribute<T>(string name, T value, T defaultValue)
        {
            if (!EqualityComparer<T>.Default.Equals(value, defaultValue) && value != null)
                WriteAttributeString(name, ToText(value));
        }

        public void WriteForcedAttribute<T>(string name, T value)
        {
            WriteAttributeString(name, ToText(value) ?? string.Empty);
        }

        public void WriteForcedAttribute<T>(string name, T value, string prefix, string ns)
        {
            WriteAttributeString(name, ToText(value) ?? string.Empty, prefix, ns);
        }

        /// <summary>
        /// Incremental export: a selected property is written even with its default value, so an
        /// import can overwrite it; a property that is not selected is never written.
        /// </summary>
        public void WriteAttribute<T>(string name, T value, bool incrementalMode, bool canWrite)
        {
            if (!canWrite)
                return;

            if (incrementalMode)
                WriteForcedAttribute(name, value);
            else
                WriteAttribute(name, value);
        }

        public void WriteAttribute<T>(string name, T value, T defaultValue, bool incrementalMode, bool canWrite)
        {
            if (!canWrite)
                return;

            if (incrementalMode)
                WriteForcedAttribute(name, value);
            else
                WriteAttribute(name, value, defaultValue);
        }

        public void WriteElement<T>(string name, T value, bool incrementalMode, bool canWrite)
        {
            if (!canWrite)
                return;

            if (incrementalMode)
                WriteForcedElement(name, value);
            else
                WriteElement(name, value);
        }

        /// <summary>
        /// In incremental mode an empty selected element is still written, so an import clears it.
        /// </summary>
        public void WriteInnerElement(string name, string data, bool incrementalMode, bool canWrite)
        {
            if (!canWrite)
                return;

            if (incrementalMode && string.IsNullOrEmpty(data))
            {
                WriteStartElement(name);
                WriteEndElement();
            }
            else
            {
                WriteInnerElement(name, data);
            }
        }

        public void WriteElement<T>(string name, T value)
        {
            if (!IsDefault(value))
                WriteElementString(name, ToText(value));
        }

        public void WriteForcedElement<T>(string name, T value)
        {
            WriteElementString(name, ToText(value) ?? string.Empty);
        }

        /// <summary>
        /// Пишет элемент, содержимое которого - готовые данные текущего формата.
        /// </summary>
        public void WriteInnerElement(string name, string data)
        {
            if (string.IsNullOrEmpty(data))
                return;

            WriteStartElement(name);
            WriteRaw(data);
            WriteEndElement();
        }

        public void WriteValue<T>(T value)
        {
            WriteValueString(ToText(value) ?? string.Empty);
        }

        /// <summary>
        /// Пишет значение как отдельный элемент массива (без имени в JSON, "Value" в XML).
        /// </summary>
        public void WriteOuterValue<T>(T value)
        {
            WriteElementString(IsXml ? "Value" : null, ToText(value) ?? string.Empty);
        }

        /// <summary>
        /// Пишет массив значений; пустой или null массив не пишется.
        /// </summary>
        public void WriteArray<T>(string name, IEnumerable<T> values)
        {
            if (values == null || !HasItems(values))
                return;

            WriteForcedArray(name, values);
        }

        /// <summary>
        /// Пишет массив значений, даже пустой.
        /// </summary>
        public void WriteForcedArray<T>(string name, IEnumerable<T> values)
        {
            WriteStartArray(name);
            if (values != null)
            {
                foreach (T value in values)
                    WriteOuterValue(value);
            }
            WriteEndArray();
        }

        private static bool HasItems<T>(IEnumerable<T> values)
        {
            using (IEnumerator<T> enumerator = values.GetEnumerator())
                return enumerator.MoveNext();
        }

        private static bool IsDefault<T>(T value)
        {
            if (value == null)
                return true;
            if (value is string s)
                return s.Length == 0;
            if (value is ICollection c)
                return c.Count == 0;
            return EqualityComparer<T>.Default.Equals(value, default(T));
        }

        /// <summary>
        /// Текст значения в том виде, в каком его читает TextDataReader.
        /// </summary>
        public static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return s;
                case bool b:
                    return b ? "true" : "false";
                case Enum e:
                    return e.ToString();
                case DateTime dt:
                    return dt.ToString("o", CultureInfo.InvariantCulture);
                case DateTimeOffset dto:
                    return dto.ToString("o", CultureInfo.InvariantCulture);
                case TimeSpan ts:
                    return ts.ToString("c", CultureInfo.InvariantCulture);
                case Guid g:
                    return g.ToString("D");
                case byte[] bytes:
                    return Convert.ToBase64String(bytes);
                case float f:
                    return f.ToString("R", NumberFormatInfo.InvariantInfo);
                case double d:
                    return d.ToString("R", NumberFormatInfo.InvariantInfo);
                case IFormattable formattable:
                    return formattable.ToString(null, NumberFormatInfo.InvariantInfo);
                default:
                    return value.ToString();
            }
        }

        #endregion
    }
}
