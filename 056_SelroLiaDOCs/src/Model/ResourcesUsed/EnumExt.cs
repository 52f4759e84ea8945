/*
 * Maps a chart step value to its localized display text from the project-management resource
 * strings. The text comes from a switch over the step values, and any value without its own case
 * falls back to the undefined text.
 */
using SelroLia.DOCs.References.Styles;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
    /// <summary>
    /// Расширение перечислений для работы с ганом.
    /// </summary>
    public static class EnumExt
    {
        #region Свойства

        /// <summary>
        /// Возвращает локализованное имя шага.
        /// </summary>
        public static string GetString(this ChartStepEnum chartStep)
        {
            switch (chartStep)
            {
                case ChartStepEnum.Hour:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Hour;
                case ChartStepEnum.Day:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Day;
                case ChartStepEnum.Week:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Week;
                case ChartStepEnum.Mounth:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Month;
                case ChartStepEnum.Quarter:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Quarter;
                case ChartStepEnum.Year:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Year;
                // Any value without a case falls here, including an integer cast to the enum that
                // matches no named member, so the method returns the Undefined text instead of
                // throwing.
                default:
                    return SelroLia.DOCs.Resources.ProjectManagement.Texts.Undefined;
            }
        }

        #endregion
    }
}
