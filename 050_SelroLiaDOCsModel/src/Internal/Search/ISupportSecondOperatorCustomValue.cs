using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
    public interface ISupportSecondOperatorCustomValue
    {
        /// <summary>
        /// mode is nullable, so SerializeTermValue must accept null for it; a caller that gives
        /// no mode passes null.
        /// </summary>
        string SerializeTermValue(object value, ObjectSerializationMode? mode = null);
        object ParseTermValue(string value);
        bool IsValidTermValue(object value, Term term, bool throwOnError);
    }
}
