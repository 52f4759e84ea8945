/*
 * Predefined executors of procedure steps, stored as a nested reference. Each object pairs a step,
 * kept only as that step's Guid in a Guid parameter, with a user held through a stored link. The
 * nested Factory builds the reference and its class tree from one master parameter group. The
 * reference turns PredefinedExecutorType classes into objects and gives null for any other class.
 * To record an assignment, a caller sets the step with SetState and the user through
 * StorageExecutor.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Заранее назначенные исполнители шагов процесса (группа ProcessReferenceObject.Groups.PredefinedExecutors).
	/// </summary>
	public class PredefinedExecutorReference : SpecialReference<PredefinedExecutorReferenceObject>
	{
		/// <summary>
		/// Private, so the reference is created only through Factory.CreateReference.
		/// </summary>
		private PredefinedExecutorReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new PredefinedExecutorTypes Classes => (PredefinedExecutorTypes)base.Classes;

		protected override PredefinedExecutorReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
			// Any class of this tree yields a new object; a class from another tree yields null.
			return classObject is PredefinedExecutorType ? new PredefinedExecutorReferenceObject( this ) : null;
		}

		public class Factory : SpecialReferenceFactory<PredefinedExecutorReference, PredefinedExecutorTypes>
		{
			internal Factory()
			{
			}

			public override PredefinedExecutorReference CreateReference( ParameterGroup masterGroup )
			{
				return new PredefinedExecutorReference( masterGroup );
			}

			public override PredefinedExecutorTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new PredefinedExecutorTypes( masterGroup );
			}
		}
	}

	/// <summary>
	/// Заранее назначенный исполнитель одного шага: шаг (по его Guid) и сотрудник.
	/// </summary>
	public class PredefinedExecutorReferenceObject : SpecialReferenceObject<PredefinedExecutorReference>
	{
		public static class FieldKeys
		{
			/// <summary>
			/// Guid шага процедуры.
			/// </summary>
			public static readonly Guid State = new Guid( "13b32ca7-4721-5cfb-a6b8-969f14d0f689" );
		}

		public static class RelationKeys
		{
			/// <summary>
			/// Назначенный исполнитель.
			/// </summary>
			public static readonly Guid Executor = new Guid( "5dc19c0b-7131-5436-8c40-61c63592b920" );
		}

		internal PredefinedExecutorReferenceObject( PredefinedExecutorReference reference )
			: base( reference )
		{
		}

		/// <summary>
		/// The step is matched by its Guid alone. The object keeps no reference to the StateObject
		/// itself.
		/// </summary>
		public GuidParameter State => (GuidParameter)ParameterValues[ FieldKeys.State ];

		public User StorageExecutor
		{
			// The user is read from the stored link under RelationKeys.Executor.
			get { return this.GetStorageLinkedObject<User>( RelationKeys.Executor ); }
			set { this.SetStorageLinkedObject( RelationKeys.Executor, value, true ); }
		}

		/// <summary>
		/// Привязывает исполнителя к шагу.
		/// </summary>
		public void SetState( StateObject state )
		{
			// state must not be null, or reading state.Guid throws NullReferenceException. The
			// Guid is copied as a value, so the parameter keeps the Guid the step had at this
			// call.
			State.Value = state.Guid;
		}
	}

	/// <summary>
	/// Класс заранее назначенного исполнителя.
	/// </summary>
	public class PredefinedExecutorType : ClassObject
	{
		internal PredefinedExecutorType( PredefinedExecutorTypes owner )
			: base( owner )
		{
		}
	}

	/// <summary>
	/// Дерево классов заранее назначенных исполнителей.
	/// </summary>
	public class PredefinedExecutorTypes : SpecialClassTree<PredefinedExecutorType>
	{
		public static class Keys
		{
			/// <summary>
			/// Класс "Заранее назначенный исполнитель".
			/// </summary>
			public static readonly Guid PredefinedExecutor = new Guid( "c94393bd-c996-5180-bdb3-f7a8dcdb7872" );
		}

		internal PredefinedExecutorTypes( ParameterGroup group )
			: base( group )
		{
		}

		/// <summary>
		/// Looks the class up by its key on each read.
		/// </summary>
		public PredefinedExecutorType PredefinedExecutor => Find( Keys.PredefinedExecutor );

		protected override PredefinedExecutorType CreateClassObject( Guid classGuid )
		{
			// classGuid is ignored, so every class in this tree becomes a PredefinedExecutorType,
			// not only the one under Keys.PredefinedExecutor.
			return new PredefinedExecutorType( this );
		}
	}
}
