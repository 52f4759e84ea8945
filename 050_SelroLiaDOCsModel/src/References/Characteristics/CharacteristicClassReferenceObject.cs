/*
 * Wraps one characteristic-class record. Typed accessors read its fields by the Guid keys in
 * FieldKeys and follow its two links by RelationKeys, each through a synchronous property and a
 * ValueTask getter. Before saving, both save hooks fetch the linked characteristic group class and
 * have it check this class. A class whose IsVariable flag differs from its group's ForVariables
 * flag therefore fails to save with an InvalidOperationException. The group class runs the same
 * check over all its linked classes, so the rule holds whichever side is saved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Units;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicClassReferenceObject : SpecialReferenceObject<CharacteristicClassReference>
	{
		internal CharacteristicClassReferenceObject( CharacteristicClassReference reference ) :
			base( reference )
		{
		}

		/// <summary>
		/// Hides the base Class with the narrower type; the explicit cast throws
		/// InvalidCastException if the base class object is of another type.
		/// </summary>
		public new CharacteristicClassType Class => ( CharacteristicClassType )base.Class;
		public StringParameter Name => ( StringParameter )this[ FieldKeys.Name ];
		public BooleanParameter IsPercent => ( BooleanParameter )this[ FieldKeys.IsPercent ];
		public BooleanParameter IsVariable => ( BooleanParameter )this[ FieldKeys.IsVariable ];
		public StringParameter Symbol => ( StringParameter )this[ FieldKeys.Symbol ];
		public Int32Parameter DataType => ( Int32Parameter )this[ FieldKeys.DataType ];

		/// <summary>
		/// The save hooks below read this link, so changing it changes which group class's
		/// ForVariables flag this class must match.
		/// </summary>
		public CharacteristicGroupClassReferenceObject CharacteristicGroupClass
		{
			get { return GetObject<CharacteristicGroupClassReferenceObject>( RelationKeys.CharacteristicGroupClass ); }
			set { SetLinkedObject( RelationKeys.CharacteristicGroupClass, value ); }
		}

		public Unit LinkClassCharacteristicMeasure
		{
			get { return GetObject<Unit>( RelationKeys.LinkClassCharacteristicMeasure ); }
			set { SetLinkedObject( RelationKeys.LinkClassCharacteristicMeasure, value ); }
		}

		public ValueTask<StringParameter> GetNameAsync( CancellationToken token = default ) => GetAsync<StringParameter>( FieldKeys.Name, token );
		public ValueTask<BooleanParameter> GetIsPercentAsync( CancellationToken token = default ) => GetAsync<BooleanParameter>( FieldKeys.IsPercent, token );
		public ValueTask<BooleanParameter> GetIsVariableAsync( CancellationToken token = default ) => GetAsync<BooleanParameter>( FieldKeys.IsVariable, token );
		public ValueTask<StringParameter> GetSymbolAsync( CancellationToken token = default ) => GetAsync<StringParameter>( FieldKeys.Symbol, token );
		public ValueTask<Int32Parameter> GetDataTypeAsync( CancellationToken token = default ) => GetAsync<Int32Parameter>( FieldKeys.DataType, token );

		public ValueTask<CharacteristicGroupClassReferenceObject> GetCharacteristicGroupClassAsync( CancellationToken token = default ) => GetObjectAsync<CharacteristicGroupClassReferenceObject>( RelationKeys.CharacteristicGroupClass, token );
		public ValueTask<Unit> GetLinkClassCharacteristicMeasureAsync( CancellationToken token = default ) => GetObjectAsync<Unit>( RelationKeys.LinkClassCharacteristicMeasure, token );

		protected override bool OnSaving()
		{
			// Skipped when no group class is linked; otherwise a mismatch throws here, and
			// base.OnSaving is not reached.
			CharacteristicGroupClass?.ValidateOrThrowCharacteristicClass( this );

			return base.OnSaving();
		}

		protected override async ValueTask<bool> OnSavingAsync( CancellationToken token )
		{
			CharacteristicGroupClassReferenceObject characteristicGroupClassObject = await GetCharacteristicGroupClassAsync( token ).ConfigureAwait( false );

			// An explicit null check rather than ?. because awaiting a null Task would throw
			// NullReferenceException.
			if ( characteristicGroupClassObject != null )
				await characteristicGroupClassObject.ValidateOrThrowCharacteristicClassAsync( this, token ).ConfigureAwait( false );

			return await base.OnSavingAsync( token ).ConfigureAwait( false );
		}

		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "c5427c8f-7a1e-4d12-8b19-f7caf812d5a9" );
			public static readonly Guid IsPercent = new Guid( "7bbcfd6b-6375-45a0-ae23-5e70dcda7d64" );
			public static readonly Guid IsVariable = new Guid( "9bc871c5-2d65-4fac-9df2-48108b25f8dc" );
			public static readonly Guid Symbol = new Guid( "e79f05ca-bbdc-46d4-a0a3-015fddddc70d" );
			public static readonly Guid DataType = new Guid( "1a8aa805-1fa2-46d1-bcbd-8e13623d362f" );
		}

		public class RelationKeys
		{
			/// <summary>
			/// Holds the same Guid as
			/// CharacteristicGroupClassReferenceObject.RelationKeys.CharacteristicClasses, so both
			/// objects look up one relation key from their own side.
			/// </summary>
			public static readonly Guid CharacteristicGroupClass = new Guid( "a8b89195-8aa0-4bad-8920-e607d3648fad" );
			public static readonly Guid LinkClassCharacteristicMeasure = new Guid( "ed9a751f-d35e-405e-a39a-045f8f6a6fbd" );
		}
	}
}
