/*
 * Defines the reference of stage-change entries together with its class tree. The public Factory,
 * whose constructor is internal, builds ChangingStagesReference and ChangingStageTypes from one
 * master parameter group. The reference creates a ChangingStageReferenceObject only for
 * ChangingStageType classes. The tree creates a ChangingStageType for every class Guid it is asked
 * for, and its ChangingStage property looks up the class with the fixed key.
 */
using System;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class ChangingStagesReference : SpecialReference<ChangingStageReferenceObject>
	{
		#region - Конструкторы -

		private ChangingStagesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		#endregion

		#region - Классы -

		public ChangingStageTypes Classes
		{
			// A direct cast, so it throws InvalidCastException if the base tree is some other
			// type.
			get { return (ChangingStageTypes)base.Classes; }
		}

		#endregion

		#region - SpecialReference -

		/// <summary>
		/// Any class that is not a ChangingStageType yields null instead of an entry.
		/// </summary>
		protected override ChangingStageReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			ChangingStageType classType = classObject as ChangingStageType;
			if ( classType == null )
			{
				return null;
			}
			return new ChangingStageReferenceObject(this);
		}
		
		#endregion

		#region Nested type: Factory

		public class Factory : SpecialReferenceFactory<ChangingStagesReference, ChangingStageTypes>
		{
			internal Factory()
			{
			}

			public override ChangingStagesReference CreateReference(ParameterGroup masterGroup)
			{
				return new ChangingStagesReference(masterGroup);
			}

			public override ChangingStageTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ChangingStageTypes(masterGroup);
			}
		}

		#endregion
	}

	public class ChangingStageType : ClassObject
	{
		internal ChangingStageType( ChangingStageTypes owner ) : base( owner )
		{

		}

		public new ChangingStageTypes Classes
		{
			get { return (ChangingStageTypes) base.Classes; }
		}

		public bool IsChangingStage
		{
			get { return IsInherit( ChangingStageTypes.Keys.ChangingStage ); }
		}
	}

	public class ChangingStageTypes : SpecialClassTree<ChangingStageType>
	{
		#region Nested type: Keys

		public class Keys
		{
			public static readonly Guid ChangingStage = new Guid( "5109b0aa-5178-42ad-8a8f-7672c19a5226" );
		}

		#endregion

		internal ChangingStageTypes( ParameterGroup group )
			: base( group )
		{

		}

		public ChangingStageType ChangingStage
		{
			get { return Find( Keys.ChangingStage ); }
		}

		/// <summary>
		/// The classGuid is ignored; every class object in this tree is a ChangingStageType.
		/// </summary>
		protected override ChangingStageType CreateClassObject( Guid classGuid )
		{
			return new ChangingStageType( this );
		}
	}
}
