/*
 * Groups calendar settings under one named category, tracking added, deleted and changed states
 * until they are committed. Deleting a setting only flags it, so it stays in the list and in
 * SettingsCount until ClearStates removes it. Clone rebuilds the category with copies of every
 * setting that keep their original Ids, and CreateDescription turns the category into an XML
 * description. Settings that failed to load are kept apart in a broken list that only this
 * assembly can add to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Model.Scheduler.BrokenSettings;

namespace SelroLia.DOCs.Model.Scheduler
{
	public class CalendarCategory : ICloneable
	{
		/// <summary>
		/// Holds live and soft-deleted settings together; the IsDeleted flag tells them apart.
		/// </summary>
		private List<CalendarCategorySettingBase> _settings;
		private readonly List<BrokenSetting> _brokenSettings;

		public CalendarCategory()
		{
			_settings = new List<CalendarCategorySettingBase>();
			_brokenSettings = new List<BrokenSetting>();
			IsVisible = true;
		}

		/// <summary>
		/// A category built with the parameterless constructor has no Manager, so Clone on it
		/// throws ArgumentNullException here.
		/// </summary>
		public CalendarCategory(Logic.CalendarCategoryManager manager) : this()
		{
			Manager = manager ?? throw new ArgumentNullException(nameof(manager));
		}

		#region Свойства

		public Logic.CalendarCategoryManager Manager { get; }

		public Guid Id { get; set; }

		public bool IsSystem { get; set; }

		public bool IsVisible { get; set; }

		public bool IsPublic { get; set; }

		public string Text { get; set; }

		/// <summary>
		/// The filtered branch returns a new snapshot list, while the getDeleted branch wraps the
		/// live list, so only the latter shows later additions.
		/// </summary>
		public ReadOnlyCollection<CalendarCategorySettingBase> GetSettings(bool getDeleted = false)
		{
			if (!getDeleted)
				return _settings.Where(set => !set.IsDeleted).ToList().AsReadOnly();

			return _settings.AsReadOnly();
		}

		public ReadOnlyCollection<BrokenSetting> GetBrokenSettings() => _brokenSettings.AsReadOnly();

		public bool HasBrokenSettings => _brokenSettings.Count > 0;

		/// <summary>
		/// Counts soft-deleted settings as well, unlike GetSettings() with no argument.
		/// </summary>
		public int SettingsCount => _settings.Count;

		/// <summary>
		/// With Text "Work" and IsPublic set, this yields "Work (" plus the shared-text resource
		/// plus ")"; IsSystem takes precedence over IsPublic.
		/// </summary>
		public string Name
		{
			get
			{
				string type = IsSystem
					? Resources.Strings.Texts.SystemGroupName
					: IsPublic
						? Resources.Strings.Texts.SharedText
						: Resources.Strings.Texts.PrivateText;

				return Text + " (" + type + ")";
			}
		}

		public bool IsChanged { get; set; }

		public bool IsDeleted { get; set; }

		public bool IsAdded { get; set; }

		public void UpdateSetting(CalendarCategorySettingBase calendarCategorySetting)
		{
			// Matching is by Id only; an unknown Id is silently ignored and nothing is added.
			int settingIndex = _settings.FindIndex(existedSetting => existedSetting.Id == calendarCategorySetting.Id);
			if (settingIndex < 0)
				return;

			_settings[settingIndex] = calendarCategorySetting;
		}

		public bool DeleteSetting(CalendarCategorySettingBase set)
		{
			// Returns false for a setting already flagged or not in this category; removal from
			// the list waits for ClearStates.
			if (set.IsDeleted || !_settings.Contains(set))
				return false;

			set.IsDeleted = true;

			return true;
		}

		public bool Add(CalendarCategorySettingBase set)
		{
			if (_settings.Contains(set))
				return false;

			// Every added setting gets a fresh Id, overwriting any Id it already had.
			set.Id = Guid.NewGuid();
			_settings.Add(set);

			return true;
		}

		internal void AddBrokenSetting(BrokenSetting brokenSetting)
		{
			_brokenSettings.Add(brokenSetting);
		}

		/// <summary>
		/// Drops deleted and live settings alike without flagging anything, so CreateDescription
		/// afterwards emits no settings.
		/// </summary>
		public void ClearSettings()
		{
			_settings.Clear();
		}

		public override string ToString() => Name;

		#endregion

		#region ICloneable

		/// <summary>
		/// State flags (IsChanged, IsAdded, IsDeleted) and broken settings are not carried over to
		/// the copy.
		/// </summary>
		public object Clone()
		{
			var result = new CalendarCategory(Manager)
			{
				Id = Id,
				IsSystem = IsSystem,
				IsPublic = IsPublic,
				IsVisible = IsVisible,
				Text = Text,
			};

			foreach (var setting in _settings)
			{
				CalendarCategorySettingBase settingCopy = (CalendarCategorySettingBase)setting.Clone();
				result.Add(settingCopy);
				// Add has just replaced the Id with a new Guid, so the original Id is restored
				// afterwards; reversing these two lines would give the clone different setting
				// Ids.
				settingCopy.Id = setting.Id;
			}

			return result;
		}

		#endregion

		#region Методы внутреннего пользования

		internal Xml.CalendarCategoryDescription CreateDescription()
		{
			var calendarCategoryDescription = new Xml.CalendarCategoryDescription
			{
				Id = Id,
				Text = Text,
				Visible = IsVisible
			};

			foreach (var setting in _settings)
			{
				// Soft-deleted and system settings are left out, and Settings stays null when
				// nothing qualifies.
				if (!setting.IsDeleted && !setting.IsSystem)
				{
					var settingDescription = setting.CreateDescription();
					(calendarCategoryDescription.Settings ?? (calendarCategoryDescription.Settings = new List<Xml.CalendarSettingDescription>())).Add(settingDescription);
				}
			}

			return calendarCategoryDescription;
		}

		internal void ClearStates()
		{
			IsAdded = false;
			IsDeleted = false;
			// Deleted settings are removed first, so the loop below only resets flags on settings
			// that survive.
			_settings.RemoveAll(x => x.IsDeleted);

			foreach (var setting in _settings)
			{
				setting.IsAdded = false;
				setting.IsDeleted = false;
			}

			IsChanged = false;
		}

		#endregion
	}
}
