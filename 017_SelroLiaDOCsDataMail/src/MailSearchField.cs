/*
 * A search field that always reports itself as a field and never as extended. It carries a single
 * string Value at order 200, and ToString returns that Value.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class MailSearchField : SearchField
    {
        public override bool IsField { get { return true; } }

        [DataMember(Order = 200, EmitDefaultValue = false)]
        virtual public string Value { get; set; }

        virtual public bool IsExtended
        {
            get
            {
                return false;
            }
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
