/*
 * Search field that also carries a sort order. The order starts as Unspecified until a caller sets
 * it.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Search
{
    [DataContract]
    public class SortField : SearchField
    {
        public SortField()
        {
            Order = SortOrder.Unspecified;
        }

        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual SortOrder Order { get; set; }
    }
}
