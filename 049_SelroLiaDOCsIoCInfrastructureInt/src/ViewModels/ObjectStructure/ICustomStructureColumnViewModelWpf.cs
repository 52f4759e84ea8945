/*
 * Builds a cell template selector, typed as object, from a StructureColumn.
 */
using SelroLia.DOCs.Model.ObjectStructure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure;

public interface ICustomStructureColumnViewModelWpf
{
    object GetCellTemplateSelector(StructureColumn structureColumn);
}
