/*
 * Asks the server to import the hierarchy entries of the given objects from a parent structure
 * into the active structure. The sync and async methods follow the same steps. First the shared
 * argument check runs. Then a hierarchy parameter group and a set of child ids are picked. Last,
 * one server call gets the group id, the child ids, both structure ids and the design context id,
 * or 0 when there is none. For a reference with complex hierarchy the objects' own ids are used;
 * otherwise the objects are instances, and the ids of their linked master objects are sent
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	internal static class ImportFromParentStructureSet
	{
		public static void ImportFromParentStructure(IEnumerable<ReferenceObject> objects, StructureTypesReferenceObject activeStructure, StructureTypesReferenceObject parentStructure, DesignContextObject designContext = null)
		{
			// Null or empty input returns quietly before the structures are checked; the reference
			// is taken from the first object, and the other objects are used as if they share it.
			if (!CheckImportFromParentStructureFunctionArguments(objects, activeStructure, parentStructure, out var reference))
			{
				return;
			}

			ParameterGroup hierarchyGroup;
			IReadOnlyCollection<int> childrenIds;
			if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				hierarchyGroup = reference.ParameterGroup.HierarchyGroup;
				if (hierarchyGroup == null)
				{
					throw new InvalidOperationException(string.Format(Texts.NotComplexHierarchyInReferenceFormat, reference));
				}

				// The hash set drops duplicate ids.
				childrenIds = objects.Select(x => x.Id).ToHashSet();
			}
			else
			{
				if (!reference.ParameterGroup.IsObjectsInstancesImpl)
				{
					throw new InvalidOperationException(string.Format(Texts.ImportFromParentStructureNotValidReferenceError, reference));
				}

				// Instance group info is read on the next lines, so a missing value forces a
				// refresh of the reference first.
				if (reference.ParameterGroup.InstancesGroupInfo == null)
				{
					reference.Refresh();
				}

				hierarchyGroup = reference.ParameterGroup.InstancesGroupInfo.MasterReference.Description.HierarchyGroup;
				if (hierarchyGroup == null)
				{
					throw new InvalidOperationException(string.Format(Texts.NotComplexHierarchyInReferenceFormat, reference.ParameterGroup.InstancesGroupInfo.MasterReference));
				}

				var loadSettings = new LoadSettings(reference.ParameterGroup);
				loadSettings.AddRelation(reference.ParameterGroup.InstancesGroupInfo.LinkToObject);
				// When TakeList yields null or an empty list, the objects are materialized with
				// ToList so the link load still gets every object.
				var loaded = objects.TakeList();
				if (loaded.IsNullOrEmpty())
				{
					loaded = objects.ToList();
				}

				// Loads the to-one link from each instance to its object so that the loop below
				// can read it without further requests.
				reference.LoadLinks(loaded, loadSettings);

				var objectsIds = new HashSet<int>();
				foreach (var @object in objects)
				{
					var link = @object.Links.ToOne[reference.ParameterGroup.InstancesGroupInfo.LinkToObject.Guid];
					// Instances whose link is absent or not loaded add nothing; several instances
					// of one object add its id only once.
					if (link != null && link.IsLoaded)
					{
						objectsIds.Add(link.LinkedObject.Id);
					}
				}

				childrenIds = objectsIds;
			}

			// With no ids left there is nothing to import, so the server is not called.
			if (childrenIds.Count == 0)
			{
				return;
			}

			reference.Connection.Server.ImportFromParentStructure(
				hierarchyGroup.Id,
				childrenIds,
				activeStructure.Id,
				parentStructure.Id,
				designContext?.Id ?? 0);
		}

		/// <summary>
		/// The token reaches the refresh and the link load but not the final server call.
		/// </summary>
		public static async ValueTask ImportFromParentStructureAsync(IEnumerable<ReferenceObject> objects, StructureTypesReferenceObject activeStructure, StructureTypesReferenceObject parentStructure, DesignContextObject designContext = null, CancellationToken token = default)
		{
			if (!CheckImportFromParentStructureFunctionArguments(objects, activeStructure, parentStructure, out var reference))
			{
				return;
			}

			ParameterGroup hierarchyGroup;
			IReadOnlyCollection<int> childrenIds;
			if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				hierarchyGroup = reference.ParameterGroup.HierarchyGroup;
				if (hierarchyGroup == null)
				{
					throw new InvalidOperationException(string.Format(Texts.NotComplexHierarchyInReferenceFormat, reference));
				}

				childrenIds = objects.Select(x => x.Id).ToHashSet();
			}
			else
			{
				if (!reference.ParameterGroup.IsObjectsInstancesImpl)
				{
					throw new InvalidOperationException(string.Format(Texts.ImportFromParentStructureNotValidReferenceError, reference));
				}

				if (reference.ParameterGroup.InstancesGroupInfo == null)
				{
					await reference.RefreshAsync(token).ConfigureAwait(false);
				}

				hierarchyGroup = reference.ParameterGroup.InstancesGroupInfo.MasterReference.Description.HierarchyGroup;
				if (hierarchyGroup == null)
				{
					throw new InvalidOperationException(string.Format(Texts.NotComplexHierarchyInReferenceFormat, reference.ParameterGroup.InstancesGroupInfo.MasterReference));
				}

				var loadSettings = new LoadSettings(reference.ParameterGroup);
				loadSettings.AddRelation(reference.ParameterGroup.InstancesGroupInfo.LinkToObject);
				var loaded = objects.TakeList();
				if (loaded.IsNullOrEmpty())
				{
					loaded = objects.ToList();
				}

				await reference.LoadLinksAsync(loaded, loadSettings, token).ConfigureAwait(false);

				var objectsIds = new HashSet<int>();
				foreach (var @object in objects)
				{
					var link = @object.Links.ToOne[reference.ParameterGroup.InstancesGroupInfo.LinkToObject.Guid];
					if (link != null && link.IsLoaded)
					{
						objectsIds.Add(link.LinkedObject.Id);
					}
				}

				childrenIds = objectsIds;
			}

			if (childrenIds.Count == 0)
			{
				return;
			}

			await reference.Connection.Server.ImportFromParentStructureAsync(
				hierarchyGroup.Id,
				childrenIds,
				activeStructure.Id,
				parentStructure.Id,
				designContext?.Id ?? 0).ConfigureAwait(false);
		}

		private static bool CheckImportFromParentStructureFunctionArguments(IEnumerable<ReferenceObject> objects, StructureTypesReferenceObject activeStructure, StructureTypesReferenceObject parentStructure, out Reference reference)
		{
			reference = null;

			if (objects.IsNullOrEmpty())
			{
				return false;
			}

			// The reference is set before the structure checks, but a null structure still throws.
			reference = objects.First().Reference;

			if (activeStructure == null)
			{
				throw new ArgumentNullException(nameof(activeStructure));
			}

			if (parentStructure == null)
			{
				throw new ArgumentNullException(nameof(parentStructure));
			}

			return true;
		}
	}
}
