/*
 * Common column contract extended with settable gestures that begin editing.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Columns;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;

public interface IColumnViewModelAvalonia : ICommonColumnViewModel
{
    BeginEditGestures BeginEditGestures { get; set; }
}
