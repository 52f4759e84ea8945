/*
 * Extension predicates that classify a PlanningCategory by comparing its Guid with the fixed
 * category Guids held in PlanningCategoriesReference. Each single check tests one Guid. IsSystem,
 * IsOverdraft and IsDowntime combine those checks with short-circuit OR, so a category counts as
 * system when it matches any of plan, actual, forecast, balance, worktime fund, plan or actual
 * overdraft, or plan or actual downtime.
 */
using SelroLia.DOCs.References.PlanningCategories;

namespace SelroLia.DOCs.Model.PlanningCategories
{
    public static class PlanningCategoryExt
    {
        /// <summary>
        /// Manual plan and manual actual overdraft categories give false here, because IsOverdraft
        /// tests only the plan and actual overdraft Guids.
        /// </summary>
        public static bool IsSystem( this PlanningCategory category ) => category.IsPlan() || category.IsActual() || category.IsForecast() || category.IsBalance() || category.IsWorktimeFund() || category.IsOverdraft() || category.IsDowntime();

        public static bool IsPlan( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.PlanCategoryGuid;

        public static bool IsActual( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.ActualCategoryGuid;

        public static bool IsForecast( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.ForecastCategoryGuid;

        public static bool IsBalance( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.BalanceCategoryGuid;

        public static bool IsWorktimeFund( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.WorktimeFundCategoryGuid;

        public static bool IsOverdraft( this PlanningCategory category ) => category.IsPlanOverdraft() || category.IsActualOverdraft();

        public static bool IsPlanOverdraft( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.PlanOverdraftCategoryGuid;

        public static bool IsActualOverdraft( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.ActualOverdraftCategoryGuid;

        /// <summary>
        /// Neither IsOverdraft nor IsSystem uses this check or IsManualActualOverdraft, so callers
        /// that need manual overdrafts must test for them separately.
        /// </summary>
        public static bool IsManualPlanOverdraft( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.ManualPlanOverdraftCategoryGuid;

        public static bool IsManualActualOverdraft( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.ManualActualOverdraftCategoryGuid;

        public static bool IsDowntime( this PlanningCategory category ) => category.IsPlanDowntime() || category.IsActualDowntime();

        public static bool IsPlanDowntime( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.PlanDowntimeCategoryGuid;

        public static bool IsActualDowntime( this PlanningCategory category ) => category.Guid == PlanningCategoriesReference.ActualDowntimeCategoryGuid;
    }
}
