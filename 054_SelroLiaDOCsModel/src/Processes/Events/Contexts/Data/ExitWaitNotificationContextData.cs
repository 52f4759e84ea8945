/*
 * Builds the context for leaving a solution in a wait-for-notification state. The public
 * constructor marks the event high priority and stores the executor. Copy clones an instance
 * through the protected copy constructor, assigns a new active action, drops owner data and clears
 * the copy's variable caches.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
    /// <summary>
    /// Класс, описывающий контекст события выхода из решения в состоянии ожидания оповещения.
    /// </summary>
    [Serializable]
    public class ExitWaitNotificationContextData : ExitSolutionContextData
    {
        public ExitWaitNotificationContextData()
        {
        }

        /// <summary>
        /// No argument is checked here, so a null executor is stored as given.
        /// </summary>
        public ExitWaitNotificationContextData(WaitNotificationObject state, ActiveActionReferenceObject activeAction, User executor)
            : base(state, activeAction)
        {
            IsHighPriority = true;
            Executor = executor;
        }

        protected ExitWaitNotificationContextData(ExitWaitNotificationContextData data)
            : base(data)
        {
        }

        /// <summary>
        /// Returns null when the base state is not a WaitNotificationObject, because the cast uses
        /// as.
        /// </summary>
        [XmlIgnore]
        public WaitNotificationObject State => base.State as WaitNotificationObject;

        internal ExitWaitNotificationContextData Copy(ActiveActionReferenceObject newActiveAction)
        {
            // A null newActiveAction throws ArgumentNullException before the copy is returned, and
            // the copy starts with no owner data.
            var data = new ExitWaitNotificationContextData(this)
            {
                ActiveAction = newActiveAction ?? throw new ArgumentNullException(nameof(newActiveAction)),
                _ownerData = null
            };
            data.ClearVariablesDataCache();
            return data;
        }
    }
}
