/*
 * Search provider view model that is set up either from a filter or from search data text plus
 * variables, and can be read back as those two parts.
 */
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
  public interface IReferenceModelSearchProviderViewModel
  {
    string GetSearchData();

    VariableCollection GetVariables();

    void Initialize(Filter filter);

    void Initialize(string searchData, VariableCollection variables);
  }
}
