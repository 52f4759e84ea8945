/*
 * Gives access to a content layout manager.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.MDI;

public interface IContentLayoutManagerProvider
{
    IContentLayoutManager Manager { get; }
}
