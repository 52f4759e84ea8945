/*
 * Provider for a task cancellation event that adds the cancellation moment, under English and
 * Russian names, on top of the executor task data from its base.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

namespace SelroLia.DOCs.Model.Macros.Processes
{
    public class CancelTaskMacroProvider : ExecutorTaskActionMacroProvider
    {
        protected CancelTaskMacroProvider(EventContext context)
            : base(context)
        {

        }

        [Info(Language.EN, Summary = "Moment of task cancellation")]
        public DateTime CancelationTime => ExecutorData.AcceptingTime;

        /// <summary>
        /// Forwards to CancelationTime, so both names return the same value.
        /// </summary>
        [Info(Language.RU, Summary = "Момент аннулирования задания", Key = "CancelationTime")]
        public DateTime МоментАннулированияЗадания => CancelationTime;
    }
}
