/*
 * Lists entry points for a given server connection, either directly or as a task; the async form's
 * token defaults to none, so it can only be cancelled when a token is passed.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References.Events
{
    public interface IEntryPointWithConnectionProvider
    {
        IEnumerable<IEntryPoint> GetEntryPoints(
            ServerConnection connection);

        Task<IEnumerable<IEntryPoint>> GetEntryPointsAsync(
            ServerConnection connection,
            CancellationToken token = default);
    }
}
