/*
 * Class tree of the highlighted dates reference, giving named access to its four known classes by
 * the GUIDs in Keys.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class HighlightedDatesTypes : SpecialClassTree<HighlightedDatesType>
    {
        internal HighlightedDatesTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary> Выделяемая дата </summary>
        public HighlightedDatesType HighlightedDate => Find(HighlightedDatesTypes.Keys.HighlightedDate);

        /// <summary> Интервал </summary>
        public HighlightedDatesType IntervalHighlightedDate => Find(HighlightedDatesTypes.Keys.IntervalHighlightedDate);

        /// <summary> Композитная </summary>
        public HighlightedDatesType CompositeHighlightedDate => Find(HighlightedDatesTypes.Keys.CompositeHighlightedDate);

        /// <summary> Одна дата </summary>
        public HighlightedDatesType SingleHighlightedDate => Find(HighlightedDatesTypes.Keys.SingleHighlightedDate);

        /// <summary>
        /// classGuid is not consulted, so every class in the tree becomes a plain
        /// HighlightedDatesType. Which kind of date a class stands for is decided later through its
        /// IsInherit checks, as HighlightedDatesReference.CreateReferenceObjectForClass does.
        /// </summary>
        protected override HighlightedDatesType CreateClassObject(Guid classGuid)
        {
            return new HighlightedDatesType(this);
        }

        /// <summary>
        /// These GUIDs must equal the class identifiers stored in the reference, since both Find
        /// and IsInherit look classes up by them.
        /// </summary>
        public class Keys
        {
            public static readonly Guid HighlightedDate = new Guid("{e195c5b7-0bb9-446d-8312-dba03d17b9e4}");
            public static readonly Guid IntervalHighlightedDate = new Guid("{87498326-bcaf-42c2-b301-058ccd4e3ca3}");
            public static readonly Guid CompositeHighlightedDate = new Guid("{4a344a6d-fac0-4ece-82ba-d775d495bbf9}");
            public static readonly Guid SingleHighlightedDate = new Guid("{94cb2903-6cda-456c-9f0f-08cec0bb23a3}");
        }
    }
}
