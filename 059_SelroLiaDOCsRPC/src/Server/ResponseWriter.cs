/*
 * Abstract writer whose WriteAsync takes one response value and returns a ValueTask<bool>.
 */
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Server
{
    public abstract class ResponseWriter<TResponse>
    {
        protected ResponseWriter()
        {

        }

        public abstract ValueTask<bool> WriteAsync(TResponse data);
    }
}
