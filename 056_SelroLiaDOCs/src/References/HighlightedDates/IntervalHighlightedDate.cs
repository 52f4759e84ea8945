/*
 * Represents a stored interval whose two ends are SingleHighlightedDate children, told apart by
 * the ParameterType on each linking HighlightedDateHierarchyLink. GetDateTimeInterval finds each
 * child with GetChild and resolves its date through the given provider. It then builds a
 * DateTimeInterval from the pair with CreateInterval. A missing child, an unresolved date or a
 * cancellation gives null.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.HighlightedDateTypes;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class IntervalHighlightedDate : HighlightedDate
    {
        public override HighlightedDateType GetHighlightedDateType()
        {
            return (HighlightedDateType) Type;
        }

        /// <summary>
        /// The start is resolved before the end is looked up, so a start that fails to resolve
        /// skips the end entirely. Both ends must give a value, and an interval with only one dated
        /// end returns null here.
        /// </summary>
        public async ValueTask<DateTimeInterval?> GetDateTimeInterval(IDateByUniversalPathProvider dateProvider, CancellationToken cancellationToken)
        {
            SingleHighlightedDate startDate = GetChild(ParameterType.Start, cancellationToken);
            DateTime? start = startDate == null ? (DateTime?) null : await startDate.GetDate(dateProvider, cancellationToken).ConfigureAwait(false);
            if (!start.HasValue)
                return null;
            if (cancellationToken.IsCancellationRequested)
                return null;

            SingleHighlightedDate endDate = GetChild(ParameterType.End, cancellationToken);
            DateTime? end = endDate == null ? (DateTime?) null : await endDate.GetDate(dateProvider, cancellationToken).ConfigureAwait(false);
            if (!end.HasValue)
                return null;
            if (cancellationToken.IsCancellationRequested)
                return null;

            DateTimeInterval? interval = CreateInterval(start, end);
            if (!interval.HasValue)
                return null;

            return interval;
        }

        internal SingleHighlightedDate GetChild(ParameterType parameterType, CancellationToken cancellationToken)
        {
            // If several links share a role, the first in this array wins. If none has the role,
            // the result is null.
            HighlightedDateHierarchyLink[] hierarchyLinks = Children.GetHierarchyLinks().OfType<HighlightedDateHierarchyLink>().ToArray();
            if (cancellationToken.IsCancellationRequested)
                return null;
            return (SingleHighlightedDate) hierarchyLinks.FirstOrDefault(l => l.ParameterType.Value == (int) parameterType)?.ChildObject;
        }

        /// <summary>
        /// One-sided input gives a zero-length interval at the known date; for example, a start
        /// with no end yields start to start. If neither side has a value, the result is null.
        /// </summary>
        private static DateTimeInterval? CreateInterval(DateTime? start, DateTime? end)
        {
            if (!start.HasValue && !end.HasValue)
                return null;
            else if (!start.HasValue)
                return new DateTimeInterval(end.Value, end.Value, true, true);
            else if (!end.HasValue)
                return new DateTimeInterval(start.Value, start.Value, true, true);
            else
                return new DateTimeInterval(start.Value, end.Value, true, true);
        }

        #region Конструкторы

        internal IntervalHighlightedDate(HighlightedDatesReference reference) : base(reference)
        {
        }

        #endregion

        public ReferenceObject Type
        {
            get => GetObject(HighlightedDate.RelationKeys.IntervalHighlightedDateType);
            set => SetLinkedObject(HighlightedDate.RelationKeys.IntervalHighlightedDateType, value);
        }
    }
}
