/*
 * Image column that exposes a changed-state image with a tooltip, plus two asynchronous tooltip
 * builders. One builds from complex hierarchy links and the other from a reference object.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface IBaseDesignContextChangesColumnViewModel : IImageColumnViewModel

    {
        IImageWithToolTip ChangedState { get; }

        Task<string> GetToolTip(IEnumerable<ComplexHierarchyLink> currentLinks, CancellationToken token);

        Task<string> GetToolTip(ReferenceObject currentObject, CancellationToken token);
    }
}
