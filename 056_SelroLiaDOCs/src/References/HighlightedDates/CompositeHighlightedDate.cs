/*
 * Represents a composite highlighted date. Its type is reached through its own relation key rather
 * than the single or interval ones, and GetHighlightedDateType casts that linked object to
 * HighlightedDateType.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.HighlightedDateTypes;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class CompositeHighlightedDate : HighlightedDate
    {
        public override HighlightedDateType GetHighlightedDateType()
        {
            return (HighlightedDateType) Type;
        }

        #region Конструкторы

        internal CompositeHighlightedDate(HighlightedDatesReference reference) : base(reference)
        {
        }

        #endregion

        /// <summary> Составной тип выделяемой даты </summary>
        public ReferenceObject Type
        {
            // Returns whatever object the composite-type relation holds, without a type check. The
            // cast above fails if that object is not a HighlightedDateType.
            get => GetObject(HighlightedDate.RelationKeys.CompositeHighlightedDateType);
            set => SetLinkedObject(HighlightedDate.RelationKeys.CompositeHighlightedDateType, value);
        }
    }
}
