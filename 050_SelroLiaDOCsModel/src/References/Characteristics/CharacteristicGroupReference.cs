/*
 * Reference of characteristic groups. It creates group records from a characteristic group class,
 * finds an existing group for a class and a set of characteristics, and deletes groups with no
 * characteristics left. A new group copies the class's Guid, name and ForVariables flag. The
 * finders filter on that stored class Guid plus the group Guids taken from the characteristics, so
 * they match groups made by CreateCharacteristicGroupAsync. Deletion either happens at once or is
 * queued in a save set, and a group also counts as empty when all its characteristics are already
 * in that set's delete list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicGroupReference : SpecialReference<CharacteristicGroupReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid( "9bba9d68-c56e-4966-8524-e2ca46a40e39" );

		public CharacteristicGroupReference( ServerConnection connection ) :
			base( connection, ReferenceId )
		{
		}

		private CharacteristicGroupReference( ParameterGroup masterGroup ) :
			base( masterGroup )
		{
		}

		public new CharacteristicGroupTypes Classes => ( CharacteristicGroupTypes )base.Classes;

		protected override CharacteristicGroupReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			return classObject is CharacteristicGroupType
				? new CharacteristicGroupReferenceObject( this )
				: null;
		}

		[Obsolete( "Use DeleteEmptyCharacteristicGroupAsync(CharacteristicGroupReferenceObject groupObject, ReferenceObjectSaveSet saveSet, CancellationToken token = default)" )]
		public static async ValueTask<bool> DeleteEmptyCharacteristicGroupAsync( CharacteristicGroupReferenceObject groupObject, CancellationToken token = default )
		{
			if ( groupObject is null )
				throw new ArgumentNullException( nameof( groupObject ) );

			// Only counts characteristics: unlike the save-set overloads, it deletes at once and
			// never treats characteristics that are pending deletion as gone.
			if ( await groupObject.Characteristics.GetCountAsync( token ).ConfigureAwait( false ) > 0 )
				return false;

			await groupObject.DeleteAsync( token ).ConfigureAwait( false );

			return true;
		}

		public static bool DeleteEmptyCharacteristicGroup( CharacteristicGroupReferenceObject groupObject, ReferenceObjectSaveSet saveSet )
		{
			if ( groupObject is null )
				throw new ArgumentNullException( nameof( groupObject ) );

			var characteristics = groupObject.Characteristics.AsList;

			// Returns false unless the group has no characteristics, or a save set is given and
			// every characteristic is in its ObjectsToDelete. Example: a group with two
			// characteristics, both queued in saveSet, passes; with saveSet null, the same group
			// returns false.
			if ( !( characteristics.Count == 0 || ( saveSet?.ObjectsToDelete is { } objectsToDelete && characteristics.All( objectsToDelete.Contains ) ) ) )
				return false;

			// Without a save set the group is deleted now; with one it is only queued, alongside
			// the characteristics already queued there.
			if ( saveSet == null )
				groupObject.Delete();
			else
				saveSet.AddObjectToDelete( groupObject );

			return true;
		}

		public static async ValueTask<bool> DeleteEmptyCharacteristicGroupAsync( CharacteristicGroupReferenceObject groupObject, ReferenceObjectSaveSet saveSet, CancellationToken token = default )
		{
			if ( groupObject is null )
				throw new ArgumentNullException( nameof( groupObject ) );

			// Same test as the synchronous overload, applied to the characteristics read through
			// GetCharacteristicsAsync.
			var characteristics = await groupObject.GetCharacteristicsAsync( token ).ConfigureAwait( false );

			if ( !( characteristics.IsEmpty() || ( saveSet?.ObjectsToDelete is { } objectsToDelete && characteristics.All( objectsToDelete.Contains ) ) ) )
				return false;

			if ( saveSet == null )
				await groupObject.DeleteAsync( token ).ConfigureAwait( false );
			else
				saveSet.AddObjectToDelete( groupObject );

			return true;
		}

		public async ValueTask<CharacteristicGroupReferenceObject> CreateCharacteristicGroupAsync( CharacteristicGroupClassReferenceObject characteristicGroupClassObject, CancellationToken token = default )
		{
			if ( characteristicGroupClassObject is null )
				throw new ArgumentNullException( nameof( characteristicGroupClassObject ) );

			// Uses the CharacteristicGroup class from this reference's tree; the group class's
			// Guid goes into the field that the find filter later matches.
			CharacteristicGroupReferenceObject newCharacteristicGroup = CreateReferenceObject( Classes.CharacteristicGroup );

			newCharacteristicGroup.CharacteristicGroupClassObject.Value = characteristicGroupClassObject.Guid;
			newCharacteristicGroup.Name.Value = await characteristicGroupClassObject.GetNameAsync( token ).ConfigureAwait( false );
			newCharacteristicGroup.ForVariables.Value = await characteristicGroupClassObject.GetForVariablesAsync( token ).ConfigureAwait( false );

			// Runs after all three fields are set, so the copied values are in place when editing
			// of the new object ends.
			await newCharacteristicGroup.EndChangesAsync( token ).ConfigureAwait( false );

			return newCharacteristicGroup;
		}

		public CharacteristicGroupReferenceObject FindExistedCharacteristicGroup( CharacteristicClassReferenceObject characteristicClass, IEnumerable<CharacteristicReferenceObject> characteristics )
		{
			ValidateFindExistedCharacteristicGroup( characteristicClass, characteristics );

			CharacteristicGroupClassReferenceObject characteristicGroupClass = characteristicClass.CharacteristicGroupClass;

			// With no linked group class nothing can match, so null is returned before any search.
			if ( characteristicGroupClass == null )
				return null;

			// Collects the distinct groups the characteristics already belong to and skips any
			// with no group. Example: three characteristics, two in group A and one with none,
			// give [A].
			Guid[] characteristicGroups = characteristics
				.Select( c => c.CharacteristicGroup )
				.SkipNulls()
				.Select( g => g.Guid )
				.Distinct()
				.ToArray();

			// No candidate groups, so no search is run.
			if ( characteristicGroups.Length == 0 )
				return null;

			using ( Filter filter = GetExistedCharacteristicGroupFilter( characteristicGroupClass.Guid, characteristicGroups ) )
				return FindOne( filter );
		}

		public async ValueTask<CharacteristicGroupReferenceObject> FindCharacteristicGroupAsync( CharacteristicClassReferenceObject characteristicClass, IEnumerable<CharacteristicReferenceObject> characteristics, CancellationToken token = default )
		{
			ValidateFindExistedCharacteristicGroup( characteristicClass, characteristics );

			CharacteristicGroupClassReferenceObject characteristicGroupClass = await characteristicClass.GetCharacteristicGroupClassAsync( token ).ConfigureAwait( false );

			if ( characteristicGroupClass == null )
				return null;

			// Async form of the same collection: each characteristic's group is awaited in turn,
			// nulls are dropped and the Guids are made distinct.
			Guid[] characteristicGroups = await characteristics
				.ToAsyncEnumerable()
				.SelectAwait( async c => await c.GetCharacteristicGroupAsync( token ).ConfigureAwait( false ) )
				.Where( g => !( g is null ) )
				.Select( g => g.Guid )
				.Distinct()
				.ToArrayAsync( token )
				.ConfigureAwait( false );

			if ( characteristicGroups.Length == 0 )
				return null;

			using ( Filter filter = GetExistedCharacteristicGroupFilter( characteristicGroupClass.Guid, characteristicGroups ) )
				return await FindOneAsync( filter, null, token ).ConfigureAwait( false );
		}

		private Filter GetExistedCharacteristicGroupFilter( Guid characteristicGroupClass, Guid[] characteristicGroups )
		{
			Filter filter = new Filter( ParameterGroup );
			ParameterInfo characteristicGroupClassInfo = ParameterGroup[ CharacteristicGroupReferenceObject.FieldKeys.CharacteristicGroupClassObject ];
			ParameterInfo guidInfo = ParameterGroup[ SystemParameterType.Guid ];

			// The first term limits matches to groups of the given group class; the next term
			// limits them to the candidate Guids.
			filter.Terms.AddTerm( characteristicGroupClassInfo, ComparisonOperator.Equal, characteristicGroupClass );

			// One Guid uses Equal and several use IsOneOf; both callers return null before this
			// call when the array would be empty.
			if ( characteristicGroups.Length == 1 )
				filter.Terms.AddTerm( guidInfo, ComparisonOperator.Equal, characteristicGroups[ 0 ] );
			else
				filter.Terms.AddTerm( guidInfo, ComparisonOperator.IsOneOf, characteristicGroups );

			return filter;
		}

		/// <summary>
		/// Shared by both finders, so null arguments throw ArgumentNullException before any link is
		/// read.
		/// </summary>
		private static void ValidateFindExistedCharacteristicGroup( CharacteristicClassReferenceObject characteristicClass, IEnumerable<CharacteristicReferenceObject> characteristics )
		{
			if ( characteristicClass is null )
				throw new ArgumentNullException( nameof( characteristicClass ) );

			if ( characteristics is null )
				throw new ArgumentNullException( nameof( characteristics ) );
		}

		public new class Factory : SpecialReferenceFactory<CharacteristicGroupReference, CharacteristicGroupTypes>
		{
			internal Factory() { }

			public override CharacteristicGroupReference CreateReference( ParameterGroup masterGroup ) => new CharacteristicGroupReference( masterGroup );
			public override CharacteristicGroupTypes CreateClassTree( ParameterGroup masterGroup ) => new CharacteristicGroupTypes( masterGroup );
		}
	}
}
