/*
 * Flattens a resource hierarchy by spreading each folder's capacity over its descendants in
 * proportion to MaxUsage. Each usage of a resource is then copied onto every used ancestor folder
 * with a scaled amount, and all parent–child links are cut. GetResourceProportionMap computes the
 * shares bottom-up, and ProcessResourceHierarchy turns them into extra usages on the works and
 * reports counts before and after to the statistic calculator.
 */
namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.ResourceHierarchy;

using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using Model.Total;
using Statistic;

internal static class ResourceHelper
{
	public static void ProcessResourceHierarchy( TotalInfo totalInfo, PreparationStatisticCalculator statCalc )
	{
		totalInfo.Resources.ForEach( statCalc.AddResource );
		statCalc.ResourceCountBeforePreparation = totalInfo.Resources.Count;
		Dictionary<Resource, int> resourceParallelCountMap = [];
		
		// Also fills resourceParallelCountMap with the number of extra paths by which each
		// resource reaches an ancestor folder.
		var resourceFolderProportionMap = GetResourceProportionMap( totalInfo, resourceParallelCountMap );
		
		resourceParallelCountMap.ForEach( x =>
		{
			// Value counts extra paths only, so adding one gives the total number of paths.
			statCalc.AddResourceWithParallelParentPaths( x.Value + 1 );
		} );

		// Only resources referenced by some usage, compared by Guid, can gain or pass on extended
		// usages.
		var processedFolders = totalInfo.ResourceUsages.Select( x => x.Resource ).Distinct( x => x.Guid ).ToHashSet();
		Dictionary<Resource, Dictionary<Resource, decimal>> resourceToExtendedUsageMap = [];
		processedFolders.ForEach( x =>
		{
			resourceToExtendedUsageMap.Add( x, [] );
		} );

		foreach ( var folderKey in resourceFolderProportionMap.Keys )
		{
			if ( processedFolders.Contains( folderKey.Resource ) && processedFolders.Contains( folderKey.Folder ) )
			{
				// Turns the folder's share into a factor on the resource's own capacity: a share
				// of 4 with MaxUsage 2 gives 2, so a usage of 1.5 becomes 3 on the folder.
				var usageValue = resourceFolderProportionMap[folderKey] / folderKey.Resource.MaxUsage;
				resourceToExtendedUsageMap[folderKey.Resource].Add( folderKey.Folder, usageValue );
			}
		}

		resourceToExtendedUsageMap.ForEach( x =>
		{
			statCalc.AddResourceAdditionalUsagesCount( x.Value.Count );
		} );

		List<ResourceUsage> newResourceUsages = [];
		foreach ( var resourceUsage in totalInfo.ResourceUsages )
		{
			foreach ( var kvp in resourceToExtendedUsageMap[resourceUsage.Resource] )
			{
				newResourceUsages.Add( new ResourceUsage( resourceUsage.Work, kvp.Key, resourceUsage.Usage * kvp.Value, Guid.NewGuid(), resourceUsage.IsExclusive, null ) );
			}
		}
		newResourceUsages.ForEach( x => x.Work.ResourceUsages.Add( x ) );
		statCalc.AuxiliaryResourceUsageCount = newResourceUsages.Count;

		// Remove the hierarchy links between resources.
		foreach ( var resource in totalInfo.Resources )
		{
			// ToArray snapshots the links because RemoveChild changes the collections being
			// walked.
			resource.Childs.ToArray().ForEach( x => resource.RemoveChild( x ) );
			resource.Parents.ToArray().ForEach( x => x.RemoveChild( resource ) );
		}

		totalInfo.Refresh();

		statCalc.ResourceCountAfterPreparation = totalInfo.Resources.Count;
	}

	private static Dictionary<ResourceFolderKey, decimal> GetResourceProportionMap( TotalInfo totalInfo, Dictionary<Resource, int> resourceParallelCountMap )
	{
		var folders = totalInfo.Resources.Where( x => x.IsFolder ).ToArray();
		var childFoldersDictionary = folders.ToDictionary( x => x, x => x.Childs.ToHashSet() );

		Dictionary<ResourceFolderKey, decimal> resourceFolderProportionMap = [];
		HashSet<Resource> processedFolders = [];

		while ( folders.Length > 0 )
		{
			// A folder is handled only once none of its child folders is left unprocessed, so
			// shares move bottom-up; the loop repeats until every folder is done.
			folders = folders.Except( processedFolders ).ToArray();

			foreach ( var folder in folders )
			{
				var childFolders = folder.Childs.Any( x => x.IsFolder && !processedFolders.Contains( x ) );
				if ( !childFolders )
				{
					foreach ( var child in folder.Childs )
					{
						var parentFolderKey = new ResourceFolderKey( child, folder );
						// If all children have zero MaxUsage this is zero and the decimal division
						// below throws DivideByZeroException.
						var parentCapacity = folder.Childs.Sum( x => x.MaxUsage );

						if ( child.IsFolder )
						{
							foreach ( var grandChild in childFoldersDictionary[child].ToArray() )
							{
								var currentFolderKey = new ResourceFolderKey( grandChild, child );
								var newFolderKey = new ResourceFolderKey( grandChild, folder );

								// The folder takes over the child's descendant set, so folders
								// higher up reach every descendant.
								childFoldersDictionary[folder].Add( grandChild );
								// Present because the child was processed earlier and each member
								// of its set got an entry then.
								decimal value = resourceFolderProportionMap[currentFolderKey];
								decimal newValue = folder.MaxUsage * ( value / parentCapacity );

								// An existing entry means another path already reached this pair.
								if ( resourceFolderProportionMap.ContainsKey( newFolderKey ) )
								{
									resourceParallelCountMap[grandChild] = resourceParallelCountMap.GetDictValueOrDefault( grandChild ) + 1;
								}

								resourceFolderProportionMap[newFolderKey] = resourceFolderProportionMap.GetOrAdd( newFolderKey, () => decimal.Zero ) + newValue;
							}
						}

						// Folder MaxUsage 10 with children of 2 and 3 gives capacity 5, so the
						// children get 4 and 6.
						decimal proportionValue = folder.MaxUsage * ( child.MaxUsage / parentCapacity );
						resourceFolderProportionMap[parentFolderKey] = resourceFolderProportionMap.GetOrAdd( parentFolderKey, () => decimal.Zero ) + proportionValue;
					}

					processedFolders.Add( folder );
				}
			}
		}

		return resourceFolderProportionMap;
	}
}
