using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    /// <summary>
    /// Internal callback that reports a fault type together with its service exception.
    /// </summary>
    internal delegate void FaultCallback(FaultType type, ServiceDetailException e);
}
