using System;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch
{
    public abstract class ElementName
    {
        public string Value { get; }

        protected ElementName(string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            //in the elastic there are problems with uppercase letters, so the name is converted to lower case
            Value = value.ToLower();
        }

        /// <summary>
        /// Converting a null ElementName throws NullReferenceException.
        /// </summary>
        public static implicit operator string(ElementName name) => name.Value;

        public override string ToString() => Value;
    }

    /// <summary>
    /// A field built from a parameter uses its numeric id as the name. For example, parameter 42
    /// becomes "42".
    /// </summary>
    public class FieldName : ElementName
    {
        public FieldName(ParameterId parameterId) 
            : base(parameterId.Value.ToString())
        {
        }

        public FieldName(string name) 
            : base(name)
        {
        }
    }
}
