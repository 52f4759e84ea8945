/*
 * Hierarchy link between highlighted dates that adds a ParameterType field marking the child's
 * role.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.HighlightedDates
{
    public class HighlightedDateHierarchyLink : SpecialComplexHierarchyLink<HighlightedDatesReference, HighlightedDate>
    {
        /// <summary> Тип параметра выделяемой даты </summary>
        public Int32Parameter ParameterType => (Int32Parameter) this[FieldKeys.ParameterType];

        #region Конструкторы

        internal HighlightedDateHierarchyLink(HighlightedDatesReference reference) : base(reference)
        {
        }

        #endregion

        public class FieldKeys
        {
            public static readonly Guid ParameterType = new Guid("{ae85f901-9516-41ab-9d2f-08d2da38e944}");
        }
    }
}
