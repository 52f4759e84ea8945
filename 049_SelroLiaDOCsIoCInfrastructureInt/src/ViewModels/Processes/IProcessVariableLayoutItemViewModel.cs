/*
 * Layout item tied to one process variable, which exposes the variable and its description.
 */
using SelroLia.DOCs.Model.Configuration.Dialogs.Layout;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros.ObjectModel.Layout;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcessVariableLayoutItemViewModel : ILayoutItem
    {
        Variable Variable { get; }

        VariableDescription Description { get; }
    }
}
