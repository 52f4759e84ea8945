/*
 * Event-handler-shaped delegate whose handlers return an awaitable ValueTask result.
 */
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Extensions
{
	public delegate ValueTask<TResult> TaskEventHandler<TEventArgs, TResult>(object sender, TEventArgs e);
}
