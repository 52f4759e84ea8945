/*
 * Builds complex hierarchy links between every given parent and every given child of one
 * reference, either synchronously or asynchronously. Both entry points return an empty result for
 * null or empty input. Otherwise they take the reference from the first object on the side chosen
 * by linkFromParents, validate the objects locally, and ask the server to check the links against
 * the active structure variant. Update turns an Exists or Recursion result into an exception, then
 * creates one link per pair. Each link is offered to the chosen side's creating event, which
 * decides whether it is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	internal static class ComplexHierarchyLinkCreateSet
	{
		public static IReadOnlyCollection<ComplexHierarchyLink> Create( IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children, Boolean linkFromParents )
		{
			// A null or empty side on either end yields an empty array without any validation or
			// server call.
			if( parents?.TakeCollection() is not ICollection<ReferenceObject> parentsCollection || parentsCollection.IsNullOrEmpty() || children?.TakeCollection() is not ICollection<ReferenceObject> childrenCollection || childrenCollection.IsNullOrEmpty() )
				return Array.Empty<ComplexHierarchyLink>();

			// Validate then requires every parent and child to carry this reference's Id.
			Reference reference = ( linkFromParents ? parentsCollection.First().Reference : childrenCollection.First().Reference );
			Validate( reference, parentsCollection, childrenCollection );

			var settings            = reference.ConfigurationSettings;
			// Falls back to 0 when the parameter group does not support configuration settings or
			// no active structure is set.
			int activeVariantId     = ( reference.ParameterGroup.SupportsConfigurationSettings && settings.ActiveStructure != null ) ? settings.ActiveStructure.Id : 0;

			var checkLinksResult = reference.Connection.Server.CheckComplexHierarchyLinks( reference.Id, parentsCollection.Select( x => x.Id ).ToList(), childrenCollection.Select( x => x.Id ).ToList(), activeVariantId, true, null );
			return Update( checkLinksResult, parentsCollection, childrenCollection, reference, linkFromParents );
		}

		public static async ValueTask<IReadOnlyCollection<ComplexHierarchyLink>> CreateAsync( IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children, Boolean linkFromParents, CancellationToken token )
		{
			if( parents?.TakeCollection() is not ICollection<ReferenceObject> parentsCollection || parentsCollection.IsNullOrEmpty() || children?.TakeCollection() is not ICollection<ReferenceObject> childrenCollection || childrenCollection.IsNullOrEmpty() )
				return Array.Empty<ComplexHierarchyLink>();

			Reference reference = ( linkFromParents ? parentsCollection.First().Reference : childrenCollection.First().Reference );
			Validate( reference, parentsCollection, childrenCollection );

			var settings = reference.ConfigurationSettings;
			int activeVariantId = ( reference.ParameterGroup.SupportsConfigurationSettings && settings.ActiveStructure != null ) ? settings.ActiveStructure.Id : 0;

			var checkLinksResult = await reference.Connection.Server.CheckComplexHierarchyLinksAsync( reference.Id, parentsCollection.Select( x => x.Id ).ToList(), childrenCollection.Select( x => x.Id ).ToList(), activeVariantId, true, token ).ConfigureAwait( false );
			return Update( checkLinksResult, parentsCollection, childrenCollection, reference, linkFromParents );
		}

		private static void Validate( Reference reference, IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children )
		{
			// These remember the last unsaved object seen on each side.
			ReferenceObject addedChild = null;
			ReferenceObject addedParent  = null;

			foreach( var child in children )
			{
				if( child.Reference.Id != reference.Id )
					throw new InvalidOperationException( string.Format( @Strings.Messages.ReferenceNotContainsNamedObjectError, child, reference ) );

				// Each child is validated against every parent, so 3 parents and 4 children give
				// 12 checks.
				parents.ForEach( parent => reference.ValidateNewComplexHierarchyLink( parent, child, child.Class, throwOnError: true ) );

				if( child.IsAdded )
					addedChild = child;
			}

			foreach( var parent in parents )
			{
				if( parent.Reference.Id != reference.Id )
					throw new InvalidOperationException( string.Format( @Strings.Messages.ReferenceNotContainsNamedObjectError, parent, reference ) );

				if( parent.IsAdded )
					addedParent = parent;
			}

			// An object listed as both parent and child would link to itself, so it is rejected.
			List<ReferenceObject> intersect = parents.Intersect( children ).ToList();
			if( intersect.Count > 0 )
				throw new InvalidOperationException( string.Format( @Strings.Messages.LinkToItselfNotSupportedError, intersect[ 0 ] ) );

			// The call fails if any parent and any child are both unsaved, even when they are not
			// paired with each other.
			if( addedParent is not null && addedChild is not null )
				throw new InvalidOperationException( string.Format( @Strings.Messages.ObjectsNotSavedError, addedParent, addedChild ) );

			var subClasses = children.Select( x => x.Class ).Distinct();
			// The license is checked once per distinct parent class. Each parent class must accept
			// every distinct child class, and the exception reports the first parent of the
			// failing class.
			foreach( var pair in parents.GroupBy( x => x.Class ) )
			{
				reference.CheckLicense( pair.Key, throwOnError: true );

				foreach( var subClass in subClasses )
				{
					if( !pair.Key.CanCreateChildObject( subClass ) )
						throw new ObjectClassesNotCompatibleException( reference, subClass, pair.First() );
				}
			}
		}

		private static List<ComplexHierarchyLink> Update( IReadOnlyCollection<Data.CheckLinkResultData> checkLinksResult, ICollection<ReferenceObject> parentsCollection, ICollection<ReferenceObject> childrenCollection, Reference reference, Boolean linkFromParents )
		{
			var checkLinkError = checkLinksResult.FirstOrDefault( x => x.CheckLinkResult != Data.CheckLinkResult.NoError );
			if( checkLinkError is not null )
			{
				// Ids are looked up in both collections, so an error is still named when the
				// server reports it with the roles swapped.
				var child = childrenCollection.FirstOrDefault( x => x.Id == checkLinkError.ChildId ) ?? parentsCollection.FirstOrDefault( x => x.Id == checkLinkError.ChildId );
				var parent = parentsCollection.FirstOrDefault( x => x.Id == checkLinkError.ParentId ) ?? childrenCollection.FirstOrDefault( x => x.Id == checkLinkError.ParentId );

				// Other non-NoError results do not throw here and fall through to link creation.
				switch( checkLinkError.CheckLinkResult )
				{
					case Data.CheckLinkResult.Exists:
						throw new InvalidOperationException( string.Format( @Strings.Messages.ObjectAlreadyExistsInParentError, child, parent ) );

					case Data.CheckLinkResult.Recursion:
						throw new InvalidOperationException( string.Format( @Strings.Messages.HierarchyLinkRecursionError, child, parent ) );
				}
			}

			// The capacity equals the number of pairs, for example 2 parents × 5 children = 10.
			var hierarchyLinks  = new List<ComplexHierarchyLink>( parentsCollection.Count * childrenCollection.Count );
			var errors          = new List<Exception>();
			var nReference      = reference as Nomenclature.NomenclatureReference;

			foreach( var parent in parentsCollection )
			foreach( var child  in childrenCollection )
			{
				var hierarchyLink = reference.GenerateNewComplexHierarchyLink( parent, child );
				// An unsaved parent takes precedence. Validate has already ruled out unsaved
				// objects on both sides.
				if( parent.IsAdded )
					hierarchyLink.SaveWith = parent;
				else if( child.IsAdded )
					hierarchyLink.SaveWith = child;

				// The link is registered with its saving object before the event runs, and is
				// removed again if the event rejects it or throws.
				hierarchyLink.SaveWith?.ChangedHierarchyLinks.Add( hierarchyLink );
				if( nReference != null )
					Nomenclature.NomenclatureReferenceObject.FillComplexLinkDefaultParameters( nReference, hierarchyLink );
				ReferenceObject.RefreshHasChildren( parent, child );

				try
				{
					// A true result from the chosen side's event keeps the link; false drops it.
					if( linkFromParents ? parent.RaiseHierarchyLinkCreating( hierarchyLink ) : child.RaiseHierarchyLinkCreating( hierarchyLink ) )
						hierarchyLinks.Add( hierarchyLink );
					else
						hierarchyLink.SaveWith?.ChangedHierarchyLinks.Remove( hierarchyLink );
				}
				catch( Exception error )
				{
					// A failing handler does not stop the loop, so the remaining pairs are still
					// processed.
					hierarchyLink.SaveWith?.ChangedHierarchyLinks.Remove( hierarchyLink );
					errors.Add( error );
				}
			}

			// All handler failures are thrown together, and the accepted links are then not
			// returned.
			if( errors.Count > 0 )
				throw new AggregateException( errors );

			return hierarchyLinks;
		}
	}
}
