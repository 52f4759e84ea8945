/*
 * Macro context for autorun macros that pairs the server connection with the project element being
 * processed.
 */
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Macros
{
    public class AutorunContext : MacroContext
    {
        public AutorunContext(ServerConnection connection, ProjectElement element) : base(connection)
        {
            Element = element;
        }

        public ProjectElement Element { get; }
    }
}
