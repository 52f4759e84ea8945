/*
 * Defines the class type for the types-of-relations reference and its class tree. Every class Guid
 * in the tree gets a TypesRelationsType, and the root class is found by a fixed key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.ApplicationRelation
{
	/// <summary>
	/// Класс объекта справочника "Типы Связей"
	/// </summary>
	public class TypesRelationsType : ClassObject
	{
		internal TypesRelationsType( TypesRelationsTypes owner )
			: base( owner )
		{
		}

		public new TypesRelationsTypes Classes => (TypesRelationsTypes)base.Classes;

		public bool IsTypesRelationsClass => this.IsInherit( TypesRelationsTypes.Keys.TypesRelationsClass );
	}

	/// <summary>
	/// Список классов объектов справочника "Типы Связей"
	/// </summary>
	public class TypesRelationsTypes : SpecialClassTree<TypesRelationsType>
	{
		internal TypesRelationsTypes( ParameterGroup group )
			: base( group )
		{
		}

		public TypesRelationsType TypesRelationsClass => this.Find( Keys.TypesRelationsClass );

		/// <summary>
		/// classGuid is ignored, so the tree holds only TypesRelationsType wrappers, which
		/// CreateReferenceObjectForClass relies on in its type check.
		/// </summary>
		protected override TypesRelationsType CreateClassObject( Guid classGuid )
		{
			return new TypesRelationsType( this );
		}

		public class Keys
		{
			public static readonly Guid TypesRelationsClass = new Guid( "{a8a2774b-3b89-42cb-b588-c2ae15647135}" );
		}
	}

}
