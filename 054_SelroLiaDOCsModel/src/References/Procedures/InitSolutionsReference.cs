/*
 * Declares a special reference of initial solutions together with its factory, its object type and
 * its class tree. The factory builds both the reference and the class tree from a master parameter
 * group. The reference creates an InitSolutionReferenceObject only for classes of type
 * InitSolutionType and returns null for any other class. Each object exposes its class and a
 * Guid-valued Solution parameter. The class tree builds every class as an InitSolutionType and
 * finds the InitSolution class by its key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	public class InitSolutionsReference : SpecialReference<InitSolutionReferenceObject>
	{
		#region Фабрика

		public class Factory : SpecialReferenceFactory<InitSolutionsReference, InitSolutionsTypes>
		{
			/// <summary>
			/// Only code inside this assembly can create the factory.
			/// </summary>
			internal Factory()
			{
			}

			public override InitSolutionsReference CreateReference( ParameterGroup masterGroup )
			{
				return new InitSolutionsReference( masterGroup );
			}

			public override InitSolutionsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new InitSolutionsTypes( masterGroup );
			}

		} //  Factory

		#endregion

		/// <summary>
		/// The new modifier hides the inherited Guid member with this reference's own key.
		/// </summary>
		public new static readonly Guid Guid = new Guid( "bf8b83f6-19bd-49a3-b2d2-9916ee6fb34a" );

		#region Конструкторы

		private InitSolutionsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		#endregion

		public new InitSolutionsTypes Classes
		{
			// Narrows the inherited class tree to its concrete type. The cast throws if the tree
			// is of another type.
			get { return (InitSolutionsTypes)base.Classes; }
		}

		protected override InitSolutionReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			InitSolutionType initSolutionClass = classObject as InitSolutionType;

			// Any class that is not an InitSolutionType gets no object here.
			if ( initSolutionClass == null )
			{
				return null;
			}

			return new InitSolutionReferenceObject( this );
		}
	}
	#region Объекты-классы

	public class InitSolutionReferenceObject : SpecialReferenceObject<InitSolutionsReference>
	{
		#region Ключи

		public class FieldKeys
		{
			public static readonly Guid Solution = new Guid( "02f7886a-49a2-4e20-b279-b0a934709c33" );
		}

		#endregion

		internal InitSolutionReferenceObject( InitSolutionsReference reference )
			: base( reference )
		{
		}

		#region ХранимыеСсылкиНаКлассы

		public new InitSolutionType Class
		{
			get { return (InitSolutionType)base.Class; }
		}

		#endregion
		#region ХранимыеСсылкиНаПараметры

		public GuidParameter Solution
		{
			// The cast throws if the entry stored under FieldKeys.Solution is not a GuidParameter.
			get { return (GuidParameter)this[FieldKeys.Solution]; }
		}

		#endregion
	}
	#endregion
	#region ДеревоКлассов

	public class InitSolutionsTypes : SpecialClassTree<InitSolutionType>
	{
		internal InitSolutionsTypes( ParameterGroup group )
			: base( group )
		{
		}
		// Классы

		public InitSolutionType InitSolution
		{
			get { return Find( Keys.InitSolution ); }
		}

		protected override InitSolutionType CreateClassObject( Guid classGuid )
		{
			// classGuid is not used, so every Guid, known or not, yields an InitSolutionType.
			return new InitSolutionType( this );
		}

		#region Ключи

		public class Keys
		{
			public static readonly Guid InitSolution = new Guid( "b370e20a-5fb3-4b98-98d0-e72155005054" );
		}

		#endregion
	}
	#region Классы

	public class InitSolutionType : ClassObject
	{
		internal InitSolutionType( InitSolutionsTypes owner )
			: base( owner )
		{
		}
		#region ХранимыеСсылкиНаКлассы

		public new InitSolutionsTypes Classes
		{
			get { return (InitSolutionsTypes)base.Classes; }
		}

		#endregion
		#region Предикаты

		public Boolean IsInitSolution
		{
			get { return IsInherit( InitSolutionsTypes.Keys.InitSolution ); }
		}

		#endregion
	}
	#endregion
	#endregion
}
