/*
 * Cloneable settings for a property panel: an edit mode flag, a Location, and a width and height
 * as doubles.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectProperties;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingData
{
	public interface IPropertyPanelSettingsData : ICloneable
	{
		bool IsInEditMode { get; set; }

		Location Location { get; set; }

		double Width { get; set; }
		double Height { get; set; }
	}
}
