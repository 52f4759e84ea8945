/*
 * Gives access to the highlighted dates reference, identified by ReferenceId, and turns each class
 * of its class tree into the matching date object. Every hierarchy link in it is made a
 * HighlightedDateHierarchyLink, which is what lets interval children carry a Start or End role.
 * Factory builds the reference and its class tree from a master parameter group.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class HighlightedDatesReference : SpecialReference<HighlightedDate>
    {
        /// <summary> Идентификатор справочника "Выделяемые даты" </summary>
        public static readonly Guid ReferenceId = new Guid("{9f221964-a141-4e3c-a37a-aace145e2383}");

        protected override ComplexHierarchyLink CreateComplexHierarchyLink()
        {
            return new HighlightedDateHierarchyLink(this);
        }

        public HighlightedDatesReference(ServerConnection connection) : base(connection, ReferenceId)
        {
        }

        private HighlightedDatesReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public HighlightedDatesTypes Classes => (HighlightedDatesTypes) base.Classes;

        /// <summary>
        /// The checks run single, then composite, then interval. IsInherit also matches derived
        /// classes, so a class that inherits more than one of these gets the first match. A class
        /// object of any other type yields null, and a highlighted date class that is none of the
        /// three throws.
        /// </summary>
        protected override HighlightedDate CreateReferenceObjectForClass(ClassObject classObject)
        {
            if (!(classObject is HighlightedDatesType type))
                return null;

            if (type.IsSingleHighlightedDate)
                return new SingleHighlightedDate(this);
            else if (type.IsCompositeHighlightedDate)
                return new CompositeHighlightedDate(this);
            else if (type.IsIntervalHighlightedDate)
                return new IntervalHighlightedDate(this);

            throw new NotSupportedException();
        }

        public class Factory : SpecialReferenceFactory<HighlightedDatesReference, HighlightedDatesTypes>
        {
            internal Factory()
            {
            }

            public override HighlightedDatesReference CreateReference(ParameterGroup masterGroup)
            {
                return new HighlightedDatesReference(masterGroup);
            }

            public override HighlightedDatesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new HighlightedDatesTypes(masterGroup);
            }
        }
    }
}
