/*
 * One parameter value of an object, keyed by the parameter's id and flagged when the parameter can
 * contain formatted text. Instances compare by id, flag and value together.
 */
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Domain.Models.Objects
{
    public class ObjectParameter : ValueObject
    {
        public ObjectParameter (SelroLia.DOCs.Data.ParameterInfo parameterInfo, object value)
        {
            // The cast to object makes the null test a plain reference check, and the throw
            // happens before parameterInfo is used to read CanContainFormattedText.
            Id = (object)parameterInfo == null ? throw new System.ArgumentNullException (nameof (parameterInfo)) : new ParameterId (parameterInfo.Key);
            CanContainFormattedText = parameterInfo.CanContainFormattedText();
            Value = value;
        }

        public ParameterId Id { get; }

        public bool CanContainFormattedText { get; }

        public object Value { get; }

        protected override System.Collections.Generic.IEnumerable<object> GetEqualityComponents()
        {
            yield return Id;
            yield return CanContainFormattedText;
            yield return Value;
        }
    }
}
