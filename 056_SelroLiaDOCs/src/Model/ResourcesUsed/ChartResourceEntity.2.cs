/*
 * Holds flag values for what a resource chart shows. Each value is a distinct bit, so several can
 * be combined with bitwise OR.
 */
using System;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Example: Plan | Actual is 0b11, which is 3. Undefined is 0 and sets no bit, so
    /// HasFlag(Undefined) is true for any value.
    /// </summary>
    [Flags]
    [Obsolete("Use PlanningCategoriesReference")]
    public enum ChartResourceEntity
    {
        Undefined               = 0b_00000000_00000000,
        Plan                    = 0b_00000000_00000001,
        Actual                  = 0b_00000000_00000010,
        WorkTimeFund            = 0b_00000000_00000100,
        PlannedOverdraft        = 0b_00000000_00001000,
        ActualOverdraft         = 0b_00000000_00010000,
        PlannedDowntime         = 0b_00000000_00100000,
        ActualDowntime          = 0b_00000000_01000000,
        PlanFromComparedPlan    = 0b_00000000_10000000,
        PlanGreaterThanComparedPlan = 0b_00000001_00000000,
        PlanLesserThanComparedPlan = 0b_00000010_00000000,
        PlanDifferenceFromComparedPlan = 0b_00000100_00000000
    }
}
