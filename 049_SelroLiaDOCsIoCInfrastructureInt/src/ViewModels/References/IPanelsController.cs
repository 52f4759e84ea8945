/*
 * Answers, for each panel key, whether its quick-access command is shown.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IPanelsController
  {
    bool ShowQuickAccessCommand(string key);
  }
}
