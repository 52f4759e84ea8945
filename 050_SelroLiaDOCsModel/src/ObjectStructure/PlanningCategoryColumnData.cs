/*
 * Column data that names a planning category by Guid. Clone copies the Guid into a new instance,
 * and IsEmpty is always false whatever the Guid holds.
 */
using System;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public sealed class PlanningCategoryColumnData : BaseColumnData
    {
        public PlanningCategoryColumnData() : this(Guid.Empty)
        {
        }

        public PlanningCategoryColumnData(Guid planningCategory)
        {
            PlanningCategory = planningCategory;
        }

        public PlanningCategoryColumnData(PlanningCategoryColumnData source) : this(source.PlanningCategory)
        {
        }

        public override bool IsEmpty => false;

        public Guid PlanningCategory { get; set; }
        public override ColumnDataType Type => ColumnDataType.PlanningCategory;

        public override object Clone()
        {
            return new PlanningCategoryColumnData(this);
        }
    }
}
