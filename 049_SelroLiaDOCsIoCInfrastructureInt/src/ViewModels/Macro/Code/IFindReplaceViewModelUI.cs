/*
 * UI side of find and replace: bound to the base view model, told of property changes, and runs
 * find, replace and replace all.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Macro.Code;

public interface IFindReplaceViewModelUI
{
    void Initialize(IFindReplaceViewModel baseClass);

    void AfterPropertyChange(string propertyName);

    void FindNext(object parameter);

    void ReplaceAll(object parameter);

	void Replace(object parameter);
}
