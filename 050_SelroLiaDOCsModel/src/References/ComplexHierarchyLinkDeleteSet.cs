/*
 * Deletes a batch of complex hierarchy links. Prepare filters and validates the links and groups
 * server data for saved links without a SaveWith owner by reference id. Delete or DeleteAsync
 * sends each group in one save call and FillResult indexes the returned data by reference id and
 * link id. Update applies returned data to links that got some and ends deletion for the rest,
 * except links whose child's parents are not loaded: those wait until parents are loaded per
 * reference, and only then is EndDeleting called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources;

using ComplexHierarchyLinkDataDictionary = System.Collections.Generic.Dictionary< System.Int32, System.Collections.Generic.List< SelroLia.DOCs.Data.HierarchyLinkData > >;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	internal static class ComplexHierarchyLinkDeleteSet
	{
		public static void Delete( IEnumerable<ComplexHierarchyLink> hierarchyLinks )
		{
			var links = hierarchyLinks?.TakeCollection();
			// A null or empty input returns with no effect.
			if( links.IsNullOrEmpty() )
				return;

			var (ComplexHierarchyLinkData, UpdateLinks) = Prepare( links );

			var complexHierarchyLinkData = ComplexHierarchyLinkData;
			var updateLinks  = UpdateLinks;
			// The first link's connection serves every reference group.
			var connection   = links.First().Reference.Connection;

			var resultData   = new Dictionary< Int32, Dictionary< Int32, HierarchyLinkData > >();
			// When no link needs the server, for example all are added or have SaveWith set,
			// resultData stays empty and Update finds data for none.
			if( complexHierarchyLinkData.Count > 0 )
			{
				foreach( var pair in complexHierarchyLinkData )
				{
					var referenceId = pair.Key;
					var linkArray   = pair.Value.ToArray();
					var result      = connection.Server.SaveComplexHierarchyLinks( referenceId, linkArray, null );
					FillResult( referenceId, result, resultData );
				}
			}

			var (deletingWithCheck, complexHierarchyLinks) = Update( updateLinks, resultData );

			if( deletingWithCheck.Count > 0 )
			{
				// All parent loads finish before any deferred link ends its deletion.
				foreach( var pair in complexHierarchyLinks )
					pair.Key.RecursiveLoad( pair.Value, RelationLoadSettings.RecursiveLoadDirection.Parents );

				foreach( var link in deletingWithCheck )
					link.EndDeleting();
			}
		}

		public static async ValueTask DeleteAsync( IEnumerable<ComplexHierarchyLink> hierarchyLinks, CancellationToken token )
		{
			var links = hierarchyLinks?.TakeCollection();
			if( links.IsNullOrEmpty() )
				return;

			var (ComplexHierarchyLinkData, UpdateLinks) = Prepare( links );

			var complexHierarchyLinkData = ComplexHierarchyLinkData;
			var updateLinks              = UpdateLinks;
			var connection               = links.First().Reference.Connection;

			var resultData = new Dictionary< Int32, Dictionary< Int32, HierarchyLinkData > >();
			if( complexHierarchyLinkData.Count > 0 )
			{
				foreach( var pair in complexHierarchyLinkData )
				{
					var referenceId = pair.Key;
					var linkArray   = pair.Value.ToArray();
					var result        = await connection.Server.SaveComplexHierarchyLinksAsync( referenceId, linkArray, null, token ).ConfigureAwait( false );
					FillResult( referenceId, result, resultData );
				}
			}

			var (deletingWithCheck, complexHierarchyLinks) = Update( updateLinks, resultData );

			if( deletingWithCheck.Count > 0 )
			{
				foreach( var pair in complexHierarchyLinks )
					await pair.Key.RecursiveLoadAsync( pair.Value, RelationLoadSettings.RecursiveLoadDirection.Parents, null, token ).ConfigureAwait( false );

				foreach( var link in deletingWithCheck )
					link.EndDeleting();
			}
		}

		private static (ComplexHierarchyLinkDataDictionary ComplexHierarchyLinkData, List< ComplexHierarchyLink >UpdateLinks) Prepare( ICollection<ComplexHierarchyLink> hierarchyLinks )
		{
			// A null element fails the whole batch before any link is touched.
			if( hierarchyLinks.Any( static hl => hl == null ) )
				throw new ArgumentException( @"hierarchyLinks" );

			var arrays  = new Dictionary< Int32, List< HierarchyLinkData > >();
			var links   = new List< ComplexHierarchyLink >( hierarchyLinks.Count );

			foreach( var hierarchyLink in hierarchyLinks )
			{
				// Already deleted links and links whose delete event returns false are dropped and
				// reach neither the server nor Update.
				if( hierarchyLink.IsDeleted || !hierarchyLink.ChildObject.RaiseDeleteEvent( hierarchyLink ) )
					continue;

				if( hierarchyLink.Changing )
					throw new InvalidOperationException( Strings.Messages.RemoveChangingHierarchyLinkError );

				hierarchyLink.Reference.ValidateDeleteComplexHierarchyLink( hierarchyLink, validateLicense: true );

				// Added links never go to the server; Update finds no data for them and ends their
				// deletion.
				if( hierarchyLink.IsAdded )
				{
					links.Add( hierarchyLink );
					continue;
				}

				// Links the reference refuses to delete are skipped without an error.
				if( !hierarchyLink.Reference.CanDeleteHierarchyLink( hierarchyLink ) )
					continue;

				// Links with a SaveWith owner are not sent here but still go on to Update.
				if( hierarchyLink.SaveWith == null )
				{
					var linkData = hierarchyLink.ToServerLink( true );
					if( !arrays.TryGetValue( hierarchyLink.Reference.Id, out var list ) )
					{
						list = new List< HierarchyLinkData >( hierarchyLinks.Count );
						arrays.Add( hierarchyLink.Reference.Id, list );
					}
					list.Add( linkData );
				}
				links.Add( hierarchyLink );
			}

			return (arrays, links);
		}

		private static void FillResult( Int32 referenceId, List< HierarchyLinkData > result, Dictionary< Int32, Dictionary< Int32, HierarchyLinkData > > resultData )
		{
			// Duplicate link ids within one server result would make Dictionary.Add throw.
			if( !resultData.TryGetValue( referenceId, out var dictionary ) )
				resultData.Add( referenceId, dictionary = new Dictionary< Int32, HierarchyLinkData >( result.Count ) );

			foreach( var hierarchyLinkData in result )
				dictionary.Add( hierarchyLinkData.Id, hierarchyLinkData );
		}

		/// <summary>
		/// Returns the links whose deletion waits for parent loading, and the children to load
		/// grouped by reference.
		/// </summary>
		private static (List< ComplexHierarchyLink > DeletingWithCheck, Dictionary< Reference, List< ReferenceObject > > ComplexHierarchyLinks) Update( List< ComplexHierarchyLink > updateLinks, Dictionary< Int32, Dictionary< Int32, HierarchyLinkData > > resultData )
		{
			var deletingWithCheck   = new List< ComplexHierarchyLink >();
			var complexHierarchyLinks  = new Dictionary< Reference, List< ReferenceObject > >();

			foreach( var hierarchyLink in updateLinks )
			{
				HierarchyLinkData linkData = null;

				if( resultData.TryGetValue( hierarchyLink.Reference.Id, out var dictionary ) )
					dictionary.TryGetValue( hierarchyLink.Id, out linkData );

				if( linkData == null )
				{
					// Deletion is deferred only when both ends are set, the child is saved and not
					// deleted, and its parents are not yet loaded.
					if( hierarchyLink.ParentObject != null && hierarchyLink.ChildObject != null && !hierarchyLink.ChildObject.IsNew && !hierarchyLink.ChildObject.IsDeleted && !hierarchyLink.ChildObject.IsParentsLoaded )
					{
						deletingWithCheck.Add( hierarchyLink );

						if( !complexHierarchyLinks.TryGetValue( hierarchyLink.Reference, out var set ) )
							complexHierarchyLinks.Add( hierarchyLink.Reference, set = new List< ReferenceObject >() );

						set.Add( hierarchyLink.ChildObject );
					}
					else
						hierarchyLink.EndDeleting();
				}
				else
					hierarchyLink.Update( linkData );
			}

			return (deletingWithCheck, complexHierarchyLinks);
		}
	}
}
