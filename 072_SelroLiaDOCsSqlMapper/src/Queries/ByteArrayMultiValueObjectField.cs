/*
 * Exposes one byte-array column over a list of caller objects, working out each row's value only
 * when it is read, by calling the selector on the object at that index. RowCount follows the list,
 * and the selector runs once per accessor call, with no caching. The context overload hands the
 * bytes to ParameterProcessing, while both database-only overloads escape them directly.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class ByteArrayMultiValueObjectField<T> : MultiValueField<byte[]>
    {
        /// <summary>
        /// Stored by reference, so items added or removed after construction change RowCount and
        /// the rows read.
        /// </summary>
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, byte[]> _getValue;

        public ByteArrayMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, byte[]> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.ByteArray;
        public override Type LanguageType => typeof(byte[]);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructByteArray(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            // No null check here: whatever the selector returns, null included, goes straight to
            // Escape.
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override byte[] GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}
