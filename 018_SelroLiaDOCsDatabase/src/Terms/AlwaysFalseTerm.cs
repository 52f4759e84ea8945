/*
 * A condition that never matches: it compares 0 with 1 and reports IsAlwaysFalse as true.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Database.Terms
{
    public class AlwaysFalseTerm : Term
    {
        public AlwaysFalseTerm()
            : base("0", OperationType.Equal, "1")
        {
        }

        public override bool IsAlwaysFalse => true;
    }
}
