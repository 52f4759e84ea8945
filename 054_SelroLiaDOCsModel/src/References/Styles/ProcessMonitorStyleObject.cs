/*
 * Gives a process monitor style set typed access to its member styles, which are all kept through
 * the StyleSet to-many relation. Lookups filter the linked objects by style type and return the
 * first one that fits, or null when none does. Both CreateStyle overloads add new members through
 * the same relation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Styles.ProcessMonitor;
using ActionStatusTypes = SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject.StatusTypes;
using ProcessStatusTypes = SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject.StatusTypes;

namespace SelroLia.DOCs.Model.References.Styles
{
    public class ProcessMonitorStyleObject : StylesReferenceObject
    {
        /// <summary>
        /// When several styles match one status, the first in linked order is returned; null means
        /// the set has no style for that status.
        /// </summary>
        public ActionStyleObject GetStyle(ActionStatusTypes status) =>
            GetStyles<ActionStyleObject>().FirstOrDefault(s => s.Match(status));

        public ProcessStyleObject GetStyle(ProcessStatusTypes status) =>
            GetStyles<ProcessStyleObject>().FirstOrDefault(s => s.Match(status));

        public LinkStyleObject GetLinkStyle() => GetStyles<LinkStyleObject>().FirstOrDefault();

        public ChartStyleObject GetChartStyle() => GetStyles<ChartStyleObject>().FirstOrDefault();

        /// <summary>
        /// The cast throws InvalidCastException if the base class object is not a StyleType.
        /// </summary>
        public new StyleType Class => (StyleType)base.Class;
        public new ReferenceObjectCollection Styles => Links.ToMany[RelationKeys.StyleSet].Objects;

        public new ReferenceObject CreateStyle(Guid listObjectClass) =>
            CreateListObject(RelationKeys.StyleSet, listObjectClass);

        public ReferenceObject CreateStyle(Classes.ClassObject listObjectClass) =>
            Links.ToMany[RelationKeys.StyleSet].LinkReference.CreateReferenceObject(listObjectClass);

        /// <summary>
        /// Returns only the linked objects of type T, so each typed lookup above works on its own
        /// subset of the StyleSet members.
        /// </summary>
        private IEnumerable<T> GetStyles<T>()
            where T : StyleObject => Links.ToMany[RelationKeys.StyleSet].GetLinkedObjects<T>();

        internal ProcessMonitorStyleObject(StylesReference reference) : base(reference)
        {
        }

        public class RelationKeys
        {
            public static readonly Guid StyleSet = new Guid("D04AECB4-AB69-4838-9207-C098B3AF7376");
        }
    }
}
