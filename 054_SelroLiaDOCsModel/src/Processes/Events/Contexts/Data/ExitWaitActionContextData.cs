/*
 * Builds the context for leaving a solution in a wait-for-action state. The public constructor
 * requires a sequence of reference objects, marks the event high priority, stores the executor and
 * wraps each reference into Objects. Copy clones an instance through the protected copy
 * constructor, assigns a new active action, drops owner data and clears the copy's variable
 * caches.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
    /// <summary>
    /// Класс, описывающий контекст события выхода из решения в состоянии ожидания действия.
    /// </summary>
    [Serializable]
    public class ExitWaitActionContextData : ExitSolutionContextData
    {
        public ExitWaitActionContextData()
        {
        }

        public ExitWaitActionContextData(WaitActionObject state, ActiveActionReferenceObject activeAction, User executor, IEnumerable<ReferenceObject> objects)
            : base(state, activeAction)
        {
            // Only objects is checked here; a null executor is stored as given.
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));

            IsHighPriority = true;

            Executor = executor;
            foreach (ReferenceObject reference in objects)
                Objects.Add(ObjectInfo.Create(reference, true, true));
        }

        protected ExitWaitActionContextData(ExitWaitActionContextData data)
            : base(data)
        {
        }

        /// <summary>
        /// Returns null when the base state is not a WaitActionObject, because the cast uses as.
        /// </summary>
        [XmlIgnore]
        public WaitActionObject State => base.State as WaitActionObject;

        internal ExitWaitActionContextData Copy(ActiveActionReferenceObject newActiveAction)
        {
            // A null newActiveAction throws before any copy is returned, and the copy starts with
            // no owner data.
            var data = new ExitWaitActionContextData(this)
            {
                ActiveAction = newActiveAction ?? throw new ArgumentNullException(nameof(newActiveAction)),
                _ownerData = null
            };
            data.ClearVariablesDataCache();
            return data;
        }
    }
}
