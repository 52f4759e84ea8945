/*
 * Holds a settable MacroContext as calculation input.
 */
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
    public interface ICalculationParameters
    {
        MacroContext MacroContext { get; set; }
    }
}
