/*
 * Declares a reader that collects the indexed response parts of one request id, completes with a
 * part count, reports whether loading finished and accepts a client callback.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
    public interface IWcfResponseReader
    {
        Guid RequestId { get; }

        bool IsLoaded { get; }

        void AppendPart<TResponse>(int partIndex, TResponse response);

        void Complete(int partCount);

        void SetCallback(WcfClientCallback callback);
    }
}
