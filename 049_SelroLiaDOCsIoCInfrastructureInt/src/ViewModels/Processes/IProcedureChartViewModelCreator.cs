/*
 * Factory that builds a procedure chart view model from an owner view model and a server
 * connection.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcedureChartViewModelCreator
    {
        IProcedureChartViewModel Create(IViewModel owner, ServerConnection connection);
    }
}
