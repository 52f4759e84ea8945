/*
 * Converts reference objects into fully initialized Entity instances, and supplies disposable
 * holders that change the configuration settings on an EntityLoadSettings. Each conversion builds
 * load settings from the object's reference with CreateSettings, wraps them with
 * FillLoadSettings.CreateLoadSettings, and reads the objects through an EntityConverter with
 * recursive hierarchy loading set to None. It then initializes the resulting entity set with a
 * full load before taking entities from it. Collections are grouped by reference id, so each
 * converter only sees objects of one reference. The internal overloads also append extra link
 * settings and sync from an owner's settings before initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Entities.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Extensions
{
	public static class EntityExtensions
	{
		/// <summary>
		/// Builds the holder with the flag false and no configuration, unlike the Change overloads;
		/// dispose it, for example with a using block, to end the hold.
		/// </summary>
		public static IDisposable ClearAndHoldUseConfigurationSettings(this EntityLoadSettings loadSettings)
		{
			return new EntityConfigurationSettingsHolder(loadSettings, false);
		}

		public static IDisposable ChangeAndHoldConfigurationSettings(this EntityLoadSettings loadSettings, ConfigurationSettings configurationSettings)
		{
			return new EntityConfigurationSettingsHolder(loadSettings, true, configurationSettings);
		}

		public static IDisposable ChangeAndHoldConfigurationSettings(this EntityLoadSettings loadSettings, Filter filter)
		{
			// A null filter, or a filter that yields no configuration settings, gives a null
			// result, which a using statement accepts, so callers can wrap the call
			// unconditionally.
			var filterConfSettings = filter?.GetConfigurationSettings();
			return filterConfSettings != null ? new EntityConfigurationSettingsHolder(loadSettings, true, filterConfSettings) : null;
		}

		/// <summary>
		/// Null input gives null; otherwise the single object is read and the first entity of the
		/// set is returned.
		/// </summary>
		public static Entity ConvertToEntity(this ReferenceObject referenceObject)
		{
			if (referenceObject == null)
				return null;

			var settings = CreateSettings(referenceObject.Reference);
			var entityLoadSettings = FillLoadSettings.CreateLoadSettings(settings, null, null, null, false, false, null, 0);

			var converter = new EntityConverter(settings, entityLoadSettings, null, false, false, RelationLoadSettings.RecursiveLoadDirection.None, settings.GetLinks(), null);
			var entitySet = converter.Read(new[] { referenceObject });
			entitySet.Init(fullLoad: true);

			return entitySet.GetEntitiesCore()[0];
		}

		/// <summary>
		/// Unlike the public overload there is no null check, caching follows the owner's UseCache,
		/// and the given link settings are appended before GetLinks is passed to the converter.
		/// </summary>
		internal static Entity ConvertToEntity(this ReferenceObject referenceObject, ConfigurationSettings configurationSettings, EntityLoadSettings ownerLoadSettings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList)
		{
			var settings = CreateSettings(referenceObject.Reference, ownerLoadSettings.UseCache);
			settings.AppendLinks(linkSettingsList);
			var entityLoadSettings = FillLoadSettings.CreateLoadSettings(settings, null, null, null, false, false, null, 0);

			var converter = new EntityConverter(settings, entityLoadSettings, null, false, false, RelationLoadSettings.RecursiveLoadDirection.None, settings.GetLinks(), configurationSettings);
			var entitySet = converter.Read(new[] { referenceObject });
			// Syncing happens after reading and before initialization.
			settings.SyncFrom(ownerLoadSettings);
			entitySet.Init(fullLoad: true);

			return entitySet.GetEntitiesCore()[0];
		}

		internal static async ValueTask<Entity> ConvertToEntityAsync(this ReferenceObject referenceObject, ConfigurationSettings configurationSettings, EntityLoadSettings ownerLoadSettings, IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList, CancellationToken token = default)
		{
			var settings = CreateSettings(referenceObject.Reference, ownerLoadSettings.UseCache);
			settings.AppendLinks(linkSettingsList);
			var entityLoadSettings = FillLoadSettings.CreateLoadSettings(settings, null, null, null, false, false, null, 0);

			var converter = new EntityConverter(settings, entityLoadSettings, null, false, false, RelationLoadSettings.RecursiveLoadDirection.None, settings.GetLinks(), configurationSettings, token);
			var entitySet = converter.Read(new[] { referenceObject });
			settings.SyncFrom(ownerLoadSettings);
			// ConfigureAwait(false) lets the continuation run without the captured synchronization
			// context.
			await entitySet.InitAsync(true, null, null, null).ConfigureAwait(false);

			return entitySet.GetEntitiesCore()[0];
		}

		/// <summary>
		/// Grouping keeps keys in first-seen order, so for A(ref 5), B(ref 7), C(ref 5) the result
		/// holds the entities of A and C before that of B.
		/// </summary>
		public static List<Entity> ConvertToEntity(this IReadOnlyCollection<ReferenceObject> objects)
		{
			if (objects.IsNullOrEmptyReadOnlyCollection())
				return new List<Entity>();

			var list = new List<Entity>(objects.Count);
			var groups = objects.GroupBy(ro => ro.Reference.Id);
			foreach (var group in groups)
			{
				var entitySet = ConvertCore(group);
				list.AddRange(entitySet.GetEntitiesCore());
			}
			return list;
		}
		/// <summary>
		/// Outer key is the reference id, inner key the entity id; Dictionary.Add throws if two
		/// entities of one group share an id.
		/// </summary>
		public static Dictionary<int, Dictionary<int, Entity>> ConvertToEntityMap(this IReadOnlyCollection<ReferenceObject> objects)
		{
			if (objects.IsNullOrEmptyReadOnlyCollection())
				return new Dictionary<int, Dictionary<int, Entity>>();

			var groups = objects.GroupBy(ro => ro.Reference.Id);
			var map = new Dictionary<int, Dictionary<int, Entity>>(objects.Count);
			foreach (var group in groups)
			{
				var entitySet = ConvertCore(group);

				var groupMap = new Dictionary<int, Entity>(entitySet.EntitiesCountLoaded);
				foreach (var entity in entitySet.GetEntitiesCore())
				{
					groupMap.Add(entity.Id, entity);
				}
				map.Add(group.Key, groupMap);
			}
			return map;
		}
		/// <summary>
		/// The group comes from GroupBy and so is never empty, which makes objects[0] valid, and
		/// all its objects share that reference.
		/// </summary>
		private static EntitySet ConvertCore(IGrouping<int, ReferenceObject> group)
		{
			var objects = group.TakeArray();
			var settings = CreateSettings(objects[0].Reference);
			var entityLoadSettings = FillLoadSettings.CreateLoadSettings(settings, null, null, null, false, false, null, 0);
			var converter = new EntityConverter(settings, entityLoadSettings, null, false, false, RelationLoadSettings.RecursiveLoadDirection.None, settings.GetLinks(), null);
			var entitySet = converter.Read(objects);
			entitySet.Init(fullLoad: true);
			return entitySet;
		}

		internal static EntityLoadSettings CreateSettings(Reference reference, bool useCache = false)
		{
			var paramGroup = reference.ParameterGroup;
			var hierarchyGroup = paramGroup.HierarchyGroup;
			var settings = EntityLoadSettings.Create(paramGroup, false);
			settings.LoadMissingParents = false;  // Эта настройка нужна только при создании объекта, чтобы подгрузить родителя с карточкой и с иерархическими колонками, но при кешировании не нужно
			settings.UseCache = useCache;

			// System parameters go first, then the hierarchy group's system parameters when the
			// reference has one, then the parameters from the reference's own load settings.
			foreach (var systemParameter in paramGroup.SystemParameters)
			{
				settings.Add(systemParameter);
			}
			if (hierarchyGroup != null)
			{
				foreach (var systemHierarchyParameter in hierarchyGroup.SystemParameters)
				{
					settings.Add(systemHierarchyParameter);
				}
			}
			settings.AddParameters(reference.LoadSettings._parameters);
			return settings;
		}
	}
}
