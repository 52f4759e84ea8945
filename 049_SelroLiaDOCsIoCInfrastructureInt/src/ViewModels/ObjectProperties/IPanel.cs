/*
 * Panel with a unique name, an icon and a title that shows one data object. SetObjectAsync takes a
 * context object and an object array; refresh and customization are async, and customization comes
 * as a string with an optional token.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Layout;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties
{
	public interface IPanel : IUniqueName
	{
		object Icon { get; }

		string Title { get; }

		IDataObjectViewModel Object { get; }

		Task SetObjectAsync(IDataObjectViewModel contextObject, IDataObjectViewModel[] objects,
			CancellationToken cancellationToken);

		Task RefreshAsync(CancellationToken cancellationToken);
		Task ApplyCustomizationAsync(string customization,CancellationToken cancellationToken = default);
	}
}
