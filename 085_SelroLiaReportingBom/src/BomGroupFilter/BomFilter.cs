/*
 * Extends the search Filter for bill-of-materials groups and adds recursive helpers that walk a
 * TermGroup tree to rename or drop a column in every leaf term.
 */
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.Reporting.Bom.BomGroupFilter
{
    public class BomFilter : Filter
    {
        public BomFilter()
        {
        }
        /// <summary>
        /// This constructor sets nothing of its own, so BomGroup is not carried over from source by
        /// Clone.
        /// </summary>
        public BomFilter(BomFilter source) : base(source)
        {
        }
        [XmlIgnore]
        public BomGroup BomGroup { get; set; }
        public override Filter Clone()
        {
            return new BomFilter(this);
        }
        /// <summary>
        /// Depth-first walk: nested groups recurse, and every other item is cast to
        /// ReportParameterTerm, which does the rename itself.
        /// </summary>
        public void ReplaceColumnId(TermGroup group, string oldId, string newId)
        {
            foreach (var item in group)
            {
                if (item.IsGroup)
                {
                    ReplaceColumnId(item as TermGroup, oldId, newId);
                }
                else
                {
                    (item as ReportParameterTerm).ReplaceColumnId(oldId, newId);
                }
            }
        }
        public void RemoveColumn(TermGroup group, BomColumn column)
        {
            foreach (var item in group)
            {
                if (item.IsGroup)
                {
                    RemoveColumn(item as TermGroup, column);
                }
                else
                {
                    (item as ReportParameterTerm).RemoveColumn(column);
                }
            }
        }
    }
}
