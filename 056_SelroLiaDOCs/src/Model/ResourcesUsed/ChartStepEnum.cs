using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Определяет шаг для построения графиков.
	/// </summary>
	public enum ChartStepEnum
	{
		/// <summary>
		/// Без шага
		/// </summary>
		None		= 0,
		/// <summary>
		/// Час
		/// </summary>
		Hour		= 1,
		/// <summary>
		/// День
		/// </summary>
		Day			= 2,
		/// <summary>
		/// Неделя
		/// </summary>
		Week		= 3,
		/// <summary>
		/// Месяц
		/// </summary>
		Mounth		= 4,
		/// <summary>
		/// Квартал
		/// </summary>
		Quarter		= 5,
		/// <summary>
		/// Год
		/// </summary>
		Year		= 6
    }

    /// <summary>
    /// Labels for chart time steps.
    /// </summary>
    public static class ChartStepEnumExt
    {
        public static string GetString(this ChartStepEnum chartStep)
        {
            switch (chartStep)
            {
                case ChartStepEnum.Hour:
                    return Texts.Hour;

                case ChartStepEnum.Day:
                    return Texts.Day;

                case ChartStepEnum.Week:
                    return Texts.Week;

                case ChartStepEnum.Mounth:
                    return Texts.Month;

                case ChartStepEnum.Quarter:
                    return Texts.Quarter;

                case ChartStepEnum.Year:
                    return Texts.Year;

                // None and any undefined value both get the "without step" label.
                default:
                    return Texts.WithoutStep;
            }
        }
    }
}
