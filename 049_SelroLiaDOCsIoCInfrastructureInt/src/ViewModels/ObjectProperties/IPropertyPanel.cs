/*
 * Property panel that shows a data object view model, set either synchronously or asynchronously,
 * and reloads either way. It is disposable, has a settable owner, reports loading, exposes its
 * content and is told when it is detached.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties
{
	public interface IPropertyPanel : ISupportReload, ISupportReloadAsync, IDisposable
	{
		void SetObject(IDataObjectViewModel obj, CancellationToken token);

		Task SetObjectAsync(IDataObjectViewModel obj, CancellationToken token);

		Task RefreshDataAsync(CancellationToken token);

		IViewModel Content { get; }

		IDataObjectViewModel ObjectViewModel { get; }
		bool IsLoading { get; }
		IViewModel Owner { get; set; }
		void OnDetached();
	}
}
