/*
 * WPF MDI item that is called on closing and returns a bool.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.MDI;

public interface IMDIItemViewModelWpf
{
    public bool OnClosing(object obj);
}
