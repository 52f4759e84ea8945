/*
 * Holds the calendar categories loaded from a public and a private settings container, and streams
 * their appointments. Edits follow a session: BeginChanges swaps in clones while keeping the
 * originals, then SaveCategories writes both containers, or CancelChanges restores the originals.
 * SaveCategories writes nothing unless a session is open. Deleting a category only marks it;
 * ClearStates, run after load and save, removes marked categories from the list. FillDataSource
 * yields appointments from non-reference settings first, then from reference settings grouped by
 * their shared Reference, stamping each appointment with a rising key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	public class CalendarCategoryManager : IDisposable
	{
		private readonly ICalculateParameterValue _parameterValueCalculator;
		/// <summary>
		/// Working list of categories, deleted ones included until ClearStates. UpdateCategories
		/// replaces the whole list.
		/// </summary>
		private List<CalendarCategory> _categories;
		/// <summary>
		/// Originals held by BeginChanges for CancelChanges to restore.
		/// </summary>
		private List<CalendarCategory> _sourceCategories;
		/// <summary>
		/// True between BeginChanges and SaveCategories or CancelChanges.
		/// </summary>
		private bool _changing;

		/// <summary>
		/// Counter for appointment keys. It is never reset here, so keys keep rising across
		/// FillDataSource calls.
		/// </summary>
		private int _objectKey;

		public CalendarCategoryManager(ServerConnection connection, ICalculateParameterValue parameterValueCalculator = null)
		{
			_parameterValueCalculator = parameterValueCalculator;
			_objectKey        = 0;
			_categories       = new List<CalendarCategory>();

			Connection = connection;

			SettingsFactory = new CalendarSettingsFactory(parameterValueCalculator);
		}

		public bool CheckBrokenCategories()
		{
			return _categories.Any(category => category.HasBrokenSettings);
		}

		public bool IsPublicChanged { get; internal set; }

		public ServerConnection Connection { get; }

		public CalendarSettingsFactory SettingsFactory { get; }

		public ReadOnlyCollection<CalendarCategory> GetCategories()
		{
			// Returns a new list on each call, skipping categories marked deleted.
			return _categories.Where(cat => !cat.IsDeleted).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<CalendarCategory> GetBrokenCategories()
		{
			return _categories.Where(cat => cat.HasBrokenSettings).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<CalendarReferenceSetting> GetReferenceSettings()
		{
			return _categories.Where(cat => !cat.IsDeleted)
				.SelectMany(c => c.GetSettings(false)).OfType<CalendarReferenceSetting>().ToList().AsReadOnly();
		}

		public ReadOnlyCollection<CalendarReferenceSetting> GetVisibleReferenceSettings()
		{
			return _categories.Where(cat => !cat.IsDeleted && cat.IsVisible)
				.SelectMany(c => c.GetSettings(false)).OfType<CalendarReferenceSetting>().ToList().AsReadOnly();
		}

		public void InitializeCategories(string userContext = "")
		{
			// Clearing first means calling this again does not duplicate categories.
			ClearCategories();

			LoadFromSettings(new CalendarPublicCategorySettingsContainer(Connection, userContext), true);
			LoadFromSettings(new CalendarPrivateCategorySettingsContainer(Connection, userContext), false);

			// Resets change flags and drops any categories marked deleted.
			ClearStates();
		}

		public void SaveCategories(string userContext = "")
		{
			if (_changing)
			{
				SaveToSettings(new CalendarPublicCategorySettingsContainer(Connection, userContext), true);
				SaveToSettings(new CalendarPrivateCategorySettingsContainer(Connection, userContext), false);

				ClearStates();

				_sourceCategories       = null;
				_changing = false;
			}
		}

		private void ClearStates()
		{
			IsPublicChanged = false;
			// Categories marked deleted leave the list here, after they were skipped by
			// SaveToSettings.
			_categories.RemoveAll(x => x.IsDeleted);

			foreach (var calendarCategory in _categories)
			{
				calendarCategory.ClearStates();
			}
		}

		public virtual bool Add(CalendarCategory cat)
		{
			if (_categories.Contains(cat))
				return false;

			// Any existing Id is overwritten with a new Guid. Adding the same instance twice
			// returns false and leaves its Id unchanged.
			cat.Id = Guid.NewGuid();
			_categories.Add(cat);
			return true;
		}

		public virtual bool Delete(CalendarCategory calendarCategory)
		{
			if (calendarCategory.IsDeleted || !_categories.Contains(calendarCategory))
			{
				return false;
			}

			// The category is marked rather than removed, so SaveToSettings omits it. Only a
			// category whose IsAdded is set is removed from the list at once.
			calendarCategory.IsDeleted = true;

			foreach (var setting in calendarCategory.GetSettings(false))
			{
				calendarCategory.DeleteSetting(setting);
			}

			if (calendarCategory.IsAdded)
				_categories.Remove(calendarCategory);

			return true;
		}

		public void DeleteSetting(CalendarCategorySettingBase setting)
		{
			// Finds the owning category by Id, not by instance. Nothing happens if no category
			// matches.
			_categories.FirstOrDefault(currentCategory => currentCategory.Id == setting.Category.Id)
				?.DeleteSetting(setting);
		}

		public void UpdateCategorySetting(Guid categoryGuid, CalendarCategorySettingBase setting)
		{
			// An empty or unknown category id is silently ignored.
			if (categoryGuid == Guid.Empty)
			{
				return;
			}

			var index = _categories.FindIndex(calendarCategory => calendarCategory.Id == categoryGuid);
			if (index == -1)
			{
				return;
			}

			_categories[index].UpdateSetting(setting);
		}

		public void UpdateCategories(List<CalendarCategory> categories)
		{
			_categories = categories;
		}

		public IEnumerable<ICalendarAppointment> FillDataSource(DateTime? start, DateTime? end,
			CancellationToken cancellationToken)
		{
			// Reference settings are grouped by Reference so that each Reference's LoadSettings
			// holds every one of its settings before any of them loads appointments.
			var referenceSettingsMap = new Dictionary<Reference, List<CalendarReferenceSetting>>();

			var settingsWithoutReferences = new List<CalendarCategorySettingBase>();
			foreach (var category in _categories.Where(c => c.IsVisible))
			{
				foreach (var setting in category.GetSettings(false))
				{
					if (setting is CalendarReferenceSetting referenceSetting)
					{
						// Reference settings with no Reference produce no appointments.
						if (referenceSetting.Reference == null)
							continue;

						if (!referenceSettingsMap.TryGetValue(referenceSetting.Reference,
							out var referenceObjectSettings))
						{
							referenceObjectSettings =
								new List<CalendarReferenceSetting>();
							referenceSettingsMap.Add(referenceSetting.Reference, referenceObjectSettings);
						}

						referenceObjectSettings.Add(referenceSetting);
					}
					else
					{
						settingsWithoutReferences.Add(setting);
					}
				}
			}

			// Cancellation for these settings is checked once per setting, inside
			// FillDataSourceForSetting.
			foreach (var setting in settingsWithoutReferences)
			{
				foreach (var appointment in FillDataSourceForSetting(setting, start, end, cancellationToken))
				{
					yield return appointment;
				}
			}

			foreach (var pair in referenceSettingsMap)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					yield break;
				}

				var reference = pair.Key;

				// Order matters here: clear, register every setting, then enumerate. Otherwise the
				// Reference would load with stale or partial settings.
				reference.LoadSettings.Clear();

				foreach (var referenceSetting in pair.Value)
				{
					referenceSetting.AddToLoadSettings(reference);
				}

				foreach (var referenceSetting in pair.Value)
				{
					if (cancellationToken.IsCancellationRequested)
					{
						yield break;
					}

					foreach (var appointment in referenceSetting.GetAppointments(reference, start, end, cancellationToken))
					{
						SetObjectKey(appointment);
						yield return appointment;
					}
				}
			}
		}

		public IEnumerable<ICalendarAppointment> FillDataSourceForSetting(CalendarCategorySettingBase setting, DateTime? start, DateTime? end, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				yield break;
			}

			foreach (var appointment in setting.GetAppointments(start, end, cancellationToken))
			{
				SetObjectKey(appointment);
				yield return appointment;
			}
		}

		public void SetObjectKey(ICalendarAppointment appointment)
		{
			// Pre-increment, so the first key after construction is 1, then 2, and so on.
			appointment.Key = ++_objectKey;
		}

		public void ClearCategories()
		{
			_categories.Clear();
		}

		public CalendarCategorySettingBase GenerateSettingByType(SettingType settingType, CalendarCategory calendarCategory)
		{
			return SettingsFactory.GenerateSettingByType(settingType, calendarCategory);
		}

		public void BeginChanges()
		{
			// Edits now touch clones of the non-deleted categories. The original list stays intact
			// for CancelChanges.
			_sourceCategories = _categories;
			UpdateCategories(GetCategories().Select(category => category.Clone() as CalendarCategory).ToList());
			_changing         = true;
		}

		public void CancelChanges()
		{
			UpdateCategories(_sourceCategories);
			_changing = false;
		}

		/// <summary>
		/// Returns the Reference already used by any setting whose ReferenceInfo equals the given
		/// one, so settings share one instance. Categories marked deleted are searched too. If no
		/// setting matches, a new Reference is created.
		/// </summary>
		internal Reference FindReference(ReferenceInfo referenceInfo)
		{
			if (referenceInfo == null)
			{
				throw new ArgumentNullException("referenceInfo");
			}

			foreach (var category in _categories)
			{
				foreach (var setting in category.GetSettings(false).OfType<CalendarReferenceSetting>())
				{
					if (setting.Reference != null && setting.Reference.ParameterGroup.ReferenceInfo == referenceInfo)
					{
						return setting.Reference;
					}
				}
			}

			return referenceInfo.CreateReference();
		}

		private void LoadFromSettings(CalendarCategorySettingsContainer settingsContainer, bool isPublic)
		{
			// Load must run before Data is read. A null Data means nothing is stored.
			settingsContainer.Load();

			if (settingsContainer.Data == null)
			{
				return;
			}

			foreach (var settingDescription in settingsContainer.Data)
			{
				var category = CalendarCategoryFactory.Create(settingDescription, this, _parameterValueCalculator);
				_categories.Add(category);
				// Every category from this container gets the same public flag.
				category.IsPublic = isPublic;
			}
		}

		private void SaveToSettings(CalendarCategorySettingsContainer settingsContainer, bool isPublic)
		{
			// Data is created when absent so the Add calls below have a list to fill.
			settingsContainer.Data ??= new CalendarCategoryCollection();
			settingsContainer.Clear();

			foreach (var calendarCategory in _categories)
			{
				// Each non-deleted category goes into exactly one container, chosen by its
				// IsPublic flag. Leaving out deleted ones is how a deletion is persisted.
				if (calendarCategory.IsDeleted || calendarCategory.IsPublic != isPublic)
				{
					continue;
				}

				var description = calendarCategory.CreateDescription();
				settingsContainer.Data.Add(description);
			}

			settingsContainer.Save();
		}

		public void Dispose()
		{
			// The calculator is disposed only if it implements IDisposable.
			if (_parameterValueCalculator is IDisposable disposable)
			{
				disposable.Dispose();
			}

			GC.SuppressFinalize(this);
		}
	}
}
