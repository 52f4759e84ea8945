/*
 * Describes one node of a navigation hierarchy: its display data, a link to its parent and the
 * data object it wraps. Separate asynchronous calls get or refresh the child list, and
 * ClearChildren drops it.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface INavigationItemViewModel
  {
    object Icon { get; }
    string Name { get; }
    bool HasChildren { get; }
    INavigationItemViewModel Parent { get; }
    IHierarchicalDataObjectViewModel DataObjectViewModel { get; }

    Task<ICollection<INavigationItemViewModel>> GetChildrenAsync(CancellationToken cancellationToken);

    Task<ICollection<INavigationItemViewModel>> RefreshChildrenAsync(CancellationToken cancellationToken);

    void ClearChildren();
  }
}
