/*
 * Holds the assignment class tree: fixed Guid keys for the predefined types, a property per
 * predefined type that looks it up by key, and a factory hook that makes every class in the tree
 * an AssignmentType. AssignmentType and AssignmentReference compare classes against these keys to
 * choose behaviour and concrete object classes. The keys, the lookup properties and the factory's
 * reserved set therefore need to stay in step.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Assignments
{
	public class AssignmentTypes : SpecialClassTree<AssignmentType>
	{
		/// <summary>
		/// Find and IsInherit locate types by these values, so each must equal the Guid of the type
		/// as stored in the tree.
		/// </summary>
		public class Keys
		{
			public static readonly Guid AssignmentReferenceObject = new Guid( "a3a91adb-2033-4f85-a59e-57ae7a110ed8" );
			public static readonly Guid MemoReferenceObject = new Guid( "d25d7092-fff6-49c6-846d-b90bcc8f9b14" );
			/// <summary>
			/// CommentReferenceObject and StatusChangeCommentObject have keys here but no lookup
			/// property below and no entry in the factory's reserved set.
			/// </summary>
			public static readonly Guid CommentReferenceObject = new Guid( "3a4a654f-e448-4aa3-9f5a-7a27261917f8" );
			public static readonly Guid StatusChangeCommentObject = new Guid( "5e4802cf-7dcb-4a3e-a996-644669820312" );
			public static readonly Guid AssignmentWithExecutorsList = new Guid( "50792863-7262-43df-ac91-406a9aa51bb3" );
			public static readonly Guid GroupAssignment = new Guid( "8fea5d53-0137-4a94-8358-c319379bf180" );

			/// <summary>
			/// The keys from here to RunSubprocessProcessAssignment are reserved by the factory.
			/// Creating objects of classes inheriting ProcessAssignment is gated by
			/// AssignmentReference validation and by AssignmentType.CanCreateObjects.
			/// </summary>
			public static readonly Guid ProcessAssignment = new Guid( "72b1c1c2-2262-41ec-89b1-2b55cea2fb2c" );
			public static readonly Guid AgreementProcessAssignment = new Guid( "ef214aa4-ba15-4e71-83de-6c1be51e2f99" );
			public static readonly Guid WorkProcessAssignment = new Guid( "94df8c68-900f-45e2-ab81-e65b971ba4d6" );
			public static readonly Guid ExceptionProcessAssignment = new Guid( "c61de8f5-6872-4678-916d-b16d4087f9ed" );
			public static readonly Guid DurationExceptionProcessAssignment = new Guid( "e2a8c387-70e4-45e6-a7d0-3f80790fadab" );
			public static readonly Guid NoExecutorExceptionProcessAssignment = new Guid( "78859b75-e79d-447b-8463-67a9a3a2a88c" );
			public static readonly Guid NoSolutionExceptionProcessAssignment = new Guid( "fc5a66ce-f529-4ae1-b953-606accb580a7" );
			public static readonly Guid NativeExceptionProcessAssignment = new Guid( "f47462d8-967c-4c6e-8e9a-a756b89c50c2" );
			public static readonly Guid MacroProcessAssignment = new Guid( "3576b789-92d1-4851-a569-a07f66c66003" );
			public static readonly Guid RunSubprocessProcessAssignment = new Guid( "859c2016-ad9f-4fb1-b2fc-b2dd4143af53" );

			/// <summary>
			/// ProjectAssignment has a lookup property but is not in the factory's reserved set.
			/// </summary>
			public static readonly Guid ProjectAssignment = new Guid( "9bc15d71-d872-43d3-906a-3ca43f3c69e3" );
		}

		/// <summary>
		/// Internal; trees are built by the reference factory's CreateClassTree.
		/// </summary>
		internal AssignmentTypes(ParameterGroup group) : base(group)
		{
		}

		#region Types

		/// <summary>
		/// Предопределенный тип <see cref="AssignmentReferenceObject"/>
		/// </summary>
		public AssignmentType AssignmentReferenceObject => Find(Keys.AssignmentReferenceObject);

		/// <summary>
		/// Предопределенный тип <see cref="MemoReferenceObject"/>
		/// </summary>
		public AssignmentType MemoReferenceObject => Find(Keys.MemoReferenceObject);

		/// <summary>
		/// Предопределенный тип <see cref="AssignmentWithExecutorsList"/>
		/// </summary>
		public AssignmentType AssignmentWithExecutorsList => Find( Keys.AssignmentWithExecutorsList );

		/// <summary>
		/// Предопределенный тип <see cref="GroupAssignment"/>
		/// </summary>
		public AssignmentType GroupAssignment => Find( Keys.GroupAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="ProcessAssignment"/>
		/// </summary>
		public AssignmentType ProcessAssignment => Find( Keys.ProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="AgreementProcessAssignment"/>
		/// </summary>
		public AssignmentType AgreementProcessAssignment => Find( Keys.AgreementProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="WorkProcessAssignment"/>
		/// </summary>
		public AssignmentType WorkProcessAssignment => Find( Keys.WorkProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="ExceptionProcessAssignment"/>
		/// </summary>
		public AssignmentType ExceptionProcessAssignment => Find( Keys.ExceptionProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="DurationExceptionProcessAssignment"/>
		/// </summary>
		public AssignmentType DurationExceptionProcessAssignment => Find( Keys.DurationExceptionProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="NoExecutorExceptionProcessAssignment"/>
		/// </summary>
		public AssignmentType NoExecutorExceptionProcessAssignment => Find( Keys.NoExecutorExceptionProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="NoSolutionExceptionProcessAssignment"/>
		/// </summary>
		public AssignmentType NoSolutionExceptionProcessAssignment => Find( Keys.NoSolutionExceptionProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="NativeExceptionProcessAssignment"/>
		/// </summary>
		public AssignmentType NativeExceptionProcessAssignment => Find( Keys.NativeExceptionProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="MacroProcessAssignment"/>
		/// </summary>
		public AssignmentType MacroProcessAssignment => Find( Keys.MacroProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="RunSubprocessProcessAssignment"/>
		/// </summary>
		public AssignmentType RunSubprocessProcessAssignment => Find( Keys.RunSubprocessProcessAssignment );

		/// <summary>
		/// Предопределенный тип <see cref="ProjectAssignment"/>
		/// </summary>
		public AssignmentType ProjectAssignment => Find( Keys.ProjectAssignment );
		#endregion

		/// <summary>
		/// Ignores classGuid and returns an AssignmentType for every class. Because of that, each
		/// type in the tree exposes the Is properties and the CanCreateObjects rule, and the cast
		/// to AssignmentType in CreateReferenceObjectForClass succeeds for classes of this tree.
		/// </summary>
		protected override AssignmentType CreateClassObject(Guid classGuid)
		{
			return new AssignmentType( this );
		}
	}
}
