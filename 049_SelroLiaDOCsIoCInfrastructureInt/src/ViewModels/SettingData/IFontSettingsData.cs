using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingData
{
	/// <summary>
	/// Cloneable, so a copy can be edited without touching the stored value.
	/// </summary>
	public interface IFontSettingsData : ICloneable
	{
		/// <summary>
		/// Имя шрифта
		/// </summary>
		string Family { get; set; }

		/// <summary>
		/// Размер шрифта
		/// </summary>
		double Size { get; set; }

		/// <summary>
		/// Переопределяет системные настройки шрифта
		/// </summary>
		bool OverrideDefault { get; set; }
	}
}
