/*
 * A class node in the highlighted dates class tree. Its Is... flags test inheritance from the keys
 * in HighlightedDatesTypes.Keys, so a class derived from the interval class also reports
 * IsIntervalHighlightedDate.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class HighlightedDatesType : ClassObject
    {
        public HighlightedDatesTypes Classes => (HighlightedDatesTypes) base.Classes;

        public bool IsHighlightedDate => IsInherit(HighlightedDatesTypes.Keys.HighlightedDate);

        public bool IsIntervalHighlightedDate => IsInherit(HighlightedDatesTypes.Keys.IntervalHighlightedDate);

        public bool IsCompositeHighlightedDate => IsInherit(HighlightedDatesTypes.Keys.CompositeHighlightedDate);

        public bool IsSingleHighlightedDate => IsInherit(HighlightedDatesTypes.Keys.SingleHighlightedDate);

        internal HighlightedDatesType(HighlightedDatesTypes owner) : base(owner)
        {
        }
    }
}
