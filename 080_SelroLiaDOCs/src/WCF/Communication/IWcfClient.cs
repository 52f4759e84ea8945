/*
 * Declares a client that cancels a request by id, checks liveness synchronously or asynchronously,
 * and exposes its service endpoint.
 */
using System;
using System.ServiceModel.Description;
using System.Threading.Tasks;

namespace SelroLia.DOCs.WCF.Communication
{
    public interface IWcfClient
    {
        void S_CancelRequest(Guid requestId);
        bool S_IsAlive();

        Task<bool> S_IsAliveAsync();

        ServiceEndpoint Endpoint { get; }
    }
}
