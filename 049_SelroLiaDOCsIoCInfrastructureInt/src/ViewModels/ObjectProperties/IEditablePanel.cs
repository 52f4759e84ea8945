/*
 * Panel that can cancel editing asynchronously and returns a nullable bool.
 */
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties
{
	public interface IEditablePanel : IPanel
	{
		Task<bool?> CancelEdit(CancellationToken token);
	}
}
