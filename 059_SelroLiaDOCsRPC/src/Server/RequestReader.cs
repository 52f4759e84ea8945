/*
 * Abstract async reader shaped like an enumerator: MoveNextAsync advances, and Current is settable
 * only by subclasses.
 */
using System.Threading.Tasks;

namespace SelroLia.DOCs.RPC.Server
{
    public abstract class RequestReader<TRequest>
    {
        protected RequestReader()
        {

        }

        public TRequest Current { get; protected set; }

        public abstract ValueTask<bool> MoveNextAsync();
    }
}
