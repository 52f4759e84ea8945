using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SqlDbType = SelroLia.DOCs.Data.ParameterTypeId;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    /// <summary>
    /// Тип Уникальный идентификатор.
    /// Задает значение одного параметра объекта как GUID.
    /// </summary>
    internal class UniqueIdentifierParameterType : ParameterType
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="UniqueIdentifierParameterType"/>.
        /// </summary>
        public UniqueIdentifierParameterType()
            : base(SqlDbType.UniqueIdentifier)
        {
        }

        /// <summary>
        /// Gets имя типа параметра.
        /// </summary>
        public override string Name
        {
            get { return Texts.UniqueIdentifierParameterTypeText; }
        }

        /// <summary>
        /// Gets максимальный размер типа параметра.
        /// </summary>
        public override int MaxSize
        {
            // 16 is the byte size of a Guid.
            get { return 16; }
        }

        /// <summary>
        /// Gets обозначение типа параметра в языках программирования.
        /// </summary>
        public override Type LanguageType
        {
            get { return typeof(Guid); }
        }

        /// <summary>
        /// Gets значение параметра, устанавливаемое по умолчанию.
        /// </summary>
        public override object DefaultValue
        {
            // The default is Guid.Empty, not null, even though the type supports null.
            get { return Guid.Empty; }
        }

        /// <summary>Gets a value indicating whether параметры данного типа могут быть NULL.</summary>
        /// <returns>True if nullable values of the type are supported, and its database column is created as NULLABLE; otherwise, false.</returns>
        public override bool SupportsNullable
        {
            get { return true; }
        }

        /// <summary>
        /// Возвращает список типов, в которые можно конвертировать параметры данного типа.
        /// </summary>
        public override List<ParameterType> GetConversionList()
        {
            // A Guid column may only be converted to the string types.
            List<ParameterType> result = new List<ParameterType>();
            AddStringTypes(result);
            return result;
        }

        /// <summary>
        /// Возвращает список операций сравнения, применимых к параметрам данного типа.
        /// </summary>
        public override List<ComparisonOperator> GetComparisonOperators()
        {
            return new List<ComparisonOperator>(4)
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,
                ComparisonOperator.IsOneOf,
                ComparisonOperator.IsNotOneOf,
            };
        }

        internal override object ParseString(string s, IFormatProvider provider, ComparisonOperator @operator)
        {
            // Unlike TryParseString, this throws on null or malformed text, and the provider and
            // operator are ignored.
            return new Guid(s);
        }

        internal override bool TryParseString(string s, IFormatProvider provider, out Object result)
        {
            if (Guid.TryParse(s, out var guid))
            {
                result = guid;
                return true;
            }

            result = null;
            return false;
        }

        internal override Parameter CreateParameter(ParameterCollection owner, ParameterInfo info)
        {
            return new GuidParameter(owner, info);
        }

        /// <inheritdoc/>
        public override Type GetObjectParameterType() =>
            typeof(GuidParameter);
    }
}
