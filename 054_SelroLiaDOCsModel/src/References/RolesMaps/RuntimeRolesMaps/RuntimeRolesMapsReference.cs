/*
 * Entry point for the runtime roles maps reference, identified by the fixed ReferenceId. It is
 * opened either from a server connection or built by the nested factory from a master parameter
 * group. Object creation depends on class: classes that inherit ComplexRolesMap get a
 * ComplexRuntimeRolesMapsReferenceObject with own roles, typical maps and collisions. Other
 * RuntimeRolesMapsType classes get a BaseRuntimeRolesMapsReferenceObject, and classes of any other
 * type get null.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.History;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Bookmarks;
using SelroLia.DOCs.Model.Projects;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.PDM;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps
{
	public class RuntimeRolesMapsReference : SpecialReference<BaseRuntimeRolesMapsReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid( "07a3cde7-5c60-445c-8e36-c8efad241e9e" );

		/// <summary>
		/// Public route for opening the reference on a connection. The private master-group
		/// constructor below is reached only through Factory.
		/// </summary>
		public RuntimeRolesMapsReference( ServerConnection connection ) : base( connection, ReferenceId )
		{
		}

		RuntimeRolesMapsReference( ParameterGroup masterGroup ) : base( masterGroup )
		{
		}

		public new class Factory : SpecialReferenceFactory<RuntimeRolesMapsReference, RuntimeRolesMapsTypes>
		{
			internal Factory()
			{
			}

			public override RuntimeRolesMapsReference CreateReference( ParameterGroup masterGroup )
			{
				return new RuntimeRolesMapsReference( masterGroup );
			}

			public override RuntimeRolesMapsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new RuntimeRolesMapsTypes( masterGroup );
			}
		}

		public new RuntimeRolesMapsTypes Classes => (RuntimeRolesMapsTypes)base.Classes;

		/// <summary>
		/// Example: a class inheriting ComplexRolesMap returns the complex object, a plain
		/// RuntimeRolesMapsType returns the base object, and a foreign ClassObject returns null.
		/// </summary>
		protected override BaseRuntimeRolesMapsReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			var type = classObject as RuntimeRolesMapsType;
			if( type == null )
				return null;

			if ( type.IsComplexRolesMap )
				return new ComplexRuntimeRolesMapsReferenceObject( this );
			else
				return new BaseRuntimeRolesMapsReferenceObject( this );
		}

	}

	public class RuntimeRolesMapsType : ClassObject
	{
		internal RuntimeRolesMapsType( RuntimeRolesMapsTypes owner ) : base( owner )
		{
		}

		public new RuntimeRolesMapsTypes Classes => (RuntimeRolesMapsTypes)base.Classes;
		/// <summary>
		/// This flag alone decides which object type CreateReferenceObjectForClass builds.
		/// </summary>
		public bool IsComplexRolesMap => IsInherit( RuntimeRolesMapsTypes.Keys.ComplexRolesMap );
	}

	public class RuntimeRolesMapsTypes : SpecialClassTree<RuntimeRolesMapsType>
	{
		public class Keys
		{
			static public readonly Guid ComplexRolesMap = new Guid( "12e4f47e-fb20-48ca-ad63-b524454b5240" );
		}

		internal RuntimeRolesMapsTypes( ParameterGroup group ) : base( group )
		{
		}

		public RuntimeRolesMapsType ComplexRolesMap => Find( Keys.ComplexRolesMap );
		/// <summary>
		/// classGuid is ignored, so every class in this tree is a RuntimeRolesMapsType. Only
		/// IsComplexRolesMap tells them apart.
		/// </summary>
		protected override RuntimeRolesMapsType CreateClassObject( Guid classGuid )
		{
			return new RuntimeRolesMapsType( this );
		}
	}
}
