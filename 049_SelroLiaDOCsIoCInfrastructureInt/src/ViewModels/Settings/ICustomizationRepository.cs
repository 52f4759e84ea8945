/*
 * Registry of customizable properties for a settings owner, which is given through Initialize.
 * After changes, ApplyCustomization applies them, and a customization dialog can be shown
 * synchronously or asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
	public interface ICustomizationRepository
	{
		string MainPageName { get; }
		IEnumerable<IPropertyDescription> Properties { get; }

		void Initialize(IViewModelWithSettings settingsOwner);

		/// <summary>
		/// Properties are keyed by a string identifier, which Exists checks. page is empty unless
		/// passed. The override methods take a new getter and setter, or a visibility getter, for
		/// an existing identifier.
		/// </summary>
		void RegisterProperty<T>(string identifier, string description, Func<T> getter, Action<T> setter, string page = "");
		void OverrideProperty<T>(string identifier, Func<T> getter, Action<T> setter);
		void OverridePropertyVisibility(string identifier, Func<bool> getIsVisible);

		bool Exists(string identifier);

		void ApplyCustomization();

		bool ShowCustomizationDialog(string activePageName = "");

		Task<bool> ShowCustomizationDialogAsync(string activePageName = "");
	}
}
