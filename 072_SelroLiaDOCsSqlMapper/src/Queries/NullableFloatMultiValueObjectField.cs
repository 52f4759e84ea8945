/*
 * Represents a nullable float column over caller objects, fetching each row through the selector
 * when it is read, so RowCount and values follow later changes to the list. Untyped escaping turns
 * null into NULL, and typed escaping asks for a null tagged DataTypes.Float. The context overload
 * delegates both null and non-null values to ParameterProcessing.ConstructNullableFloat.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Parameters;

namespace SelroLia.DOCs.SqlMapper.Queries
{
    internal sealed class NullableFloatMultiValueObjectField<T> : MultiValueField<float?>
    {
        private readonly IReadOnlyList<T> _objects;
        private readonly Func<T, float?> _getValue;

        public NullableFloatMultiValueObjectField(string name, IReadOnlyList<T> objects, Func<T, float?> getValue) : base(name)
        {
            _objects = objects;
            _getValue = getValue;
        }

        public override int RowCount => _objects.Count;
        public override DataTypes Type => DataTypes.Float;
        public override Type LanguageType => typeof(float?);

        internal override string GetEscapedString(Database database, SqlContext context, int rowIndex)
        {
            return ParameterProcessing.ConstructNullableFloat(database, context, _getValue(_objects[rowIndex]));
        }

        internal override string GetEscapedString(Database database, int rowIndex)
        {
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return "NULL";
            return database.Escaping.Escape(value.Value);
        }

        internal override string GetEscapedStringWithType(Database database, int rowIndex)
        {
            // The selector is evaluated once here and the result is reused for both the null test
            // and the escape, so it runs only once per call.
            var value = _getValue(_objects[rowIndex]);
            if (!value.HasValue)
                return database.Escaping.EscapeNullWithType(DataTypes.Float);
            return database.Escaping.Escape(value.Value);
        }

        internal override float? GetValue(int rowIndex)
        {
            return _getValue(_objects[rowIndex]);
        }
    }
}
