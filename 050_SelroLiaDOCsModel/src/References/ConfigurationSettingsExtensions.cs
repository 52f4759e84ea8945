using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{

	/// <summary>
	/// Методы расширения для работы с настройками конфигурации.
	/// </summary>
	public static class ConfigurationSettingsExtensions
	{
		/// <summary>
		/// Устанавливает дату фильтра по актуальности на сегодня.
		/// </summary>
		public static void SetToday( this ConfigurationSettings settings )
		{
			// ApplyDate is turned on as well, because setting the date alone does not activate the
			// filter.
			settings.ApplyDate = true;
			// The localized "today" text is stored instead of a DateTime, so the date moves with
			// the current day and is saved and loaded as that same text.
			settings.Date = Texts.TodayText;
		}
	}
}
