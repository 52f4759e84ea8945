/*
 * MDI item that reloads asynchronously for a given layout owner.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.MDI;

public interface IMDIItemViewModel
{
	Task Reload(ILayoutViewModel owner);
}
