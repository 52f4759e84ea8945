/*
 * Serializable subclass of ExitUserStateContextData that adds no state; both constructors only
 * defer to the base.
 */
using System;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data.Internal
{
    [Serializable]
    public class AdministrativeExitStateContextData : ExitUserStateContextData
    {
        /// <summary>
        /// Calls the base parameterless constructor implicitly.
        /// </summary>
        public AdministrativeExitStateContextData()
        {
        }

        /// <summary>
        /// Passes both arguments unchanged to the base, with no null checks here.
        /// </summary>
        public AdministrativeExitStateContextData(WorkObject work, ActiveActionReferenceObject activeAction)
            : base(work, activeAction)
        {
        }
    }
}
