/*
 * Builds a stored interval highlighted date from its type definition. IntervalHighlightedDateType
 * creates an IntervalHighlightedDate, then asks its StartType and EndType, each a
 * SingleHighlightedDateType, to create their own single dates. Each of those dates is attached as
 * a child of the interval through a HighlightedDateHierarchyLink tagged Start or End. The interval
 * is saved before any child is created, and each child and each link is saved as it is made.
 * IntervalHighlightedDate.GetChild later reads those role tags to find the two ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Lists;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.HighlightedDates;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.References.HighlightedDateTypes
{
    public class IntervalHighlightedDateType : HighlightedDateType
    {
        #region Методы

        /// <summary>
        /// Either end type may be unset, and that side is then skipped, so the interval has no
        /// child for it. manualDateStart goes only to the start type and manualDateEnd only to the
        /// end type. Each matters only where that type takes its date by hand.
        /// </summary>
        internal async Task<HighlightedDate> CreateHighlightedDateInternalAsync(HighlightedDatesReference reference, HighlightedDate parent,
            DateTime? manualDateStart, DateTime? manualDateEnd, ProjectElement projectElement, CancellationToken cancellationToken)
        {
            IntervalHighlightedDate interval = (IntervalHighlightedDate) reference.CreateReferenceObject(parent, reference.Classes.IntervalHighlightedDate);
            interval.Name.Value = Name;
            interval.Type = this;
            await interval.EndChangesAsync(cancellationToken).ConfigureAwait(false);

            SingleHighlightedDateType start = StartType;
            if (start != null)
            {
                // The child is created with no parent and joins the interval only through the link
                // made below.
                HighlightedDate childStart = await start.CreateHighlightedDateInternalAsync(reference, null, manualDateStart, projectElement, cancellationToken).ConfigureAwait(false);

                HighlightedDateHierarchyLink startLink = (HighlightedDateHierarchyLink) interval.CreateChildLink(childStart);
                startLink.ParameterType.Value = (int) ParameterType.Start;
                await startLink.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            }

            SingleHighlightedDateType end = EndType;
            if (end != null)
            {
                HighlightedDate childEnd = await end.CreateHighlightedDateInternalAsync(reference, null, manualDateEnd, projectElement, cancellationToken).ConfigureAwait(false);

                HighlightedDateHierarchyLink endLink = (HighlightedDateHierarchyLink) interval.CreateChildLink(childEnd);
                endLink.ParameterType.Value = (int) ParameterType.End;
                await endLink.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            }

            return interval;
        }

        #endregion

        #region Конструкторы

        internal IntervalHighlightedDateType(HighlightedDateTypesReference reference) : base(reference)
        {
        }

        #endregion

        #region Свойства

        /// <summary> Конечный </summary>
        public SingleHighlightedDateType EndType
        {
            get { return (SingleHighlightedDateType) GetObject(RelationKeys.EndType); }
            set { SetLinkedObject(RelationKeys.EndType, value); }
        }

        /// <summary> Начальный </summary>
        public SingleHighlightedDateType StartType
        {
            get { return (SingleHighlightedDateType) GetObject(RelationKeys.StartType); }
            set { SetLinkedObject(RelationKeys.StartType, value); }
        }

        #endregion

    }
}
