/*
 * Defines calendar types as class objects held in a CalendarTypes tree, and chooses per type how
 * working times are linked and ordered. The tree creates every CalendarType itself and passes
 * itself as the owner, which is why Classes can cast the base owner to CalendarTypes.
 */
namespace SelroLia.DOCs.Model.References.Calendar
{
    using System;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.References;
    using SelroLia.DOCs.References.WorkTime;

    /// <summary>
    /// Представляет тип календаря.
    /// </summary>
    public class CalendarType : ClassObject
    {
        internal CalendarType(CalendarTypes owner) : base(owner)
        {
        }

        /// <summary>
        /// Возвращает владельца данного типа календаря.
        /// </summary>
        /// <remarks>
        /// Владельцем может быть только <see cref="CalendarTypes"/>.
        /// </remarks>
        public new CalendarTypes Classes { get { return (CalendarTypes)base.Classes; } }

        /// <summary>
        /// The calendar type matched by Keys.Calendar uses the CalendarLinkToWorkingTime group;
        /// every other type uses WorkingTimes.
        /// </summary>
        internal Guid WorkingTimeLinkId
        {
            get
            {
                return
                    (this.Guid == Keys.Calendar
                        ? CalendarReferenceObject.LinkedGroups.CalendarLinkToWorkingTime
                        : CalendarReferenceObject.LinkedGroups.WorkingTimes);
            }
        }

        /// <summary>
        /// Despite its name, this returns a sort key rather than a comparison: the Keys.Calendar
        /// type ranks working times by Priority, and other types by their system Order field.
        /// </summary>
        public Func<WorkTimeReferenceObject, int> WorkTimePriorityComparer
        {
            get
            {
                return this.Guid == Keys.Calendar
                    ? (Func<WorkTimeReferenceObject, int>)(wt => wt.Priority.GetInt32())
                    : (wt => wt.SystemFields.Order.Value);
            }
        }

        internal static class Keys
        {
            public static readonly Guid Calendar = new Guid("4762a6d9-076a-45cc-9688-663dcdca5e49");
        }
    }

    /// <summary>
    /// Представляет дерево типов календарей.
    /// </summary>
    public class CalendarTypes : SpecialClassTree<CalendarType>
    {
        internal CalendarTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so every node becomes a CalendarType owned by this tree.
        /// </summary>
        protected override CalendarType CreateClassObject(Guid classGuid)
        {
            return new CalendarType(this);
        }
    }
}
