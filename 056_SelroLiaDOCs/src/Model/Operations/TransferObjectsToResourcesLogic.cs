/*
 * Copies a checked tree of records into the project resources reference, creating a resource for
 * each checked record or updating the resource already linked to the same object. LoadResources
 * builds a map from linked object guid to resource, which the caller passes back inside
 * TransferData. TransferObjectsToResources stores the transfer settings in fields, counts checked
 * records and returns a deferred action that walks the tree when invoked. The action reads those
 * fields, so another call to TransferObjectsToResources before it runs changes what it does.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ProjectResources;

namespace SelroLia.DOCs.Model.Operations
{
	public class TransferObjectsToResourcesLogic
	{
		private ReferenceObject _unit;
		private bool _isExpendable;
		private ProjectResourcesReferenceObject _root;

		private ProjectResourcesType _resourceType;
		private ProjectResourcesType ResourceType
		{
			// Looks up the class by a fixed guid only when no type is set, so a null
			// ResourceTypeForCreation falls back to that class.
			get { return _resourceType ?? (_resourceType = _resourcesReference.Classes.Find(new Guid("2df49a57-93c1-447d-b0e0-a30de79228c2"))); }
			set { _resourceType = value; }
		}

		private Dictionary<Guid, ProjectResourcesReferenceObject> _existingResourcesMap;
		/// <summary>
		/// Link group that attaches the unit to resources of an expendable type.
		/// </summary>
		private readonly Guid _unitLinkGuid = new Guid("d2f795b3-cf30-403b-9888-0bed4853d785");
		private readonly ProjectResourcesReference _resourcesReference;
		private readonly IUserInteractionService _userInteractionService;

		public TransferObjectsToResourcesLogic(ProjectResourcesReference resourcesReference, IUserInteractionService userInteractionService)
		{
			_resourcesReference = resourcesReference;
			_userInteractionService = userInteractionService;
		}

		public Dictionary<Guid, ProjectResourcesReferenceObject> LoadResources(ProjectResourcesType resourceType)
		{
			// The type's ResourceLink attribute holds the guid of the link group from a resource
			// to its source object.
			Guid resourceLinkGuid = (Guid) resourceType.Attributes.ResourceLink.Value;

			_resourcesReference.Objects.Load();

			// The children of these objects are loaded recursively below, and these objects are
			// appended afterwards so both levels are mapped.
			ProjectResourcesReferenceObject[] resourceObjects = _resourcesReference.Objects.AsList.ToArray();

			Dictionary<Guid, ProjectResourcesReferenceObject> result = new Dictionary<Guid, ProjectResourcesReferenceObject>();

			if (resourceObjects.Length == 0)
			{
				return result;
			}

			// Works on a clone so adding the relation leaves the reference's own load settings as
			// they were.
			LoadSettings settings = _resourcesReference.LoadSettings.Clone();
			RelationLoadSettings resourceLinkLoadSettings = settings.AddRelation(resourceLinkGuid);
			// If AddRelation returns null, links load with the cloned settings unchanged.
			resourceLinkLoadSettings?.AddMasterGroupParameters();

			List<ProjectResourcesReferenceObject> items = resourceObjects
				.SelectMany(r => r.Children.RecursiveLoad())
				.Distinct()
				.OfType<ProjectResourcesReferenceObject>()
				.ToList();

			items.AddRange(resourceObjects);

			// Loads links for all items in one batch before the loop reads Links.ToOne.
			_resourcesReference.LoadLinks(items.OfType<ReferenceObject>().ToList(), settings);

			foreach (ProjectResourcesReferenceObject item in items)
			{
				// The Any check avoids indexing a link group the item does not have; such items
				// are left out of the map.
				ReferenceObject resource = item.Links.ToOne.Any(l => l.LinkGroup.Guid == resourceLinkGuid) ? item.Links.ToOne[resourceLinkGuid].LinkedObject : null;

				if (resource != null)
				{
					// Keyed by the linked object's guid; if two resources link the same object the
					// later item wins, so a top-level object, appended last, overrides a
					// descendant.
					result[resource.SystemFields.Guid] = item;
				}
			}

			return result;
		}

		public TransferAction TransferObjectsToResources(TransferData transferData)
		{
			_root = transferData.ParentResource;
			ResourceType = transferData.ResourceTypeForCreation;
			_unit = transferData.Unit;
			_existingResourcesMap = transferData.ExistingResources;

			// Each checked record that yields a resource calls NextStep once, so this count sizes
			// the progress.
			uint count = GetCheckedCount(transferData.RootRecord);
			_isExpendable = ResourceType.IsExpendableResourcesReference;

			// Expendable types need a unit to link; without one the user is warned and no action
			// is returned.
			if (_isExpendable && _unit == null)
			{
				_userInteractionService.ShowWarning(SelroLia.DOCs.Resources.ProjectManagement.Texts.UnitNotSet);
				return null;
			}

			Action<IWaitingService> action = x =>
			{
				// Traversal starts at the root record with ParentResource as the first parent.
				TransferObjectsToResourcesRecursive(new List<TransferRecord> { transferData.RootRecord }, _root, x);
			};

			return new TransferAction(action, SelroLia.DOCs.Resources.ProjectManagement.Texts.TransferObjectsToResources, count);
		}

		private uint GetCheckedCount(TransferRecord rootRecord)
		{
			return (uint)rootRecord.FlattenMany(x => x.Children).Count(x => x.IsChecked);
		}

		private void TransferObjectsToResourcesRecursive(ICollection<TransferRecord> transferObjects, ProjectResourcesReferenceObject parent, IWaitingService waitingService)
		{
			foreach (TransferRecord transferObject in transferObjects)
			{
				// A checked record's resource becomes the parent of its children; if
				// CreateResource returns null, the children get no parent link.
				if (transferObject.IsChecked)
				{
					ProjectResourcesReferenceObject resource = CreateResource(transferObject, parent, waitingService);
					TransferObjectsToResourcesRecursive(transferObject.Children, resource, waitingService);
				}
				else
				{
					// Unchecked records are skipped but keep the current parent, so checked A,
					// unchecked B, checked C makes C a child of A's resource.
					TransferObjectsToResourcesRecursive(transferObject.Children, parent, waitingService);
				}
			}
		}

		private ProjectResourcesReferenceObject CreateResource(TransferRecord resourceRecord, ProjectResourcesReferenceObject parent, IWaitingService waitingService)
		{
			Guid resourceLinkGuid = (Guid) ResourceType.Attributes.ResourceLink.Value;
			ProjectResourcesReferenceObject resource;

			// A map entry holding null skips the record: no changes and no progress step.
			if (_existingResourcesMap.TryGetValue(resourceRecord.ReferenceObject.SystemFields.Guid, out resource))
			{
				if (resource == null)
				{
					return null;
				}

				resource.BeginChanges();

				if (_isExpendable)
				{
					resource.SetLinkedObject(_unitLinkGuid, _unit);
				}

				// Adds the parent link only if the resource is not already under this parent,
				// avoiding a duplicate hierarchy link.
				if (parent != null && parent.CanCreateChildObject(ResourceType) && resource.Parents.GetHierarchyLinks().All(l => l.ParentObject.SystemFields.Guid != parent.SystemFields.Guid))
				{
					resource.CreateParentLink(parent).EndChanges();
				}
			}
			else
			{
				resource = _resourcesReference.CreateReferenceObject(ResourceType);

				if (resource == null)
				{
					return null;
				}

				// New resources link to the record's object through the current type's resource
				// link group.
				resource.SetLinkedObject(resourceLinkGuid, resourceRecord.ReferenceObject);

				if (_isExpendable)
				{
					resource.SetLinkedObject(_unitLinkGuid, _unit);
				}

				if (parent != null && parent.CanCreateChildObject(ResourceType))
				{
					resource.CreateParentLink(parent).EndChanges();
				}
			}

			// Name and short name are overwritten on both the update and the create path.
			resource[ProjectResourcesReferenceObject.FieldKeys.Name].Value = resourceRecord.Name;
			resource[ProjectResourcesReferenceObject.FieldKeys.ShortName].Value = resourceRecord.ShortName;

			resource.EndChanges();
			waitingService.NextStep();

			return resource;
		}

		/// <summary>
		/// Immutable node of the transfer tree; only checked nodes produce resources.
		/// </summary>
		public class TransferRecord
		{
			public readonly bool IsChecked;
			public readonly ReadOnlyCollection<TransferRecord> Children;
			public readonly ReferenceObject ReferenceObject;
			public readonly string Name;
			public readonly string ShortName;

			public TransferRecord(bool isChecked, ReadOnlyCollection<TransferRecord> children, ReferenceObject referenceObject, string name, string shortName)
			{
				IsChecked = isChecked;
				Children = children;
				ReferenceObject = referenceObject;
				Name = name;
				ShortName = shortName;
			}
		}

		public class TransferData
		{
			public readonly ProjectResourcesReferenceObject ParentResource;
			public readonly ProjectResourcesType ResourceTypeForCreation;
			public readonly ReferenceObject Unit;
			public readonly Dictionary<Guid, ProjectResourcesReferenceObject> ExistingResources;
			public readonly TransferRecord RootRecord;

			public TransferData(ProjectResourcesReferenceObject parentResource, ProjectResourcesType resourceTypeForCreation, ReferenceObject unit,
				Dictionary<Guid, ProjectResourcesReferenceObject> existingResources, TransferRecord rootRecord)
			{
				ParentResource = parentResource;
				ResourceTypeForCreation = resourceTypeForCreation;
				Unit = unit;
				ExistingResources = existingResources;
				RootRecord = rootRecord;
			}
		}

		/// <summary>
		/// Deferred transfer work with a display name and the step count for a waiting service.
		/// </summary>
		public class TransferAction
		{
			public readonly Action<IWaitingService> Action;
			public readonly string Name;
			public readonly uint Count;

			public TransferAction(Action<IWaitingService> action, string name, uint count)
			{
				Action = action;
				Name = name;
				Count = count;
			}
		}
	}
}
