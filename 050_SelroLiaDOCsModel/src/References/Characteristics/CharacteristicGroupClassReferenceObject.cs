/*
 * Represents one characteristic group class record with a name, a ForVariables flag and a to-many
 * link to characteristic classes. Its save hooks walk every linked characteristic class and run
 * the variable-flag check on each, throwing on the first mismatch so the save stops before the
 * base hook. CharacteristicClassReferenceObject calls the same internal check when a class is
 * saved, so the rule binds both ends of the link. The sync and async paths do the same work; the
 * async one reads flags and links through the ValueTask getters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	using Resources = SelroLia.DOCs.Resources;
	public class CharacteristicGroupClassReferenceObject : SpecialReferenceObject<CharacteristicGroupClassReference>
	{
		internal CharacteristicGroupClassReferenceObject( CharacteristicGroupClassReference reference ) :
			base( reference )
		{
		}

		public new CharacteristicGroupClassType Class => ( CharacteristicGroupClassType )base.Class;
		public StringParameter Name => ( StringParameter )this[ FieldKeys.Name ];
		public BooleanParameter ForVariables => ( BooleanParameter )this[ FieldKeys.ForVariables ];

		/// <summary>
		/// Casts the link's object collection to the typed collection, so the relation must yield
		/// that collection type or the cast throws.
		/// </summary>
		public ReferenceObjectCollection<CharacteristicClassReferenceObject> CharacteristicClasses => ( ReferenceObjectCollection<CharacteristicClassReferenceObject> )Links.ToMany[ RelationKeys.CharacteristicClasses ].Objects;

		public ValueTask<StringParameter> GetNameAsync( CancellationToken token = default ) => GetAsync<StringParameter>( FieldKeys.Name, token );
		public ValueTask<BooleanParameter> GetForVariablesAsync( CancellationToken token = default ) => GetAsync<BooleanParameter>( FieldKeys.ForVariables, token );
		public ValueTask<IEnumerable<CharacteristicClassReferenceObject>> GetCharacteristicClassesAsync( CancellationToken token = default ) => Links.ToMany[ RelationKeys.CharacteristicClasses ].GetLinkedObjectsAsync<CharacteristicClassReferenceObject>( token );

		protected override bool OnSaving()
		{
			foreach ( CharacteristicClassReferenceObject characteristicClass in CharacteristicClasses )
				ValidateOrThrowCharacteristicClass( characteristicClass );

			return base.OnSaving();
		}

		protected override async ValueTask<bool> OnSavingAsync( CancellationToken token )
		{
			IEnumerable<CharacteristicClassReferenceObject> characteristicClasses = await GetCharacteristicClassesAsync( token ).ConfigureAwait( false );

			foreach ( CharacteristicClassReferenceObject characteristicClass in characteristicClasses )
				await ValidateOrThrowCharacteristicClassAsync( characteristicClass, token ).ConfigureAwait( false );

			return await base.OnSavingAsync( token ).ConfigureAwait( false );
		}

		internal void ValidateOrThrowCharacteristicClass( CharacteristicClassReferenceObject characteristicClass )
		{
			if ( characteristicClass is null )
				throw new ArgumentNullException( nameof( characteristicClass ) );

			// A group's ForVariables must equal each class's IsVariable. Example: ForVariables
			// true with IsVariable false throws with
			// VariableGroupContainsNonVariableCharacteristicsError, and false with true throws
			// with NonVariableGroupContainsVariableCharacteristicsError. Equal flags return
			// without error.
			bool forVariables = ForVariables.Value;

			if ( forVariables == characteristicClass.IsVariable.Value )
				return;

			throw new InvalidOperationException( forVariables
				? Resources.Strings.Messages.VariableGroupContainsNonVariableCharacteristicsError
				: Resources.Strings.Messages.NonVariableGroupContainsVariableCharacteristicsError );
		}

		internal async Task ValidateOrThrowCharacteristicClassAsync( CharacteristicClassReferenceObject characteristicClass, CancellationToken token = default )
		{
			if ( characteristicClass is null )
				throw new ArgumentNullException( nameof( characteristicClass ) );

			// Reads this group's flag once, then compares it with the class's flag from
			// GetIsVariableAsync; the outcome matches the synchronous check.
			bool forVariables = await GetForVariablesAsync( token ).ConfigureAwait( false );

			if ( forVariables == await characteristicClass.GetIsVariableAsync( token ).ConfigureAwait( false ) )
				return;

			throw new InvalidOperationException( forVariables
				? Resources.Strings.Messages.VariableGroupContainsNonVariableCharacteristicsError
				: Resources.Strings.Messages.NonVariableGroupContainsVariableCharacteristicsError );
		}

		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "6f2200c1-f425-44bb-b649-c221b6c667d1" );
			public static readonly Guid ForVariables = new Guid( "4001e671-0d79-4cff-8a15-d6b6b962bce2" );
		}

		public class RelationKeys
		{
			public static readonly Guid CharacteristicClasses = new Guid( "a8b89195-8aa0-4bad-8920-e607d3648fad" );
		}
	}
}
