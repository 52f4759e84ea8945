/*
 * Contract for a system task action that runs against a macro context and returns a string.
 */
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Notification.ServerTasks.Handlers
{
    public interface ISystemTaskActionExecuter
    {
        string Execute(MacroContext context);
    }
}
