/*
 * Class object of the work time tree, whose flags tell which object type a class maps to.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.WorkTime
{
    public class WorkTimeType : ClassObject
    {
        internal WorkTimeType(WorkTimeTypes owner) : base(owner) { }

        public new WorkTimeTypes Classes { get { return (WorkTimeTypes)base.Classes; } }

        /// <summary>
        /// Each flag calls IsInherit with its key from WorkTimeTypes.Keys. WorkTimeReference checks
        /// the flags in its own order, not in the order listed here.
        /// </summary>
        public bool IsWorkTime { get { return IsInherit(WorkTimeTypes.Keys.WorkTime); } }
        public bool IsYearly { get { return IsInherit(WorkTimeTypes.Keys.Yearly); } }
        public bool IsDaily { get { return IsInherit(WorkTimeTypes.Keys.Daily); } }
        public bool IsMonthely { get { return IsInherit(WorkTimeTypes.Keys.Monthely); } }
        public bool IsWeekl { get { return IsInherit(WorkTimeTypes.Keys.Weekl); } }
        public bool IsDate { get { return IsInherit(WorkTimeTypes.Keys.Date); } }
        public bool IsPeriodical { get { return IsInherit(WorkTimeTypes.Keys.Periodical); } }
    }
}
