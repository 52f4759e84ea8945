/*
 * Builds the nested reference of StateMailObject items. The nested Factory creates both the
 * reference and its StateMailTypes class tree from the same master parameter group, and the
 * reference turns a class object into an item only when it is a StateMailType.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Вложенный справочник объектов StateMailObject.
	/// </summary>
	public class StateMailsReference : SpecialReference<StateMailObject>
	{
		private StateMailsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new StateMailTypes Classes => (StateMailTypes)base.Classes;

		protected override StateMailObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any class other than StateMailType yields null, so no item is made for it.
			return classObject is StateMailType ? new StateMailObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<StateMailsReference, StateMailTypes>
		{
			internal Factory()
			{
			}

			public override StateMailsReference CreateReference( ParameterGroup masterGroup )
			{
				return new StateMailsReference( masterGroup );
			}

			public override StateMailTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new StateMailTypes( masterGroup );
			}
		}
	}

	public class StateMailType : ClassObject
	{
		internal StateMailType( StateMailTypes owner )
			: base( owner )
		{
		}
	}

	public class StateMailTypes : SpecialClassTree<StateMailType>
	{
		internal StateMailTypes( ParameterGroup group )
			: base( group )
		{
		}

		protected override StateMailType CreateClassObject( Guid classGuid )
		{
			// classGuid is ignored, so every class GUID yields a plain StateMailType.
			return new StateMailType( this );
		}
	}
}
