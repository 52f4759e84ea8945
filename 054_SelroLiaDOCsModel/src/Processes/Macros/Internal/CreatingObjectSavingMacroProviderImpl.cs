/*
 * Internal concrete CreatingObjectSavingMacroProvider whose constructor forwards the event context
 * to the base class and adds no members.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Processes.Macros.Internal
{
    internal class CreatingObjectSavingMacroProviderImpl : CreatingObjectSavingMacroProvider
    {
        public CreatingObjectSavingMacroProviderImpl(EventContext context)
            : base(context)
        {
        }
    }
}
