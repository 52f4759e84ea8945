/*
 * Base class for the objects of the highlighted dates reference. It holds the name field and the
 * GUID keys that bind objects to their fields and type relations. Each subclass keeps its type
 * through a different relation key and overrides GetHighlightedDateType to return it.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.HighlightedDateTypes;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public abstract class HighlightedDate : SpecialReferenceObject<HighlightedDatesReference>
    {
        /// <summary>
        /// Returns null here, so a date whose class has no override reports no type.
        /// </summary>
        public virtual HighlightedDateType GetHighlightedDateType()
        {
            return null;
        }

        public HighlightedDatesType Class => (HighlightedDatesType) base.Class;

        /// <summary> Название </summary>
        public StringParameter Name => (StringParameter) this[FieldKeys.Name];

        #region Конструкторы

        internal HighlightedDate(HighlightedDatesReference reference) : base(reference)
        {
        }

        #endregion

        /// <summary>
        /// Single, interval and composite dates each link to their type under their own key. The
        /// key used must therefore match the subclass that reads it.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid SingleHighlightedDateType = new Guid("{7f378646-2bf8-4f9c-816a-8bcba4715e8f}");
            public static readonly Guid IntervalHighlightedDateType = new Guid("{69cf5b22-ce22-48e3-9ead-019773e57dcf}");
            public static readonly Guid CompositeHighlightedDateType = new Guid("{73ad001a-26bd-42fb-b46f-86c1c41036cf}");

            public static readonly Guid SingleHighlightedDateParameterGroup = new Guid("{301d5b9b-efd0-4d98-a67d-a205ceea37a2}");
        }

        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("{43b75a7a-37e3-44f3-85eb-2e5b00d37475}");
            public static readonly Guid ManualDate = new Guid("{7c20da56-3fcf-444d-a52e-d7da87a2d645}");
            public static readonly Guid ProjectElement = new Guid("{ff9c8092-f09d-4279-b2a8-3d6a9affc806}");
        }
    }
}
