/*
 * Provides a Guid column backed by a list of objects and a selector, producing each row's value
 * only when asked by applying the selector to the object at that index. The context overload goes
 * through ParameterProcessing.ConstructGuid. Otherwise both escape methods call the same Escape
 * overload, since a Guid value cannot be null.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class GuidMultiValueObjectField<T> : MultiValueField<Guid>
    {
        private readonly IReadOnlyList<T> _objects;
        /// <summary>
        /// Called on every read with no caching, so a selector with side effects runs again each
        /// time.
        /// </summary>
        private readonly Func<T, Guid> _getValue;

        public GuidMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, Guid> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Guid;
        public override Type LanguageType => typeof(Guid);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructGuid(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            return database.Escaping.Escape(_getValue(_objects[rowIndex]));
        }

        internal override Guid GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}
