/*
 * A nested reference of scheme decorations, built from a master parameter group. The nested
 * Factory creates both the reference and its class tree from the same group. The reference then
 * turns any DecoratorType class into a new DecoratorObject.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Вложенный справочник объектов DecoratorObject.
	/// </summary>
	public class DecoratorReference : SpecialReference<DecoratorObject>
	{
		/// <summary>
		/// Private, so instances come only from Factory.CreateReference.
		/// </summary>
		private DecoratorReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// The cast assumes the base class tree is a DecoratorTypes, the type that
		/// Factory.CreateClassTree builds.
		/// </summary>
		public new DecoratorTypes Classes => (DecoratorTypes)base.Classes;

		protected override DecoratorObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// A class from any other tree gives null instead of an object.
			return classObject is DecoratorType ? new DecoratorObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<DecoratorReference, DecoratorTypes>
		{
			internal Factory()
			{
			}

			public override DecoratorReference CreateReference( ParameterGroup masterGroup )
			{
				return new DecoratorReference( masterGroup );
			}

			public override DecoratorTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new DecoratorTypes( masterGroup );
			}
		}
	}

	public class DecoratorType : ClassObject
	{
		internal DecoratorType( DecoratorTypes owner )
			: base( owner )
		{
		}
	}

	public class DecoratorTypes : SpecialClassTree<DecoratorType>
	{
		internal DecoratorTypes( ParameterGroup group )
			: base( group )
		{
		}

		protected override DecoratorType CreateClassObject( Guid classGuid )
		{
			// The classGuid is not used, so every class of this tree becomes a plain
			// DecoratorType.
			return new DecoratorType( this );
		}
	}
}
