/*
 * Factory that returns a flowchart code-edit extension for a server connection and a macro
 * provider type.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.Flowchart;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Processes
{
    public interface IProcessesFlowchartCodeEditExtensionCreator
    {
        IFlowchartCodeEditExtension GetExtension(ServerConnection connection, System.Type macroProviderType);
    }
}
