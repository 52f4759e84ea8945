/*
 * Extends selection support with the Catalog being shown and an awaitable way to focus a given
 * CatalogFolder.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References.Catalogs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface ISupportCatalogTree : ISupportSelection
	{
		Catalog Catalog { get; }
		Task SetFocusedObject(CatalogFolder catalogFolder, CancellationToken cancellationToken);
	}
}
