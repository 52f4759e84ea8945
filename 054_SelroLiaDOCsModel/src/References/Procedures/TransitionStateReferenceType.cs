/*
 * Defines the class side of transition-state mappings: one well-known class GUID, the ClassObject
 * wrapper, and the tree that finds that class. The tree turns every class it materializes into a
 * TransitionStateMappingType, the type TransitionStateMappingReference accepts.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public static class TransitionStateMappingClasses
	{
		public static readonly Guid TransitionStateMapping = new Guid( "5d1b120e-0a2e-4579-b34d-8fa880905a7a" );
	}

	public class TransitionStateMappingType : ClassObject
	{
		internal TransitionStateMappingType( TransitionStateMappingTypes owner )
			: base( owner )
		{
		}

		public new TransitionStateMappingTypes Classes
		{
			get
			{
				return (TransitionStateMappingTypes)base.Classes;
			}
		}
	}

	public class TransitionStateMappingTypes : SpecialClassTree<TransitionStateMappingType>
	{
		internal TransitionStateMappingTypes( ParameterGroup group )
			: base( group )
		{
		}

		public TransitionStateMappingType TransitionStateMapping
		{
			get
			{
				return Find( TransitionStateMappingClasses.TransitionStateMapping );
			}
		}

		/// <summary>
		/// classGuid is ignored, so every class in the tree is a TransitionStateMappingType.
		/// </summary>
		protected override TransitionStateMappingType CreateClassObject( Guid classGuid )
		{
			return new TransitionStateMappingType( this );
		}
	}
}
