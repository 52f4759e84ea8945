/*
 * Builds and maintains mappings between instances of a source structure and instances of a target
 * structure. CreateAsync copies each source instance into the target as a new child link, locating
 * the target parent instance when none is given. It then walks the source subtree through
 * ImportChildrenRecursive, which creates child links level by level and commits them in batches.
 * CreateMappingsAsync and DeleteMappingAsync set or clear the mapping type and the link to source
 * instances on existing target instances. Mapping writes in CreateAsync, CreateMappingsAsync and
 * ImportChildrenRecursive go through SetLinkBetweenInstancesAsync, which replaces the previously
 * linked sources rather than adding to them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.References.Universal;

namespace SelroLia.DOCs.Model.References.Nomenclature.StructuresMapping
{
	using Resources = SelroLia.DOCs.Resources;
	public class StructuresMappingService
	{
		public async Task<IEnumerable<ReferenceObjectInstance>> CreateAsync(
			IEnumerable<ReferenceObjectInstance> sourceInstanceObjects, 
			ReferenceObjectInstance? targetReferenceObjectInstance, 
			ReferenceObject targetReferenceObject,
			IProgress<string>? progress = null,
			CancellationToken token = default)
		{
			// One storage serves all link changes of this call and is disposed when the method
			// returns.
			using var storage = new ReferencesStorage(targetReferenceObject.Reference.Connection);

			// targetParent keeps the instance found for the first source, so later sources are
			// placed under that same instance.
			var targetParent = targetReferenceObjectInstance;
			var parentReferenceObject = targetReferenceObject;
			var createdInstances = new List<ReferenceObjectInstance>();

			foreach (var sourceInstanceObject in sourceInstanceObjects)
			{
                progress?.Report($"Начат импорт структуры для {sourceInstanceObject.ReferenceObject}");

				// Runs the synchronous link creation on the thread pool, where the token only
				// prevents the start and does not stop a running call. The link is committed right
				// after, so the new child can be found by reloading.
				var hLink = await Task.Run(() => parentReferenceObject.CreateChildLinkWithInstancesData(sourceInstanceObject.ReferenceObject, sourceInstanceObject, targetParent), token).ConfigureAwait(false);

				await Reference.EndChangesAsync(new[] { hLink }, token).ConfigureAwait(false);

				// With no target instance given, the parent instance is located afterwards. After
				// the instance group's links are reloaded, it is the instance that has a child
				// whose complex hierarchy link Guid equals the one just created.
				if (targetParent == null)
				{
					var group = await parentReferenceObject.Reference.ParameterGroup
						.InstancesGroupInfo.GetLinkToObjectAsync(token)
						.ConfigureAwait(false);

					await parentReferenceObject.Links.ToMany[group.Guid].Objects.ReloadAsync(token).ConfigureAwait(false);

					var instances = await parentReferenceObject.GetObjectInstancesAsync(
						false,
						token).ConfigureAwait(false);

					var success = false;
					foreach (var instance in instances)
					{
						foreach (var childInstance in instance.Children.OfType<ReferenceObjectInstance>())
						{
							if ((await childInstance.GetComplexHierarchyLinkAsync(token).ConfigureAwait(false)).Guid == hLink.HierarchyLink.Guid)
							{
								success = true;
								targetParent = instance;
								break;
							}
						}

						if (success)
						{
							break;
						}
					}

					// If no instance matched, nothing is added or mapped for this source, although
					// its link is already committed.
					if (targetParent != null)
					{
						// The located parent is returned as well and mapped directly to the
						// source's parent object.
						createdInstances.Add(targetParent);

						await SetLinkBetweenInstancesAsync(
								InstancesMappingType.Direct,
								targetReferenceObject.Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances.Guid,
								new List<ReferenceObject>() { sourceInstanceObject.Parent },
								storage,
								targetParent)
							.ConfigureAwait(false);
					}
				}

				if (targetParent != null)
				{
					await targetParent.Children.ReloadAsync(token).ConfigureAwait(false);

					// SingleOrDefault throws if several children share the new link's Id. If none
					// is found, the whole call ends with InvalidOperationException.
					var createdChild = targetParent.Children.OfType<ReferenceObjectInstance>()
						.SingleOrDefault(x => x.ComplexHierarchyLink.Id == hLink.HierarchyLink.Id);

					if (createdChild == null)
					{
						throw new System.InvalidOperationException(
							string.Format(Resources.Strings.Messages.CouldNotCreateReferenceObjectInstanceInTargetStructure, 
								sourceInstanceObject, 
								targetReferenceObject.Reference.ConfigurationSettings.ActiveStructure));
					}

					var linkToSourceStructureInstancesGuid = targetReferenceObject.Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances.Guid;
					// Each source gets a fresh set, which holds the Ids of hierarchy links created
					// during that source's import.
					var visited = new HashSet<int>();

					await ImportChildrenRecursive(
						createdChild, 
						sourceInstanceObject, 
						storage, 
						linkToSourceStructureInstancesGuid, 
						visited,
						progress,
						token).ConfigureAwait(false);

					createdInstances.Add(createdChild);
				}
			}

			return (createdInstances);
		}

		/// <summary>
		/// The mapping type follows the counts: 1 to 1 is Direct, many to 1 (for example 3 sources
		/// to 1 target) is Aggregation, and 1 to many is Decomposition. Many to many and any empty
		/// side throw, and this check runs before First() below could see an empty source
		/// collection.
		/// </summary>
		public async Task CreateMappingsAsync(ICollection<ReferenceObjectInstance> sourceInstances, ICollection<ReferenceObjectInstance> targetInstances, CancellationToken token)
		{
			var sourceStructureInstancesCount = sourceInstances.Count;
			var targetStructureInstancesCount = targetInstances.Count;

			InstancesMappingType mappingType;
			if (sourceStructureInstancesCount == 1 && targetStructureInstancesCount == 1)
			{
				mappingType = InstancesMappingType.Direct;
			}
			else if (sourceStructureInstancesCount > 1 && targetStructureInstancesCount == 1)
			{
				mappingType = InstancesMappingType.Aggregation;
			}
			else if (sourceStructureInstancesCount == 1 && targetStructureInstancesCount > 1)
			{
				mappingType = InstancesMappingType.Decomposition;
			}
			else
			{
				throw new System.InvalidOperationException(Resources.Strings.Messages.MulitipleMappingOnEachStructureNotSupported);
			}

			using var storage = new ReferencesStorage(sourceInstances.First().Reference.Connection);

			// Each target is linked to the whole source set, which replaces whatever it was linked
			// to before.
			foreach (var targetInstance in targetInstances)
			{
				var linkToSourceStructureInstancesGuid = targetInstance.Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances.Guid;

				await SetLinkBetweenInstancesAsync(
					mappingType,
					linkToSourceStructureInstancesGuid,
					new List<ReferenceObject>(sourceInstances.Cast<ReferenceObject>()),
					storage,
					targetInstance).ConfigureAwait(false);
			}
		}

		public async Task DeleteMappingAsync(IEnumerable<ReferenceObjectInstance> targetObjects, CancellationToken token)
		{
			// Each target is committed separately, with its own storage disposed at the end of its
			// iteration, so a failure leaves earlier targets already cleared.
			foreach (var target in targetObjects)
			{
				await target.BeginChangesAsync(token).ConfigureAwait(false);

				var linkToSourceStructureInstancesGuid = target.Reference.ParameterGroup.InstancesGroupInfo.LinkToSourceStructureInstances.Guid;

				using var storage = new ReferencesStorage(target.Reference.Connection);

				target.SystemFields.InstanceMappingType = InstancesMappingType.None;
				
				target.RemoveAllLinkedObjects(linkToSourceStructureInstancesGuid, storage);

				await target.EndChangesAsync(token).ConfigureAwait(false);
			}
		}

		private async Task ImportChildrenRecursive(
			ReferenceObjectInstance targetStructureParentInstance,
			ReferenceObjectInstance sourceStructureParentInstance,
			ReferencesStorage storage,
			System.Guid linkToSourceStructureInstancesGuid, 
			HashSet<int> visited, 
			IProgress<string>? progress,
			CancellationToken token = default)
		{
			// A source leaf ends the recursion.
			if (!sourceStructureParentInstance.Children.OfType<ReferenceObjectInstance>().Any())
			{
				return;
			}

			var hierarchyLinksList = new List<ComplexHierarchyLinkInstanceData>();
			var instancesCorrespondenceMap = new List<(ReferenceObjectInstance instance, ComplexHierarchyLink link)>();

			await targetStructureParentInstance.Children.ReloadAsync(token).ConfigureAwait(false);

			var targetStructureParentInstanceChildren = 
				targetStructureParentInstance.Children.OfType<ReferenceObjectInstance>();

			foreach (var child in sourceStructureParentInstance.Children.OfType<ReferenceObjectInstance>())
			{
				// A target child that holds the same object and whose link Id is in visited was
				// created earlier in this import. It only gets a Direct mapping and no second
				// link, and SingleOrDefault throws if more than one child matches.
				var alreadyImportedInstance = targetStructureParentInstanceChildren
					.SingleOrDefault(x => x.ReferenceObject.Id == child.ReferenceObject.Id && visited.Contains(x.ComplexHierarchyLink.Id));

				if (alreadyImportedInstance != null)
				{
					await SetLinkBetweenInstancesAsync(
						InstancesMappingType.Direct,
						linkToSourceStructureInstancesGuid,
						new List<ReferenceObject> { child },
						storage,
						alreadyImportedInstance).ConfigureAwait(false);

					instancesCorrespondenceMap.Add((child, alreadyImportedInstance.ComplexHierarchyLink));
				}
				else
				{
					// Gives the object's reference a copy of its settings carrying the instance
					// reference's active structure before the link is created. The previous
					// settings object is replaced, not changed.
					targetStructureParentInstance.ReferenceObject.Reference.ConfigurationSettings = new ConfigurationSettings(targetStructureParentInstance.ReferenceObject.Reference.ConfigurationSettings);
					targetStructureParentInstance.ReferenceObject.Reference.ConfigurationSettings.ActiveStructure = targetStructureParentInstance.Reference.ConfigurationSettings.ActiveStructure;

					var hierarchyLink = targetStructureParentInstance.ReferenceObject.CreateChildLinkWithInstancesData(
						child.ReferenceObject,
						child,
						targetStructureParentInstance);

					// Links are only queued here and committed together below, so a child made in
					// this pass cannot match the visited check for a sibling.
					hierarchyLinksList.Add(hierarchyLink);
					instancesCorrespondenceMap.Add((child, hierarchyLink.HierarchyLink));
				}
			}

			if (!hierarchyLinksList.IsNullOrEmpty())
			{
				await Reference.EndChangesAsync(hierarchyLinksList, token).ConfigureAwait(false);
				// Recording the committed Ids lets deeper calls recognise children that this
				// import created.
				visited.AddRange(hierarchyLinksList.Select(x => x.HierarchyLink.Id));
			}

			foreach (var instancesInformation in instancesCorrespondenceMap)
			{
				// The first tuple item is the source child, which serves as the source parent one
				// level down.
				var (alreadyImportedInstance, link) = instancesInformation;

				// Children are reloaded before each lookup so that links committed above are
				// present; a child that is not found is skipped without error.
				await targetStructureParentInstance.Children.ReloadAsync(token).ConfigureAwait(false);

				var targetStructureChild = targetStructureParentInstance.Children
					.OfType<ReferenceObjectInstance>()
					.SingleOrDefault(x => x.ComplexHierarchyLink?.Id == link.Id);

				if (targetStructureChild != null)
				{
					await ImportChildrenRecursive(
						targetStructureChild,
						alreadyImportedInstance,
						storage,
						linkToSourceStructureInstancesGuid,
						visited,
						progress,
						token).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Within one begin/end change block, replaces all objects linked under the given link Guid
		/// with the given sources and stamps the mapping type.
		/// </summary>
		private async Task SetLinkBetweenInstancesAsync(
			InstancesMappingType mappingType, 
			System.Guid linkToSourceStructureInstancesGuid, 
			ICollection<ReferenceObject> sourceStructureInstances, 
			ReferencesStorage storage,
			ReferenceObjectInstance targetModelInstance)
		{
			await targetModelInstance.BeginChangesAsync().ConfigureAwait(false);

			targetModelInstance.SystemFields.InstanceMappingType = mappingType;

			targetModelInstance.RemoveAllLinkedObjects(linkToSourceStructureInstancesGuid, storage);
			targetModelInstance.AddLinkedObject(linkToSourceStructureInstancesGuid, sourceStructureInstances, storage);
			
			await targetModelInstance.EndChangesAsync().ConfigureAwait(false);
		}
	}
}
