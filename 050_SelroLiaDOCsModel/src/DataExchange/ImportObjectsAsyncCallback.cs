using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Exceptions;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.DataExchange
{
    /// <summary>
    /// Async twin of ImportObjectsCallback: it takes the same int-to-list map plus a cancellation
    /// token and returns a ValueTask.
    /// </summary>
    public delegate ValueTask ImportObjectsAsyncCallback(Dictionary<int, List<int>> importedObjects, CancellationToken token);
}
