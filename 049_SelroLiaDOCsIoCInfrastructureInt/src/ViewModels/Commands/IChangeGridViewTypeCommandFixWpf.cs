/*
 * Adjusts how the auto filter row is shown on a given view.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface IChangeGridViewTypeCommandFixWpf
{
    void FixShowAutoFilterRow(IView view);
}
