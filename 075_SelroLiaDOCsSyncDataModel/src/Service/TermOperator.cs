/*
 * Data contract enum of And and Or; And, declared first, is the zero default.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.SyncData.Model.Service
{
    [DataContract]
    public enum TermOperator
    {
        [EnumMember]
        And,
        [EnumMember]
        Or
    }
}
