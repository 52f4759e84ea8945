/*
 * Transaction lifecycle states; None is 0, the default.
 */
using System.Data.Common;

namespace SelroLia.DOCs.Database
{
    public enum TransactionState
    {
        None,
        Opened,
        Commited,
        Rollbacked,
    }
}
