/*
 * Wraps the reference whose identifier is ReferenceId as a typed special reference, so its classes
 * come back as CharacteristicClassTypes and its items as CharacteristicClassReferenceObject. The
 * public constructor binds it to a server connection. The nested Factory builds a reference and
 * its class tree from a parameter group through the private constructor.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Characteristics
{
	public class CharacteristicClassReference : SpecialReference<CharacteristicClassReferenceObject>
	{
		#region Fields
		/// <summary>
		/// Идентификатор справочника классов характеристик.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid( "968f70e7-1d8b-474d-81de-670c147e23d8" );
		#endregion

		public CharacteristicClassReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private CharacteristicClassReference(ParameterGroup masterGroup) 
			: base(masterGroup)
		{
		}

		public new CharacteristicClassTypes Classes
		{
			get
			{
				// The cast assumes the base class tree was built as CharacteristicClassTypes; any
				// other tree type would raise InvalidCastException.
				return (CharacteristicClassTypes)base.Classes;
			}
		}

		#region Template method
		protected override CharacteristicClassReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// A class that is not a CharacteristicClassType gets null, so typed objects are
			// created only for characteristic classes.
			if (!(classObject is CharacteristicClassType))
			{
				return null;
			}
			return new CharacteristicClassReferenceObject(this);
		}
		#endregion

		#region Nested types
		public class Factory : SpecialReferenceFactory<CharacteristicClassReference, CharacteristicClassTypes>
		{
			internal Factory()
			{}

			public override CharacteristicClassReference CreateReference(ParameterGroup masterGroup)
			{
				return new CharacteristicClassReference(masterGroup);
			}
			public override CharacteristicClassTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new CharacteristicClassTypes(masterGroup);
			}
		}
		#endregion
	}
}
