/*
 * Adds two in-memory maps keyed by state to the exit-solution data for a finished task. One map
 * holds a single user for each state. The other holds the conflicting users for each state.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
    [Serializable]
    public class FinishTaskContextData : ExitSolutionContextData
    {
        #region .ctor

        public FinishTaskContextData(StateObject state)
            : base(state)
        {
        }

        public FinishTaskContextData(StateObject state, ActiveActionReferenceObject activeAction)
            : base(state, activeAction)
        {
        }

        #endregion

        /// <summary>
        /// Both maps are XmlIgnore, so XML serialization does not write them.
        /// </summary>
        [XmlIgnore]
        public Dictionary<StateObject, User> Users { get; set; }
        [XmlIgnore]
        public Dictionary<StateObject, User[]> UserConflicts { get; set; }
    }
}
