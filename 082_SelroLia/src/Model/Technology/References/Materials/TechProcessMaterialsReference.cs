/*
 * Materials reference bound to ReferenceId. Factory builds both the reference and its class tree
 * from a master parameter group. When an object is created, its class decides whether it becomes a
 * material, a blank or a plain entry.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.References.Materials
{
	public class TechProcessMaterialsReference : SpecialReference<TechProcessMaterialsReferenceObject>
	{
		#region Границы применимости справочника

		/// <summary>
		/// Identifies this reference when the public constructor opens it on a connection.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid( "ff9a96d0-043c-4dd5-932a-7a561964eeb5" );

		/// <summary>
		/// The constructor is internal, so only this assembly can create the factory.
		/// </summary>
		public class Factory : SpecialReferenceFactory<TechProcessMaterialsReference, TechProcessMaterialsTypes>
		{
			internal Factory()
			{
			}

			public override TechProcessMaterialsReference CreateReference( ParameterGroup masterGroup )
			{
				return new TechProcessMaterialsReference( masterGroup );
			}

			public override TechProcessMaterialsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new TechProcessMaterialsTypes( masterGroup );
			}
		}
		#endregion

		public TechProcessMaterialsReference( ServerConnection connection )
			: base( connection, ReferenceId )
		{
		}

		/// <summary>
		/// Used only by Factory.CreateReference.
		/// </summary>
		private TechProcessMaterialsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// Narrows Classes to the materials class tree.
		/// </summary>
		public new TechProcessMaterialsTypes Classes
		{
			get
			{
				return (TechProcessMaterialsTypes) base.Classes;
			}
		}

		/// <summary>
		/// Returns null for a class outside this tree. IsMaterial is tested before IsBlank, so a
		/// class inheriting both groups becomes a TechnologicalProcessMaterial. A class inheriting
		/// neither becomes a plain TechProcessMaterialsReferenceObject.
		/// </summary>
		protected override TechProcessMaterialsReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
            TechProcessMaterialsType cl = classObject as TechProcessMaterialsType;
            if( cl == null )
				return null;

            if(cl.IsMaterial)
            {
	            return new TechnologicalProcessMaterial( this );
            }
            if(cl.IsBlank)
            {
	            return new TechnologicalProcessBlank( this );
            }
            return new TechProcessMaterialsReferenceObject( this );
		}
	}
}
