/*
 * Supplies a short column for a multi-row parameter statement by running a selector over each
 * object in a list, so values are computed per call rather than stored. RowCount is the list
 * length, and row index i reads the i-th object.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    /// <summary>
    /// Поле с short значением для MultiValueParameterStatement
    /// </summary>
    internal sealed class ShortMultiValueObjectField<T> : MultiValueField<short>
    {
        private readonly IReadOnlyList<T> _objects;
        /// <summary>
        /// Maps one source object to its short value; invoked again on each accessor call.
        /// </summary>
        private readonly Func<T, short> _getValue;


        /// <inheritdoc/>
        public ShortMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, short> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }


        /// <inheritdoc/>
        public override int RowCount
            => _objects.Count;

        /// <inheritdoc/>
        public override DataTypes Type
            => DataTypes.Short;

        /// <inheritdoc/>
        public override Type LanguageType
            => typeof(short);


        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
            => ParameterProcessing.ConstructShort(database, context, _getValue(_objects[rowIndex]));

        internal override string GetEscapedString(Database database, int rowIndex)
            => database.Escaping.Escape(_getValue(_objects[rowIndex]));

        /// <summary>
        /// Gives the same text as the plain overload because a non-nullable short has no null to
        /// type.
        /// </summary>
        internal override string GetEscapedStringWithType(Database database, int rowIndex)
            => database.Escaping.Escape(_getValue(_objects[rowIndex]));

        internal override short GetValue(int rowIndex)
            => _getValue(_objects[rowIndex]);
    }
}
