/*
 * Defines the types-of-relations reference and its object type. References are built only through
 * the nested Factory, which also builds the matching TypesRelationsTypes class tree from the same
 * master parameter group. CreateReferenceObjectForClass returns a TypesRelationsReferenceObject
 * for a TypesRelationsType class and null for any other class. The object exposes its fields
 * through typed accessors keyed by fixed Guids.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using System;

namespace SelroLia.DOCs.References.ApplicationRelation
{
	/// <summary>
	/// Справочник "Типы Связей"
	/// </summary>
	public class TypesRelationsReference : SpecialReference<TypesRelationsReferenceObject>
	{
		/// <summary>
		/// The constructor is private, so instances come only from Factory.CreateReference.
		/// </summary>
		private TypesRelationsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new TypesRelationsTypes Classes => (TypesRelationsTypes)base.Classes;

		protected override TypesRelationsReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// A class from another tree yields null instead of an object.
			TypesRelationsType objectClass = classObject as TypesRelationsType;
			if ( objectClass == null )
				return null;

			bool isTypesRelationsClass = objectClass.IsTypesRelationsClass;

			return new TypesRelationsReferenceObject( this );
		}

		/// <summary>
		/// Creates the reference and its class tree as a pair from one master parameter group; the
		/// constructor is internal, so outside code cannot instantiate the factory.
		/// </summary>
		public class Factory : SpecialReferenceFactory<TypesRelationsReference, TypesRelationsTypes>
		{
			internal Factory()
			{
			}

			public override TypesRelationsReference CreateReference( ParameterGroup masterGroup )
			{
				return new TypesRelationsReference( masterGroup );
			}

			public override TypesRelationsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new TypesRelationsTypes( masterGroup );
			}
		}
	}

	/// <summary>
	/// Объект справочника "Типы связей"
	/// </summary>
	public class TypesRelationsReferenceObject : SpecialReferenceObject<TypesRelationsReference>
	{
		internal TypesRelationsReferenceObject( TypesRelationsReference reference )
			: base( reference )
		{
		}

		public new TypesRelationsType Class => (TypesRelationsType)base.Class;

		public StringParameter Name => (StringParameter)this[TypesRelationsReferenceObject.FieldKeys.Name];

		public StringParameter AppTypeName => (StringParameter)this[TypesRelationsReferenceObject.FieldKeys.AppTypeName];

		public StringParameter NomenclatureType => (StringParameter)this[TypesRelationsReferenceObject.FieldKeys.NomenclatureType];

		public StringParameter LinkToFiles => (StringParameter)this[TypesRelationsReferenceObject.FieldKeys.LinkToFiles];

		/// <summary>
		/// Unlike the other accessors, this one returns the value converted to a Guid rather than a
		/// parameter object.
		/// </summary>
		public Guid ReferenceObjectType => (Guid)this[TypesRelationsReferenceObject.FieldKeys.ReferenceObjectType];

		public StringParameter PathForLinkToFiles => (StringParameter)this[TypesRelationsReferenceObject.FieldKeys.PathForLinkToFiles];

		/// <summary>
		/// Fixed Guids that identify each field's parameter in the object's indexer.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid( "{13072d66-f67e-46a3-858b-432dcd35b37e}" );
			public static readonly Guid AppTypeName = new Guid( "{7f22e233-fd4f-41db-b622-7515996d86ef}" );
			public static readonly Guid NomenclatureType = new Guid( "{c14938af-db6e-499e-8c30-de3abefe569c}" );
			public static readonly Guid LinkToFiles = new Guid( "{7300a3c5-c269-4d4a-b8e7-100dc2bdcc08}" );
			public static readonly Guid PathForLinkToFiles = new Guid( "{3870da81-c73f-4404-ad22-962c288770b9}" );
			public static readonly Guid ReferenceObjectType = new Guid( "{ecad5ec7-d167-4101-9f70-313d7edc9d01}" );
		}
	}
}
