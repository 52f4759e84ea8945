/*
 * Deletes a highlighted date together with everything beneath it, walking composite children and
 * interval endpoints depth first.
 */
using System.Linq;
using System.Threading;
using SelroLia.DOCs.References.HighlightedDates;

namespace SelroLia.DOCs.Model.HighlightedDates
{
    public static class HighlightedDateExtensions
    {
        public static void DeleteRecursive(this HighlightedDate highlightedDate, bool childrenOnly, CancellationToken cancellationToken)
        {
            if (highlightedDate is CompositeHighlightedDate composite)
            {
                foreach (var date in composite.Children.OfType<HighlightedDate>())
                {
                    // Descendants are always deleted themselves, whatever childrenOnly the caller
                    // passed; the flag applies only to the top date.
                    DeleteRecursive(date, childrenOnly: false, cancellationToken);
                }
            }
            else if (highlightedDate is IntervalHighlightedDate interval)
            {
                // The token is used only to fetch the two interval endpoints; the deletions
                // themselves do not observe it.
                DeleteRecursive(interval.GetChild(ParameterType.Start, cancellationToken), childrenOnly: false, cancellationToken);
                DeleteRecursive(interval.GetChild(ParameterType.End, cancellationToken), childrenOnly: false, cancellationToken);
            }

            // Children go first, so the parent is removed last. Passing true empties a date but
            // keeps it.
            if (!childrenOnly)
                highlightedDate.Delete();
        }
    }
}
