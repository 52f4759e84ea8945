/*
 * Abstract writer whose WriteAsync takes a request value and yields a response, and whose IsOpened
 * reports its open state.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Server
{
    public abstract class FeedbackWriter<TRequest, TResponse>
    {
        protected FeedbackWriter()
        {

        }

        public abstract Task<TResponse> WriteAsync(TRequest data);
        public abstract bool IsOpened();
    }
}
