/*
 * Saves a batch of complex hierarchy links with one server call per parent reference. Each public
 * entry point returns true at once for null or empty input. Otherwise it runs Prepare, which calls
 * the links' save hooks and groups the changed links by reference id and then by link Guid. Each
 * group is then sent to the server, either synchronously or asynchronously. Update merges the
 * returned records back into the links and materializes any records it does not recognise. The
 * boolean result turns false when a changed link cannot be prepared or a group's server call
 * returns no records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References.PacketSets;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.References
{
	internal class ComplexHierarchyLinkSaveSetManager
	{
		public static bool EndChanges(IEnumerable<ComplexHierarchyLink> hierarchyLinks)
		{
			// Null input stays null here, so the check below treats it as nothing to save.
			ICollection<ComplexHierarchyLink> hierarchyLinksCollection = hierarchyLinks?.TakeCollection();
			if (hierarchyLinksCollection.IsNullOrEmpty())
			{
				return true;
			}

			var data = Prepare(hierarchyLinksCollection);
			bool allHierarchyLinksSaved = data.Item1;
			var referencesDataMap = data.Item2;
			// The map is empty when no link was changing, when every changed link had SaveWith
			// set, or when none could be prepared; no server call is made and Prepare's flag is
			// returned.
			if (referencesDataMap.IsNullOrEmpty())
			{
				return allHierarchyLinksSaved;
			}

			return EndChangesCore(allHierarchyLinksSaved, referencesDataMap);
		}

		private static bool EndChangesCore(bool allHierarchyLinksSaved, Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>> referencesDataMap)
		{
			foreach (var pair in referencesDataMap)
			{
				int parentReferenceId = pair.Key;
				var hierarchyLinkMap = pair.Value;

				// Every entry in a group shares the same parent reference id, so the first link's
				// Reference supplies the connection. A group is created only when a link is added
				// to it, so First never sees an empty map.
				Reference reference = hierarchyLinkMap.Values.First().HierarchyLink.Reference;
				HierarchyLinkData[] hierarchyLinksData = hierarchyLinkMap.Values.Select(hl => hl.HierarchyLink.ServerData).ToArray();

				List<HierarchyLinkData> data = reference.Connection.Server.SaveComplexHierarchyLinks(parentReferenceId, hierarchyLinksData, null, null);
				Update(reference, hierarchyLinkMap, data, ref allHierarchyLinksSaved);


				if (reference.ParameterGroup.SupportsApplicability)
				{
					// Each returned record becomes a Guid-to-Id pair, so two records yield two
					// pairs; an empty or null response has already cleared the flag in Update.
					var productsApplicabilities = data.Select(hl => new KeyValuePair<Guid, int>(hl.Guid, hl.Id)).ToList();
					if (productsApplicabilities.Count > 0)
					{
						reference.Connection.References.ProductsApplicability.SaveAddedApplicability(productsApplicabilities);
					}
				}
			}

			return allHierarchyLinksSaved;
		}

		public static async ValueTask<bool> EndChangesAsync(IEnumerable<ComplexHierarchyLink> hierarchyLinks, CancellationToken token)
		{
			ICollection<ComplexHierarchyLink> hierarchyLinksCollection = hierarchyLinks?.TakeCollection();
			if (hierarchyLinksCollection.IsNullOrEmpty())
			{
				return true;
			}
			var data = Prepare(hierarchyLinksCollection);
			bool allHierarchyLinksSaved = data.Item1;
			var referencesDataMap = data.Item2;
			if (referencesDataMap.IsNullOrEmpty())
			{
				return allHierarchyLinksSaved;
			}

			return await EndChangesCoreAsync(allHierarchyLinksSaved, referencesDataMap, token).ConfigureAwait(false);
		}

		private static async Task<bool> EndChangesCoreAsync(bool allHierarchyLinksSaved, Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>> referencesDataMap, CancellationToken token)
		{
			foreach (var pair in referencesDataMap)
			{
				int parentReferenceId = pair.Key;
				var hierarchyLinkMap = pair.Value;

				// Mirrors EndChangesCore but awaits the server and applicability calls with the
				// caller's token.
				Reference reference = hierarchyLinkMap.Values.First().HierarchyLink.Reference;
				HierarchyLinkData[] hierarchyLinksData = hierarchyLinkMap.Values.Select(hl => hl.HierarchyLink.ServerData).ToArray();

				List<HierarchyLinkData> data = await reference.Connection.Server.SaveComplexHierarchyLinksAsync(parentReferenceId, hierarchyLinksData, null, token).ConfigureAwait(false);
				Update(reference, hierarchyLinkMap, data, ref allHierarchyLinksSaved);


				if (reference.ParameterGroup.SupportsApplicability)
				{
					var productsApplicabilities = data.Select(hl => new KeyValuePair<Guid, int>(hl.Guid, hl.Id)).ToList();
					if (productsApplicabilities.Count > 0)
					{
						await reference.Connection.References.ProductsApplicability.SaveAddedApplicabilityAsync(productsApplicabilities, token).ConfigureAwait(false);
					}
				}
			}

			return allHierarchyLinksSaved;
		}

		/// <summary>
		/// Same flow as the link overload, but each item may carry source structure object instance
		/// data that is attached to the link's server payload.
		/// </summary>
		public static bool EndChanges(IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinks)
		{
			if (hierarchyLinks.IsNullOrEmpty())
			{
				return true;
			}

			var data = Prepare(hierarchyLinks);
			bool allHierarchyLinksSaved = data.Item1;
			var referencesDataMap = data.Item2;
			if (referencesDataMap.IsNullOrEmpty())
			{
				return allHierarchyLinksSaved;
			}

			return EndChangesCore(allHierarchyLinksSaved, referencesDataMap);
		}

		public static async ValueTask<bool> EndChangesAsync(IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinks, CancellationToken token)
		{
			if (hierarchyLinks.IsNullOrEmpty())
			{
				return true;
			}

			var data = Prepare(hierarchyLinks);
			bool allHierarchyLinksSaved = data.Item1;
			var referencesDataMap = data.Item2;
			if (referencesDataMap.IsNullOrEmpty())
			{
				return allHierarchyLinksSaved;
			}

			return await EndChangesCoreAsync(allHierarchyLinksSaved, referencesDataMap, token).ConfigureAwait(false);
		}

		private static (bool, Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>>) Prepare(ICollection<ComplexHierarchyLink> hierarchyLinksCollection)
		{
            bool allHierarchyLinksSaved = true;
			var referencesDataMap = new Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>>();

            // The set drops repeated link references, so OnSaving and preparation run once per
            // link; the group capacity still uses the original count.
            var hierarchyLinks = hierarchyLinksCollection.ToHashSet();
            // OnSaving runs for all links in a separate first pass, before any link is validated
            // or prepared.
            foreach (ComplexHierarchyLink hierarchyLink in hierarchyLinks)
			{
				// Links with SaveWith set get no OnSaving here; PrepareHierarchyLink updates them
				// locally instead of sending them.
				if (hierarchyLink.SaveWith == null)
				{
					hierarchyLink.OnSaving();
				}
			}

			foreach (ComplexHierarchyLink hierarchyLink in hierarchyLinks)
			{
				// Null elements and links that are not in a changing state are skipped.
				if (hierarchyLink?.Changing != true)
				{
					continue;
				}

				hierarchyLink.ValidateChanging();
				var isHierarchyLinkChanged = hierarchyLink.IsChanged;
				// The out source is kept with the link and later passed to UpdateModelData once
				// server values are applied.
				var canSave = hierarchyLink.TryPrepareSaveChanges(false, out var source);

				allHierarchyLinksSaved = PrepareHierarchyLink(hierarchyLinksCollection.Count, allHierarchyLinksSaved, referencesDataMap, hierarchyLink, isHierarchyLinkChanged, canSave, source);
			}

			return (allHierarchyLinksSaved, referencesDataMap);
		}

		private static bool PrepareHierarchyLink(int hierarchyLinksCount, bool allHierarchyLinksSaved, Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>> referencesDataMap, ComplexHierarchyLink hierarchyLink, bool isHierarchyLinkChanged, bool canSave, ComplexHierarchyLink source)
		{
			if (!canSave)
			{
				// A changed link that cannot be saved clears the flag, and an unchanged one leaves
				// it as it was: changed with canSave false gives false, unchanged gives the
				// incoming value.
				return !isHierarchyLinkChanged & allHierarchyLinksSaved;
			}

			if (isHierarchyLinkChanged)
			{
				if (hierarchyLink.SaveWith == null)
				{
					int parentReferenceId = hierarchyLink.Reference.Id;
					var data = new SaveHierarchyLinkData(hierarchyLink, source);
					if (!referencesDataMap.TryGetValue(parentReferenceId, out var hierarchyLinkMap))
					{
						// The total batch size serves as an upper bound on how many links one
						// reference group can hold.
						hierarchyLinkMap = new Dictionary<Guid, SaveHierarchyLinkData>(hierarchyLinksCount);
						referencesDataMap.Add(parentReferenceId, hierarchyLinkMap);
					}

					// Dictionary.Add throws if two changed links in the same reference share a
					// Guid.
					hierarchyLinkMap.Add(hierarchyLink.Guid, data);
				}
				else
				{
					// A link saved with another object is not sent; the prepared source is applied
					// to its model data directly.
					hierarchyLink.UpdateModelData(source);
				}
			}

			return allHierarchyLinksSaved;
		}

		private static (bool, Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>>) Prepare(IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinksCollection)
		{
			bool allHierarchyLinksSaved = true;
			var referencesDataMap = new Dictionary<int, Dictionary<Guid, SaveHierarchyLinkData>>();

			foreach (var instanceData in hierarchyLinksCollection)
			{
				if (instanceData.HierarchyLink.SaveWith == null)
				{
					instanceData.HierarchyLink.OnSaving();
				}
			}

			foreach (var instanceData in hierarchyLinksCollection)
			{
				ComplexHierarchyLink hierarchyLink = instanceData.HierarchyLink;
				if (hierarchyLink?.Changing != true)
				{
					continue;
				}

				hierarchyLink.ValidateChanging();
				var isHierarchyLinkChanged = hierarchyLink.IsChanged;
				var canSave = hierarchyLink.TryPrepareSaveChanges(false, out var source);

				// The instance payload is written into ServerData before grouping, so it is
				// included in the array sent to the server.
				if (instanceData.SourceStructureObjectInstance != null)
				{
					hierarchyLink.ServerData.InstanceData = instanceData.ToServerData();
				}

				allHierarchyLinksSaved = PrepareHierarchyLink(hierarchyLinksCollection.Count(), allHierarchyLinksSaved, referencesDataMap, hierarchyLink, isHierarchyLinkChanged, canSave, source);
			}

			return (allHierarchyLinksSaved, referencesDataMap);
		}

		private static void Update(Reference reference, Dictionary<Guid, SaveHierarchyLinkData> hierarchyLinkMap, List<HierarchyLinkData> data, ref bool allHierarchyLinksSaved)
		{
			// Server data is cleared on every sent link before the response is read, including
			// when the response is empty.
			foreach (ComplexHierarchyLink hierarchyLink in hierarchyLinkMap.Values.Select(hl => hl.HierarchyLink))
			{
				hierarchyLink.ClearServerData();
			}

			if (data.IsNullOrEmpty())
			{
				allHierarchyLinksSaved = false;
			}
			else
			{
				foreach (HierarchyLinkData item in data)
				{
					// A returned Guid that was not among the sent links is a record the server
					// produced, so a new local link is built from it.
					if (!hierarchyLinkMap.TryGetValue(item.Guid, out SaveHierarchyLinkData saveData))
					{
						var createdHierarchyLink = reference.CreateInstanceOfComplexHierarchyLink();
						createdHierarchyLink.Update(item);
						// Child and parent objects are resolved from the reference cache by the
						// ids the record carries.
						createdHierarchyLink.ChildObject = reference.Cache.GetObject(createdHierarchyLink.ChildObjectId);
						createdHierarchyLink.ParentObject = reference.Cache.GetObject(createdHierarchyLink.ParentObjectId);

						// Only links belonging to the configuration settings are added to object
						// collections, cached, and given their non-system hierarchy parameters;
						// otherwise the created instance is dropped.
						if (createdHierarchyLink.BelongsToConfigurationSettings())
						{
							createdHierarchyLink.AddToObjectCollections();
							reference.Cache.Add(createdHierarchyLink);
							createdHierarchyLink.ParameterValues.LoadParameters(reference.ParameterGroup.HierarchyGroup.Parameters.Where(p => !p.IsSystem).Select(p => p.Guid).ToList());
						}
					}
					else
					{
						// Server values are applied first, and then the model data from the source
						// captured in Prepare.
						saveData.HierarchyLink.Update(item);
						saveData.HierarchyLink.UpdateModelData(saveData.Source);
					}
				}
			}
		}
	}
}
