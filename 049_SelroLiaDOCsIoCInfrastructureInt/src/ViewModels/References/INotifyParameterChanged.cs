/*
 * Lets a view model be told that one parameter changed.
 */
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface INotifyParameterChanged
  {
    void NotifyParameterChanged(Parameter parameter);
  }
}
