/*
 * Exposes a single query on whether a revision can be created.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    public interface IObjectRevisionsViewModel
    {
        bool CanCreateRevision();
    }
}
