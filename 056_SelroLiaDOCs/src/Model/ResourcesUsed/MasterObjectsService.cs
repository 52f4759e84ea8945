/*
 * Scopes a shared map from resource ids to master objects to one resources manager. The ids this
 * manager may see are kept in its visible-area set, and lookups go through that set. Init, TryAdd
 * and Clear record or release this manager's usage in the shared storage.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	internal sealed class MasterObjectsService
	{
		private readonly MasterObjectsStorageShared _storageShared;
		private readonly int _resourcesManagerId;
		private readonly VisibleAreaStorage _resources;

		public MasterObjectsService(MasterObjectsStorageShared storageShared, VisibleAreaStorage resourcesVisibleArea, int resourcesManagerId)
		{
			this._storageShared = storageShared;
			this._resources = resourcesVisibleArea;
			this._resourcesManagerId = resourcesManagerId;
		}

		internal List<ReferenceObject> MasterObjects
		{
			get
			{
				return this._resources.Select(this._storageShared.GetMasterObjectByResourceId).Where(x=>x != null).Distinct().ToList();
			}
		}

		internal void Init() 
		{
			this._storageShared.AddUsage(this._resources, this._resourcesManagerId);
		}

		internal ReferenceObject GetMasterObjectByResource(ProjectResourcesReferenceObject resource)
		{
			if (resource == null || !this._resources.Contains(resource.SystemFields.Id))
			{
				return null;
			}

			return this._storageShared.GetMasterObjectByResourceId(resource.SystemFields.Id);
		}

		internal bool TryAdd(int id, ReferenceObject value)
		{
			// Because && short-circuits, the id joins the visible area only if the shared map
			// accepted it.
			return this._storageShared.TryAdd(id, value, this._resourcesManagerId) && this._resources.Add(id);
		}

		internal void Clear()
		{
			this._storageShared.Clear(this._resourcesManagerId);
		}
	}
}
