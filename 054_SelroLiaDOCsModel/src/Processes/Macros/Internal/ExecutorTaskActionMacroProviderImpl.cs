/*
 * Internal concrete ExecutorTaskActionMacroProvider; its constructor only passes the EventContext
 * to the base class, which supplies the executor values.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class ExecutorTaskActionMacroProviderImpl : ExecutorTaskActionMacroProvider
    {
        public ExecutorTaskActionMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
