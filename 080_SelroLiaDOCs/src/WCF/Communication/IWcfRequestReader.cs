/*
 * Declares a reader that collects the indexed parts of one request, completes with a part count
 * and reports expiry.
 */
namespace SelroLia.DOCs.WCF.Communication
{
    using System;

    public interface IWcfRequestReader
    {
        Guid RequestId { get; }
        bool IsExpired();

        void AppendPart<TRequest>(int partIndex, TRequest request);

        void Complete(int partCount);
    }
}
