/*
 * Class tree of project resource types. It creates every node as a ProjectResourcesType with
 * ResourceTypeAttributes, and gives named access to the two root classes through their key Guids.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Model.References.Calendar;
using System;
using SelroLia.DOCs.Model.ProjectResources;

namespace SelroLia.DOCs.References.ProjectResources
{
	public class ProjectResourcesTypes : SpecialClassTree<ProjectResourcesType>
	{
		public class Keys
		{
			/// <summary>
			/// Guids that ProjectResourcesType passes to IsInherit.
			/// </summary>
			public static readonly Guid NonExpendableResourcesReference = new Guid("91fd9349-7045-4f26-9239-bc46be060cc0");
			public static readonly Guid ExpendableResourcesReference = new Guid("39eec1cb-57f1-4793-82e6-00b997d5b077");
		}

		/// <summary>
		/// Both overloads return ResourceTypeAttributes, which ProjectResourcesType.Attributes
		/// casts to.
		/// </summary>
		protected override ClassObjectAttributes CreateAttributes(ClassObjectBuilder builder)
		{
			return new ResourceTypeAttributes(builder);
		}

		protected override ClassObjectAttributes CreateAttributes(ProjectResourcesType classObject)
		{
			return new ResourceTypeAttributes(classObject);
		}

		internal ProjectResourcesTypes( ParameterGroup group )
			: base( group )
		{
		}

		public ProjectResourcesType NonExpendableResourcesReference
		{
			get
			{
				return Find( Keys.NonExpendableResourcesReference );
			}
		}

		public ProjectResourcesType ExpendableResourcesReference
		{
			get
			{
				return Find( Keys.ExpendableResourcesReference );
			}
		}

		/// <summary>
		/// The class Guid is not used; every node gets the same type, with this tree as its owner.
		/// </summary>
		protected override ProjectResourcesType CreateClassObject( Guid classGuid )
		{
			return new ProjectResourcesType( this );
		}
	}
}
