/*
 * Provides the typed model of the resources reference: the reference, its object class with a
 * single name field, three object subclasses and the tree of resource types. When the reference
 * has to build an object for a class, CreateReferenceObjectForClass checks which key type that
 * class inherits and returns the matching subclass. The nested Factory builds both the reference
 * and its class tree from the same parameter group.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Resources
{
	public class ResourceReference : SpecialReference<ResourceReferenceObject>
	{
		[Obsolete]
		public ResourceReference() : base( SelroLia.DOCs.Model.Structure.SpecialReference.Resources )
		{
		}

		public ResourceReference( ServerConnection connection ) : base( connection, SelroLia.DOCs.Model.Structure.SpecialReference.Resources )
		{
		}

		private ResourceReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Returns null for any class that is not a ResourceType. Otherwise the checks run in a
		/// fixed order (labour, then material, then spending), so a class that inherits several
		/// keys gets the first matching subclass. A class that inherits none of them, such as a
		/// plain base resource, gets a plain ResourceReferenceObject.
		/// </summary>
		protected override ResourceReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			ResourceType classType = classObject as ResourceType;
			if ( classType == null )
				return null;

			if ( classType.IsLabourResource )
				return new LabourResourceObject( this );
			if ( classType.IsMaterialResource )
				return new MaterialResourceObject( this );
			if ( classType.IsSpending )
				return new SpendingResourceObject( this );

			return new ResourceReferenceObject( this );
		}

		#region Реализованные свойства

		/// <summary>
		/// Дерево классов
		/// </summary>
		public new ResourceTypes Classes
		{
			get
			{
				// Uses an as-cast, so this yields null when the base tree is of another type.
				return base.Classes as ResourceTypes;
			}
		}

		#endregion

		#region Вспомогательные классы

		/// <summary>
		/// Builds the reference and its ResourceTypes tree from the same master group.
		/// </summary>
		internal class Factory : SpecialReferenceFactory<ResourceReference, ResourceTypes>
		{
			public override ResourceReference CreateReference( ParameterGroup masterGroup )
			{
				return new ResourceReference( masterGroup );
			}

			public override ResourceTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ResourceTypes( masterGroup );
			}
		}

		#endregion
	}

	public class ResourceReferenceObject : SpecialReferenceObject<ResourceReference>
	{
		internal ResourceReferenceObject( ResourceReference reference )
			: base( reference )
		{
		}

		#region Реализованные свойства

		/// <summary>
		/// Наименование
		/// </summary>
		public string Name
		{
			get
			{
				return this[Fields.Name].ToString();
			}
			set
			{
				this[Fields.Name].Value = value;
			}
		}

		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// Makes the object's text form equal to its name.
		/// </summary>
		protected override string ToStringBase()
		{
			return Name;
		}

		#endregion

		#region Вспомогательные классы

		internal static class Fields
		{
			public static readonly Guid Name = new Guid( 0xBF5B6A80, 0xFEBF, 0x4027, 0x9E, 0x42, 0x61, 0xEE, 0xED, 0x10, 0x30, 0x9F );
		}

		#endregion
	}

	public class LabourResourceObject : ResourceReferenceObject
	{
		internal LabourResourceObject( ResourceReference reference )
			: base( reference )
		{
		}
	}

	public class MaterialResourceObject : ResourceReferenceObject
	{
		internal MaterialResourceObject( ResourceReference reference )
			: base( reference )
		{
		}
	}

	public class SpendingResourceObject : ResourceReferenceObject
	{
		internal SpendingResourceObject( ResourceReference reference )
			: base( reference )
		{
		}
	}

	public class ResourceType : ClassObject
	{
		internal ResourceType( ResourceTypes owner )
			: base( owner )
		{
		}

		#region Реализованные свойства

		/// <summary>
		/// Дерево классов
		/// </summary>
		public new ResourceTypes Classes
		{
			get
			{
				return (ResourceTypes) base.Classes;
			}
		}
		/// <summary>
		/// Ресурсы
		/// </summary>
		public bool IsBaseResource
		{
			get
			{
				// Each Is* flag tests inheritance from one of the fixed keys in ResourceTypes.Keys
				// through IsInherit.
				return IsInherit( ResourceTypes.Keys.BaseResource );
			}
		}
		/// <summary>
		/// Трудовые ресурсы
		/// </summary>
		public bool IsLabourResource
		{
			get
			{
				return IsInherit( ResourceTypes.Keys.LabourResource );
			}
		}
		/// <summary>
		/// Материальные ресурсы
		/// </summary>
		public bool IsMaterialResource
		{
			get
			{
				return IsInherit( ResourceTypes.Keys.MaterialResource );
			}
		}
		/// <summary>
		/// Затраты
		/// </summary>
		public bool IsSpending
		{
			get
			{
				return IsInherit( ResourceTypes.Keys.Spending );
			}
		}

		#endregion
	}

	public class ResourceTypes : SpecialClassTree<ResourceType>
	{
		internal ResourceTypes( ParameterGroup group )
			: base( group )
		{
		}

		#region Реализованные типы классов

		public static class Keys
		{
			public static readonly Guid BaseResource = new Guid("966414ec-a036-43cb-8e89-5694816f64bc");
			public static readonly Guid LabourResource = new Guid("fdb25165-7cef-4186-a22c-86ec48ec1872");
			public static readonly Guid MaterialResource = new Guid("53e8e936-8084-4cec-9271-40dbabb8f2da");
			public static readonly Guid Spending = new Guid("dd5272c4-e082-40a6-b798-05804afc83b2");
		}

		#endregion

		#region Вспомогательные методы

		/// <summary>
		/// The class guid is ignored and every class becomes a ResourceType. Its kind is told apart
		/// later by the Is* flags.
		/// </summary>
		protected override ResourceType CreateClassObject( Guid classGuid )
		{
			return new ResourceType( this );
		}

		#endregion
	}
}
