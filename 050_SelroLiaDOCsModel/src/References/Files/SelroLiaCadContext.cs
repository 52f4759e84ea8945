/*
 * Holds named variables, each with a real and a text part, plus an opaque geometry byte block for
 * an interactive document session, and converts them to and from a binary form. The byte-array
 * constructor parses that form and GetData writes it in the same field order: version, variable
 * count, then per variable the name, real and text, then the geometry length and its bytes.
 * Strings are stored as a byte count followed by UTF-16 little-endian bytes. The dictionary
 * members mostly forward to the inner dictionary; Add and the indexer also reject null or empty
 * names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelroLia.DOCs.Model.References.Files
{
    /// <summary>
    /// Параметры и геометрия, используемые во время сеанса работы с интерактивным документом.
    /// </summary>
    public class SelroLiaCadContext : IDictionary<string, SelroLiaCadVariableValue>
    {
        /// <summary>
        /// Maps each name to a mutable variable object, so changing an object obtained from a
        /// lookup changes what GetData later writes.
        /// </summary>
        Dictionary<string, SelroLiaCadVariableValue> _variables;
        /// <summary>
        /// Stays null unless the byte-array constructor finds a non-empty geometry block; it is
        /// written back unchanged by GetData.
        /// </summary>
        byte[] _geometry;

		/// <summary>
		/// Инициализирует новый экземпляр класса "Данные интерактивного документа".
		/// </summary>
		public SelroLiaCadContext()
        {
            _variables = new Dictionary<string, SelroLiaCadVariableValue>();
        }

		/// <summary>
		/// Инициализирует новый экземпляр класса "Данные интерактивного документа" из данных, считанных в поток.
		/// </summary>
		/// <param name="data"></param>
		public SelroLiaCadContext(byte[] data)
        {
            // Missing or empty input yields an empty context with no geometry, the same result as
            // the parameterless constructor.
            if (data == null || data.Length == 0)
            {
                _variables = new Dictionary<string, SelroLiaCadVariableValue>();
                return;
            }

            using (MemoryStream stream = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                // Versions above 0 are rejected; GetData always writes 0, so its own output is
                // accepted.
                int version = reader.ReadInt32();
                if (version > 0)
                {
                    throw new NotSupportedException();
                }

                // Each variable needs at least 16 bytes (name length, double, text length), so a
                // count that the remaining bytes cannot hold is rejected before the dictionary is
                // sized with it.
                int count = ReadLength(reader, sizeof(int) + sizeof(double) + sizeof(int));
                _variables = new Dictionary<string, SelroLiaCadVariableValue>(count);

                for (int i = 0; i < count; i++)
                {
                    string name = ReadString(reader);
                    SelroLiaCadVariableValue value = new SelroLiaCadVariableValue();
                    value.Real = reader.ReadDouble();
                    value.Text = ReadString(reader);

                    // A repeated name in the data does not throw; the later entry replaces the
                    // earlier one.
                    _variables[name] = value;
                }

                // A zero length leaves the geometry null instead of storing an empty array.
                int length = ReadLength(reader, 1);
                if (length > 0)
                {
                    _geometry = new byte[length];

                    for (int i = 0; i < length; i++)
                    {
                        _geometry[i] = reader.ReadByte();
                    }
                }
            }
        }

        /// <summary>
        /// Reads a 32-bit count and checks it against the bytes left in the stream, given the
        /// minimum size of one item. With 40 bytes remaining and itemSize 16, any count above 2
        /// throws EndOfStreamException; a negative count throws InvalidDataException.
        /// </summary>
        private static int ReadLength(BinaryReader reader, int itemSize)
        {
            int count = reader.ReadInt32();
            if (count < 0)
                throw new InvalidDataException();

            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count > remaining / itemSize)
                throw new EndOfStreamException();

            return count;
        }

        /// <summary>
        /// The prefix counts bytes, not characters, so a three-character name is stored as 6
        /// followed by 6 bytes.
        /// </summary>
        private static String ReadString(BinaryReader reader)
        {
            int count = ReadLength(reader, 1);

            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = reader.ReadByte();
            }

            // A zero-length string decodes to an empty string, so text written as null comes back
            // as empty after a round trip.
            return Encoding.Unicode.GetString(bytes);
        }

		/// <summary>
		/// Возвращает собранные данные в массиве байтов.
		/// </summary>
		public byte[] GetData()
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // The format version; the constructor reads this value first.
                writer.Write(0);

                writer.Write(_variables.Count);
                foreach (var item in _variables)
                {
                    WriteString(writer, item.Key);
                    writer.Write(item.Value.Real);
                    WriteString(writer, item.Value.Text);
                }

                // No geometry is written as a zero length, which the constructor reads back as
                // null geometry.
                if (_geometry == null)
                {
                    writer.Write(0);
                }
                else
                {
                    writer.Write(_geometry.Length);
                    foreach (byte value in _geometry)
                    {
                        writer.Write(value);
                    }
                }

                writer.Flush();
                // The writer is flushed first so every buffered byte reaches the memory stream
                // before its buffer is returned.
                return stream.GetBuffer();
            }
        }

        private static void WriteString(BinaryWriter writer, String str)
        {
            // A null string is written as a zero byte count, the same as an empty string.
            byte[] bytes = str == null ? Array.Empty<byte>() : Encoding.Unicode.GetBytes(str);

            writer.Write(bytes.Length);
            foreach (byte data in bytes)
            {
                writer.Write(data);
            }
        }

        /// <summary>
        /// Shared by Add and the indexer; the Try, Set, ContainsKey and Remove methods skip it and
        /// rely on the inner dictionary instead.
        /// </summary>
        private static void ValidateName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (name.Length == 0)
                throw new ArgumentException("name");
        }

		/// <summary>
		/// Пытается получить числовое значение переменной.
		/// </summary>
		public bool TryGetReal(string name, out double real)
        {
            // Returns the stored real even when it was never set explicitly, in which case it is
            // 0; a false result means the name is absent.
            if (_variables.TryGetValue(name, out SelroLiaCadVariableValue variable))
            {
                real = variable.Real;
                return true;
            }

            real = 0;
            return false;
        }

		/// <summary>
		/// Пытается получить текстовое значение переменной.
		/// </summary>
		public bool TryGetText(string name, out string text)
        {
            if (_variables.TryGetValue(name, out SelroLiaCadVariableValue variable))
            {
                text = variable.Text;
                return true;
            }

            // A false result sets text to null, though a present variable may also have null text.
            text = null;
            return false;
        }

		/// <summary>
		/// Устанавливает числовое значение переменной.
		/// </summary>
		public void SetReal(string name, double real)
        {
            // Creates the variable on first use with Text null, then changes only Real, so a text
            // set earlier stays in place; an empty name is accepted here.
            if (!_variables.TryGetValue(name, out SelroLiaCadVariableValue variable))
            {
                _variables[name] = variable = new SelroLiaCadVariableValue();
            }

            variable.Real = real;
        }

		/// <summary>
		/// Устанавливает текстовое значение переменной.
		/// </summary>
		public void SetText(string name, string text)
        {
            // Same as SetReal but for the text part; a new variable created here keeps Real at 0.
            if (!_variables.TryGetValue(name, out SelroLiaCadVariableValue variable))
            {
                _variables[name] = variable = new SelroLiaCadVariableValue();
            }

            variable.Text = text;
        }

		/// <summary>
		/// Добавляет новую переменную в список переменных.
		/// </summary>
		public void Add(string name, SelroLiaCadVariableValue variable)
        {
            // Rejects null or empty names and a null variable; a duplicate name makes the inner
            // dictionary throw instead of replacing the entry.
            ValidateName(name);

            if (variable == null)
                throw new ArgumentNullException("variable");

            _variables.Add(name, variable);
        }

		/// <summary>
		/// Проверяет наличие переменной с заданным именем.
		/// </summary>
		public bool ContainsKey(string name)
        {
            return _variables.ContainsKey(name);
        }

        /// <summary>
        /// Переменные интерактивного документа.
        /// </summary>
        public ICollection<string> Keys
        {
            get
            {
                // Returns the inner dictionary's live key collection, which follows later changes.
                return _variables.Keys;
            }
        }

		/// <summary>
		/// Удаляет переменную с заданным именем.
		/// </summary>
		public bool Remove(string name)
        {
            return _variables.Remove(name);
        }

		/// <summary>
		/// Пытается получить переменную с заданным именем.
		/// </summary>
		public bool TryGetValue(string name, out SelroLiaCadVariableValue variable)
        {
            return _variables.TryGetValue(name, out variable);
        }

        /// <summary>
        /// Значения переменных интерактивного документа.
        /// </summary>
        public ICollection<SelroLiaCadVariableValue> Values
        {
            get
            {
                return _variables.Values;
            }
        }

		/// <summary>
		/// Получает или устанавливает значение переменной с заданным именем.
		/// </summary>
		public SelroLiaCadVariableValue this[string name]
        {
            get
            {
                ValidateName(name);
                // A missing name throws KeyNotFoundException from the inner dictionary.
                return _variables[name];
            }

            set
            {
                ValidateName(name);
                // Unlike Add, this replaces an existing entry, and a null value is stored as
                // given.
                _variables[name] = value;
            }
        }

        void ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>.Add(KeyValuePair<string, SelroLiaCadVariableValue> item)
        {
            // Routes the pair through Add so the same name and null checks apply.
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Очищает список переменных.
        /// </summary>
        public void Clear()
        {
            _variables.Clear();
        }

        bool ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>.Contains(KeyValuePair<string, SelroLiaCadVariableValue> item)
        {
            // The value is matched by object equality, and the class below does not override
            // Equals, so only the same instance matches.
            return ((ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>)_variables).Contains(item);
        }

        void ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>.CopyTo(KeyValuePair<string, SelroLiaCadVariableValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>)_variables).CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Количество переменных в интерактивном документе.
        /// </summary>
        public int Count
        {
            get { return _variables.Count; }
        }

        bool ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>.IsReadOnly
        {
            // The context can always be changed through this interface.
            get { return false; }
        }

        bool ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>.Remove(KeyValuePair<string, SelroLiaCadVariableValue> item)
        {
            // Removes the entry only when both the name and the same value instance match.
            return ((ICollection<KeyValuePair<string, SelroLiaCadVariableValue>>)_variables).Remove(item);
        }

        /// <summary>
        /// Возвращает перечислитель переменных.
        /// </summary>
        public IEnumerator<KeyValuePair<string, SelroLiaCadVariableValue>> GetEnumerator()
        {
            // Enumerates the inner dictionary directly, so changing the context during enumeration
            // makes the enumerator throw.
            return _variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator reuses the generic one.
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Класс переменной интерактивного документа.
    /// </summary>
    public class SelroLiaCadVariableValue
    {
		/// <summary>
		/// Инициализирует новый экземпляр класса "Переменная интерактивного документа".
		/// </summary>
		public SelroLiaCadVariableValue()
        {
        }

		/// <summary>
		/// Текст значения переменной.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Вещественное значение переменной.
		/// </summary>
		public double Real { get; set; }
    }
}
