/*
 * Defines the kinds of resource value a chart can show and classifies them through obsolete
 * extension methods. The methods sort the kinds into three groups: values from a compared plan,
 * actual values and calculated values. GetText maps each kind to a display string from the Texts
 * resources. The groups overlap: ActualOverdraft and ActualDowntime count as both actual and
 * calculated. Plan and Actual are in neither the calculated group nor the compared-plan group.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Определяет тип величины ресурса.
    /// </summary>
    public enum ChartResourceEntity
    {
        /// <summary>
        /// План
        /// </summary>
        Plan,
        /// <summary>
        /// Факт
        /// </summary>
        Actual,
        /// <summary>
        /// Фонд рабочего времени
        /// </summary>
        WorkTimeFund,
        /// <summary>
        /// Сверхурочные в плане
        /// </summary>
        PlannedOverdraft,
        /// <summary>
        /// Сверхурочные фактические
        /// </summary>
        ActualOverdraft,
        /// <summary>
        /// Простои в плане
        /// </summary>
        PlannedDowntime,
        /// <summary>
        /// Факт простоев
        /// </summary>
        ActualDowntime,
        /// <summary>
        /// переработка/простой в ресурсе сравниваемого плана
        /// </summary>
        PlanFromComparedPlan,
        /// <summary>
        /// Переработка
        /// </summary>
        PlanGreaterThanComparedPlan,
        /// <summary>
        /// Простой
        /// </summary>
        PlanLesserThanComparedPlan,
        /// <summary>
        /// План (выполняется)
        /// </summary>
        PlanDifferenceFromComparedPlan
    }

    /// <summary>
    /// Extension methods over ChartResourceEntity, each marked obsolete, so any call site gets a
    /// compiler warning.
    /// </summary>
    public static class ChartResourceEntityExt
    {
        [Obsolete]
        public static bool IsFromComparedPlan(this ChartResourceEntity entity)
        {
            // True for the four kinds whose names mention the compared plan: PlanFromComparedPlan,
            // PlanGreaterThanComparedPlan, PlanLesserThanComparedPlan and
            // PlanDifferenceFromComparedPlan. Every other value, including Plan, gives false.
            return entity.OneOf(ChartResourceEntity.PlanFromComparedPlan,
                ChartResourceEntity.PlanGreaterThanComparedPlan,
                ChartResourceEntity.PlanLesserThanComparedPlan,
                ChartResourceEntity.PlanDifferenceFromComparedPlan);
        }

        [Obsolete]
        public static bool IsActual(this ChartResourceEntity entity)
        {
            // Only these three kinds count as actual. PlannedOverdraft and PlannedDowntime give
            // false even though they belong to the same overdraft and downtime family.
            return entity == ChartResourceEntity.Actual || 
                entity == ChartResourceEntity.ActualOverdraft || 
                entity == ChartResourceEntity.ActualDowntime;
        }

        /// <summary>
        /// Возвращает булево значение, является данный тип величины расчетным или нет
        /// </summary>
        /// <param name="entity">Тип к проверке</param>
        /// <returns>Является расчетным или нет</returns>
        [Obsolete]
        public static bool IsCalculated(this ChartResourceEntity entity)
        {
            // Plan and Actual are raw values and so are excluded; the five kinds listed here are
            // treated as derived. An entity can pass both this check and IsActual, for example
            // ActualDowntime.
            return entity == ChartResourceEntity.WorkTimeFund ||
                entity == ChartResourceEntity.PlannedOverdraft ||
                entity == ChartResourceEntity.ActualOverdraft ||
                entity == ChartResourceEntity.PlannedDowntime ||
                entity == ChartResourceEntity.ActualDowntime;
        }

        [Obsolete]
        public static string GetText(this ChartResourceEntity entity)
        {
            // Each of the eleven declared members has its own case, and each case returns a
            // localized string from Texts.
            switch (entity)
            {
                case ChartResourceEntity.Plan:
                    return Texts.LaborPlan;

                case ChartResourceEntity.Actual:
                    return Texts.LaborFact;

                case ChartResourceEntity.WorkTimeFund:
                    return Texts.WorktimeFond;

                case ChartResourceEntity.PlannedOverdraft:
                    return Texts.LaborOvertimePlan;

                case ChartResourceEntity.ActualOverdraft:
                    return Texts.LaborOvertimeFact;

                case ChartResourceEntity.PlannedDowntime:
                    return Texts.UnderloadingPlan;

                case ChartResourceEntity.ActualDowntime:
                    return Texts.UnderloadingFact;

                case ChartResourceEntity.PlanFromComparedPlan:
                    return Texts.PlanFromComparedPlan;

                case ChartResourceEntity.PlanGreaterThanComparedPlan:
                    return Texts.PlanGreaterThanComparedPlan;

                case ChartResourceEntity.PlanLesserThanComparedPlan:
                    return Texts.PlanLesserThanComparedPlan;

                case ChartResourceEntity.PlanDifferenceFromComparedPlan:
                    return Texts.PlanDifferenceFromComparedPlan;

                // Reached only for an integer cast to the enum that matches no member, for example
                // (ChartResourceEntity)42. It then returns the number as text, "42", instead of
                // throwing.
                default:
                    return entity.ToString();
            }
        }
    }
}
