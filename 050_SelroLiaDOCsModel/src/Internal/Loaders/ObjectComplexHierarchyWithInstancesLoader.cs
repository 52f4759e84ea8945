/*
 * Loads the child objects linked to one object in a complex hierarchy and, in instance mode, the
 * instances that come with them. When LoadSettings.UseInstanceMode is off, the reader, count and
 * converter calls fall back to the base loader. When it is on, they call the server's
 * instance-mode queries scoped to this object's id, its reference's hierarchy group, the parent
 * instance id (0 if none) and InheritanceLevel. OnLoadCore then walks the converted rows, filters
 * them through the base TryReadLinkData, and collects complete instances into a lock-guarded list
 * that GetLoadedInstancesData hands out as a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Internal;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	/// <summary>
	/// Загрузчик дочерних объектов, связанных с объектом в составной иерархии <see cref="ObjectComplexHierarchyLoader"/>.
	/// Объекты могут быть связаны с главным объектом и напрямую и через конечные объекты (доступно в режиме <see cref="LoadSettings.UseInstanceMode"/>).
	/// </summary>
	internal class ObjectComplexHierarchyWithInstancesLoader : ObjectComplexHierarchyLoader
	{
		/// <summary>
		/// Instances gathered across load calls. The list is replaced when the state is NotLoaded
		/// and appended to otherwise, always under _lock.
		/// </summary>
		private List<ReferenceObjectInstance> _loadedInstances;
		private readonly object _lock = new object();

		public ObjectComplexHierarchyWithInstancesLoader(ReferenceObject @object, LoadSettingsFilter filter) : base(@object, filter)
		{
		}

		protected override void OnLoadCore(List<ConvertedLinkDataObject> links, int masterId, List<Guid> excludedLinks, bool linkedToProductStructure)
		{
			// A new object has nothing stored on the server, so it is marked loaded and the load
			// is skipped.
			if (Object.IsNew)
			{
				State = LoadState.Loaded;
			}

			if (State == LoadState.Loaded)
				return;

			lock (_lock)
			{
				// A fresh list is started on the first load or after a reset. Otherwise capacity
				// grows to fit the incoming batch, for example 10 held plus 5 links gives a
				// capacity of 15.
				if (_loadedInstances == null || State == LoadState.NotLoaded)
					_loadedInstances = new List<ReferenceObjectInstance>(links.Count);
				else
					_loadedInstances.Capacity = _loadedInstances.Count + links.Count;
			}
			
			InitializeHierarchyLinks(links.Count);

			// Stays null when the caller passes no exclusions.
			HashSet<Guid> excludedLinksHash = excludedLinks?.ToHashSet();

			HashSet<int> nomenclaturesCodes = null;
			// Only for nomenclature parameter groups, the OriginalId of every
			// NomenclatureHierarchyLink row is gathered for TryReadLinkData; otherwise null is
			// passed.
			if (Object.Reference.ParameterGroup.Guid == SystemParameterGroups.Nomenclature)
				nomenclaturesCodes = links
										.Select(l => l.Link)
										.OfType<NomenclatureHierarchyLink>()
										.Select(x => x.OriginalId)
										.ToHashSet();
			
			for (int i = 0; i < links.Count; i++)
			{
				ConvertedLinkDataObject row = links[i];

				if (!TryReadLinkData(row, excludedLinksHash, masterId, linkedToProductStructure, nomenclaturesCodes))
					continue;

				// Rows from the plain converter are not ConvertedLinkDataObjectWithInstance, so
				// outside instance mode nothing is collected. Rows missing the object, link or
				// instance are also skipped.
				if (row is not ConvertedLinkDataObjectWithInstance linkDataObject || linkDataObject.Object == null || linkDataObject.Link == null || linkDataObject.Instance == null)
					continue;

				ReferenceObjectInstance instance = linkDataObject.Instance;
				// The instance is tied to the link and object it arrived with before it is stored.
				instance.ComplexHierarchyLink = linkDataObject.Link;
				instance.ReferenceObject = linkDataObject.Object;
				lock (_lock)
					_loadedInstances.Add(instance);
			}
		}

		public override List<ReferenceObjectInstance> GetLoadedInstancesData()
		{
			// Before any load, callers get an empty list rather than null.
			if (_loadedInstances == null)
				return new List<ReferenceObjectInstance>();
			
			lock (_lock)
			{
				// A copy is returned so callers can enumerate it while another load appends.
				return _loadedInstances.ToList();
			}
		}

		protected override ResponseReader<DynamicDataSet> GetReader(LoadSettings modelLoadSettings, ObjectLoadSettings settings, ClientCallContext context = null)
		{
			if (!modelLoadSettings.UseInstanceMode)
				return base.GetReader(settings, context);
			
			return Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceMode(
				Object.Reference.Id, Object.Reference.ParameterGroup.HierarchyGroup.Id, modelLoadSettings.ParentInstance?.Id ?? 0, settings,
				new List<int> { Object.Id }, InheritanceLevel, context);
		}

		protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(LoadSettings modelLoadSettings, ObjectLoadSettings settings, ClientCallContext context = null)
		{
			if (!modelLoadSettings.UseInstanceMode)
				return new ValueTask<ResponseReader<DynamicDataSet>>(base.GetReader(settings, context));
			
			return Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceModeAsync(
				Object.Reference.Id, Object.Reference.ParameterGroup.HierarchyGroup.Id, modelLoadSettings.ParentInstance?.Id ?? 0,
				settings, new List<int> { Object.Id }, InheritanceLevel, context);
		}

		public override int GetCount(LoadSettings loadSettings)
		{
			if (!loadSettings.UseInstanceMode)
				return base.GetCount(loadSettings);

			// The count query uses the same server scope as GetReader, so counts match what a load
			// returns.
			ObjectLoadSettings objectLoadSettings = CreateLoadSettings(loadSettings, -1, 0);
			return Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceModeCount(
				Object.Reference.Id, Object.Reference.ParameterGroup.HierarchyGroup.Id, loadSettings.ParentInstance?.Id ?? 0, objectLoadSettings,
				new List<int> { Object.Id }, InheritanceLevel);
		}

		public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
		{
			if (!loadSettings.UseInstanceMode)
				return await base.GetCountAsync(loadSettings, token).ConfigureAwait(false);
			
			ObjectLoadSettings objectLoadSettings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
			return await Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceModeCountAsync(
				Object.Reference.Id, Object.Reference.ParameterGroup.HierarchyGroup.Id, loadSettings.ParentInstance?.Id ?? 0,
				objectLoadSettings, new List<int> { Object.Id }, InheritanceLevel, token).ConfigureAwait(false);
		}

		protected override ComplexHierarchyConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
		{
			if (!loadSettings.UseInstanceMode)
				return base.CreateConverter(loadSettings, token);
			// This converter produces rows carrying instances, which OnLoadCore needs in order to
			// collect anything.
			return new ComplexHierarchyWithInstancesConverter(Object.Reference, loadSettings, IsRoot, token);
		}
	}
}
